using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using System.Text;

using ALVORIA.TI.Tapi2Wrapper.Capabilities;
using ALVORIA.TI.Tapi2Wrapper.Enums;
using ALVORIA.TI.Tapi2Wrapper.Structs;

namespace ALVORIA.TI.Tapi2Wrapper
{
	public class TAPI2Address
	{
		private uint			addressID;
		protected internal uint	extVersion;
		private TAPI2Line		line = null;
		private String			addressName = String.Empty;

		private TAPI2Enums.LineCallInfoState        lineCallInfoStates;
		private TAPI2Enums.LineCallState            lineCallStates;
		private TAPI2Enums.LineCallFeature			lineCallFeatures;
		private bool								isAddressValid;

		public TAPI2Address(TAPI2Line inLine, uint inAddressID)
		{
			line = inLine;
			addressID = inAddressID;

			// There is no ExtVersion for address.
			// If one is not provided, there is no ext 
			// version to negotiate.
			extVersion = 0;
			isAddressValid = true;
		}

		public TAPI2Address(TAPI2Line inLine, uint inAddressID, uint inExtVersion) : this(inLine, inAddressID)
		{
			extVersion = inExtVersion;
		}


		#region Public Interface 

			public uint LineDeviceID
			{
				get {return line.DeviceID;}
			}

			public uint AddressID
			{
				get {return addressID;}
			}

			public string AddressName
			{
				get {return addressName;}
			}

			public TAPI2Enums.LineCallInfoState CallInfoStates
			{
				get{return lineCallInfoStates;}
			}

			public TAPI2Enums.LineCallState		CallStates
			{
				get{return lineCallStates;}
			}

			public bool IsAddressValid
			{
				get {return isAddressValid;}
				set {isAddressValid = value;}
			}
			public uint				ExtVersion
			{
				get {return extVersion;}
			}

			private IntPtr			TapiHandle
			{
				get {return line.TapiHandle;}
			}

			#region LineGetAddressCaps

				[SecurityPermission( SecurityAction.Demand, UnmanagedCode = true )] 


				public TAPI2Enums.LineErrReturn	GetAddrCaps()
				{	
					TAPI2LineAddressCapabilities 	TapiAddrCaps = new TAPI2LineAddressCapabilities();
					int												extendByte = 1;

					TapiAddrCaps.dwLineDeviceID = LineDeviceID;
					int defaultStructSize = Marshal.SizeOf(TapiAddrCaps);
					int prevSize = defaultStructSize;

					// Container where the serialized data will be stored.
					int currSize = defaultStructSize;
					bool keepGoing = true;
					IntPtr retPtr;
					byte[] serializedBuffer = null;
					TAPI2Enums.LineErrReturn rc= TAPI2Enums.LineErrReturn.LINEERR_STRUCTURETOOSMALL;

					// Because we do not know exactly how much data is contained in the returned structure,
					// we gradually grow the size of the buffer array until we are finally able to contain
					// the entire structure.
					while(keepGoing)
					{
						// After a round that reported a larger dwNeededSize, the size of the next
						// round grows to that need, so dwTotalSize matches currSize. With a base
						// of 100 bytes and a need of 160, extendByte is 61 and dwTotalSize is 160.
						extendByte = ((currSize - prevSize) > 0) ? (currSize - defaultStructSize + 1) : 1;
						// dwTotalSize tells the service how large the caller's buffer is. It must
						// never exceed the currSize allocated below, or the service could write
						// past the allocation.
						TapiAddrCaps.dwTotalSize = (uint)( extendByte + defaultStructSize - 1 );
						TapiAddrCaps.dwLineDeviceID = LineDeviceID;
						
						// Serialize the structure into a byte array.
						retPtr = Marshal.AllocHGlobal(currSize);
						// Passing true frees the structure's old fields at a fresh allocation,
						// which can hold leftover data from AllocHGlobal.
						Marshal.StructureToPtr(TapiAddrCaps, retPtr, true);
					
						rc = TAPI2Wrapper.lineGetAddressCaps(TapiHandle , LineDeviceID ,
							                AddressID , line.TapiNegotiatedVer , ExtVersion , retPtr );


						// Copy the serialized capabilities into a managed byte type and marshall out 
						// the data back into the data structure.
						Marshal.PtrToStructure( retPtr , TapiAddrCaps);
						// Save off the values so we can check to see if we had enough room.
						prevSize = (int)TapiAddrCaps.dwTotalSize;
						currSize = (int)TapiAddrCaps.dwNeededSize;
						// Another round runs when the service asks for more room than it was
						// given, or when it reports the structure as too small. Any other error
						// ends the loop, and rc is returned as-is.
						keepGoing = (((rc == TAPI2Enums.LineErrReturn.LINEERR_OK) && (currSize > prevSize)) || ( rc == TAPI2Enums.LineErrReturn.LINEERR_STRUCTURETOOSMALL));
					
						if( !keepGoing )
						{
							// The buffer keeps only dwTotalSize bytes. The offsets in the
							// structure point into this block, so it must be copied before the
							// memory is freed.
							serializedBuffer = new byte[ prevSize ];
							Marshal.Copy(retPtr , serializedBuffer , 0 , prevSize);
						}
						Marshal.FreeHGlobal(retPtr);
					}

					// FillAddressCaps is called only on success. On any other result
					// serializedBuffer may hold an error-time block.
					if( rc == TAPI2Enums.LineErrReturn.LINEERR_OK )
					{
						if(!FillAddressCaps(TapiAddrCaps, serializedBuffer))
							isAddressValid = false;
						else
							Debug.WriteLine(GetAddressInfoString());
					}
					
					return rc;
				}


				/// <summary>
				/// Builds a multi-line text of the address fields for debug output.
				/// </summary>
				public string GetAddressInfoString()
				{
					StringBuilder sb = new StringBuilder(600);

					sb.Append("Device ID: " + line.DeviceID.ToString() + Environment.NewLine);
					sb.Append("Address ID: " + AddressID + Environment.NewLine);
					sb.Append("Address: " + AddressName + Environment.NewLine);
					sb.Append("Call Info States: " + CallInfoStates.ToString() + Environment.NewLine);
					sb.Append("Call States: " + CallStates.ToString() + Environment.NewLine);
				
					return sb.ToString();
				}

				/// <summary>
				/// This is true only when the blind-transfer bit appears in the feature flags read
				/// by GetAddrCaps. Before that call it is false.
				/// </summary>
				public bool	SupportsBlindTransfer
				{
					get{
						return ((lineCallFeatures & TAPI2Enums.LineCallFeature.LINECALLFEATURE_BLINDTRANSFER) == TAPI2Enums.LineCallFeature.LINECALLFEATURE_BLINDTRANSFER);
					}
				}



			/// <summary>
			/// Copies the resulting byte[] from lineGetAddressCaps into TAPI2LineAddressCapabilities
			/// </summary>
			/// <param name="addrCaps"></param>
			/// <param name="buffer"></param>
			private bool FillAddressCaps(TAPI2LineAddressCapabilities addrCaps , byte[] buffer)
			{
				try
				{
					Decoder dec = null;
					TAPI2Enums.StringFormat format = line.StringFormat;

					dec = TAPI2Wrapper.GetDecoder(format);

					// A zero dwAddressSize or an unknown decoder yields a null name, not an empty
					// string.
					addressName = CAPI.CAPIUtilities.StringFromByteArray(buffer , (int)addrCaps.dwAddressOffset ,(int)addrCaps.dwAddressSize  , dec);
					lineCallInfoStates = (TAPI2Enums.LineCallInfoState)addrCaps.dwCallInfoStates;
					lineCallStates = (TAPI2Enums.LineCallState)addrCaps.dwCallStates;
					lineCallFeatures = (TAPI2Enums.LineCallFeature)addrCaps.dwCallFeatures;

					return true;
		
				}
				catch(Exception)
				{
					return false;
				}
			}


			#endregion


			#endregion
	}


}
