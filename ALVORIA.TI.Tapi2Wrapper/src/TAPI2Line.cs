using System;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using ALVORIA.TI.Tapi2Wrapper.Enums;
using ALVORIA.TI.Tapi2Wrapper.Structs;
using ALVORIA.TI.Tapi2Wrapper.Capabilities;
using ALVORIA.TI.Tapi2Wrapper.CAPI;
using System.Text;
using System.Windows.Forms;
using LineErrReturn = ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.LineErrReturn;
using StringFormat = ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.StringFormat;
using LineAddressMode = ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.LineAddressMode;
using LineBearerMode = ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.LineBearerMode;
using LineMediaMode = ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.LineMediaMode;
using LineFeature = ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.LineFeature;
using LineCallPrivilege = ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.LineCallPrivilege;
using LineExtensionID = ALVORIA.TI.Tapi2Wrapper.Structs.TAPI2Structs.LineExtensionID;
#if DEBUG
	using System.Diagnostics;
#endif

namespace ALVORIA.TI.Tapi2Wrapper
{
	public class TAPI2Line
	{

		#region Private Member Variables
		private TAPI2Wrapper parent = null;
		private uint deviceID = 0;
		protected internal uint tapiNegotiatedVer;
		protected internal LineExtensionID lineExtensionID;

		private String providerInfo;
		private String switchInfo;

		private uint permanentLineID;
		private String lineName;


		private StringFormat stringFormat;

		private LineAddressMode addressModes;
		private uint numOfAddresses;

		private LineBearerMode bearerModes;
		private uint maxRate;

		private LineMediaMode mediaModes;

		private LineFeature lineFeatures;

		private bool lineValid = true;

		protected internal bool isCompatible = true;
		protected internal uint extVersion = 0x00000000;
		private IntPtr lineHandle;
		private TAPI2Address[] tapi2Addresses;

		#endregion

		#region Constructors

		/// <summary>
		/// <para>
		/// Initializes a <b>TAPI2Line</b> class object.			
		/// </para>
		/// </summary>
		/// <param name="inTapi">
		/// <para>
		/// TAPI2Wrapper parent handle that manages this <b> Line </b>.
		/// </para>
		/// </param>
		/// <param name="inDeviceID">
		/// <para>
		/// Id of the device for which this <b>TAPI2Line</b> object is created.
		/// This is an zero-based index for all device lines present in the system.
		/// </para>
		/// </param>
		public TAPI2Line(TAPI2Wrapper inTapi, uint inDeviceID)
		{
			deviceID = inDeviceID;
			parent = inTapi;
			extVersion = 0x00000000;
			lineValid = true;
		}
		#endregion


		#region Properties

		public IntPtr TapiHandle
		{
			get
			{
				if (parent != null)
					return parent.TapiHandle;
				else
					return IntPtr.Zero;
			}
		}
		
		public uint DeviceID
		{
			get
			{
				return deviceID;
			}
		}

		public uint TapiNegotiatedVer
		{
			get
			{
				return tapiNegotiatedVer;
			}
			set
			{
				tapiNegotiatedVer = value;
			}
		}
		/// <summary>
		/// <para>
		/// A structure identifying the available extensions for this Line.
		/// </para>
		/// </summary>
		public LineExtensionID LineExtensionID
		{
			get
			{
				return lineExtensionID;
			}
			set
			{
				lineExtensionID = value;
			}
		}

		/// <summary>
		/// <para>
		/// Gets the extension version.
		/// </para>
		/// </summary>
		public uint ExtVersion
		{
			get
			{
				return extVersion;
			}
			set
			{
				extVersion = value;
			}
		}

		/// <summary>
		/// <para>
		/// Gets if this line is compatible with the negotiated API Version.
		/// </para>
		/// </summary>
		public bool IsCompatible
		{
			get
			{
				return isCompatible;
			}
			set
			{
				isCompatible = value;
			}
		}

		/// <summary>
		/// <para>
		/// A string identifying this service provider.
		/// </para>
		/// </summary>
		public String ProviderInfo
		{
			get
			{
				return providerInfo;
			}
		}

		/// <summary>
		/// <para>
		/// A string identifying the switch providing service.
		/// </para>
		/// </summary>
		public String SwitchInfo
		{
			get
			{
				return switchInfo;
			}
		}

		/// <summary>
		/// <para>
		/// A location-independent identifier of the line device, starting at 0.
		/// </para>
		/// </summary>
		public uint PermanentLineID
		{
			get
			{
				return permanentLineID;
			}
		}

		/// <summary>
		/// <para>
		/// A string giving the name for the line.
		/// </para>
		/// </summary>
		public String LineName
		{
			get
			{
				return lineName;
			}
		}

		/// <summary>
		/// <para>
		/// Identifies the character set used in the string fields of Tag value pairs.
		/// </para>
		/// </summary>
		public StringFormat StringFormat
		{
			get
			{
				return stringFormat;
			}
		}

		/// <summary>
		/// <para>
		/// Address modes.
		/// </para>
		/// </summary>
		public LineAddressMode AddressModes
		{
			get
			{
				return addressModes;
			}
		}

		/// <summary>
		/// <para>
		/// Number of Addresses on this line.
		/// </para>
		/// </summary>
		public uint NumOfAddresses
		{
			get
			{
				return numOfAddresses;
			}
		}

		/// <summary>
		/// <para>
		/// Possible incoming and outgoing bearer modes.
		/// </para>
		/// </summary>
		public LineBearerMode BearerModes
		{
			get
			{
				return bearerModes;
			}
		}

		/// <summary>
		/// <para>
		/// The maximum data rate in bits per second for the lineconnection.
		/// </para>
		/// </summary>
		public uint MaxRate
		{
			get
			{
				return maxRate;
			}
		}

		/// <summary>
		/// <para>
		/// Media modes that this line device and any address on it supports.
		/// </para>
		/// </summary>
		public LineMediaMode MediaModes
		{
			get
			{
				return mediaModes;
			}
		}
		/// <summary>
		/// <para>
		/// Gets the line handle opened via this TAPIWrapper object.
		/// </para>
		/// </summary>
		public IntPtr LineHandle
		{
			get
			{
				return lineHandle;
			}
		}

		/// <summary>
		/// <para>
		/// Line features.
		/// </para>
		/// </summary>
		public LineFeature LineFeatures
		{
			get
			{
				return lineFeatures;
			}
		}

		public TAPI2Address[] TapiAddresses
		{
			get
			{
				return tapi2Addresses;
			}
		}

        //Making it set and get so that it can also be set by the application. 
        public bool LineValid
        {
            set
            {
                lineValid = value;
            }

			get
			{
                return lineValid;
			}			
		}	

		#endregion
        #region API Wrapper methods

        [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand)]
        public LineErrReturn GetDeviceCaps()
        {
            TAPI2LineDeviceCapabilities lpLineDevCaps = new TAPI2LineDeviceCapabilities();

            int extendByte = 1;

            int lpLineDevCapsSize = Marshal.SizeOf(lpLineDevCaps);

            int origSize = lpLineDevCapsSize;

            int dwNeededSize = lpLineDevCapsSize;


            bool continueOp = true;

            IntPtr ptrlpLineDevCaps;

            byte[] buffer = null;

            LineErrReturn lineret = LineErrReturn.LINEERR_STRUCTURETOOSMALL;

            while (continueOp)
            {
                if (dwNeededSize - origSize > 0)
                    extendByte = (dwNeededSize - lpLineDevCapsSize) + 1;
                else
                    extendByte = 1;

                lpLineDevCaps.dwTotalSize = (uint)extendByte + ((uint)lpLineDevCapsSize - 1);

                ptrlpLineDevCaps = Marshal.AllocHGlobal(dwNeededSize);

                Marshal.StructureToPtr(lpLineDevCaps, ptrlpLineDevCaps, true);

                lineret = TAPI2Wrapper.lineGetDevCaps(TapiHandle, DeviceID, TapiNegotiatedVer, 0, ptrlpLineDevCaps);

                Marshal.PtrToStructure(ptrlpLineDevCaps, lpLineDevCaps);

                origSize = (int)lpLineDevCaps.dwTotalSize;
                dwNeededSize = (int)lpLineDevCaps.dwNeededSize;

                continueOp = (lineret == LineErrReturn.LINEERR_OK) && (dwNeededSize > origSize) || lineret == LineErrReturn.LINEERR_STRUCTURETOOSMALL;

                // Copying the unmanaged buffer
                if (!continueOp)
                {
                    buffer = new byte[origSize];
                    Marshal.Copy(ptrlpLineDevCaps, buffer, 0, origSize);
                }

                Marshal.FreeHGlobal(ptrlpLineDevCaps);

            }

            if (lineret == LineErrReturn.LINEERR_OK)
            {
                if (!FillDeviceCaps(lpLineDevCaps, buffer))
                {
                	LineValid = false;
                }
            }

            return lineret;
        }

        [SecurityPermissionAttribute(System.Security.Permissions.SecurityAction.Demand)]
        public LineErrReturn GetLineStatus()
        {
            TAPI2LineDeviceCapabilities lpLineDevCaps = new TAPI2LineDeviceCapabilities();

            int extendByte = 1;

            int lpLineDevCapsSize = Marshal.SizeOf(lpLineDevCaps);

            int origSize = lpLineDevCapsSize;

            int dwNeededSize = lpLineDevCapsSize;


            bool continueOp = true;

            IntPtr ptrlpLineDevCaps;

            byte[] buffer = null;

            LineErrReturn lineret = LineErrReturn.LINEERR_STRUCTURETOOSMALL;

            while (continueOp)
            {
                if (dwNeededSize - origSize > 0)
                    extendByte = (dwNeededSize - lpLineDevCapsSize) + 1;
                else
                    extendByte = 1;

                lpLineDevCaps.dwTotalSize = (uint)extendByte + ((uint)lpLineDevCapsSize - 1);

                ptrlpLineDevCaps = Marshal.AllocHGlobal(dwNeededSize);

                Marshal.StructureToPtr(lpLineDevCaps, ptrlpLineDevCaps, true);

                lineret = TAPI2Wrapper.lineGetDevCaps(TapiHandle, DeviceID, TapiNegotiatedVer, 0, ptrlpLineDevCaps);

                Marshal.PtrToStructure(ptrlpLineDevCaps, lpLineDevCaps);

                origSize = (int)lpLineDevCaps.dwTotalSize;
                dwNeededSize = (int)lpLineDevCaps.dwNeededSize;

                continueOp = (lineret == LineErrReturn.LINEERR_OK) && (dwNeededSize > origSize) || lineret == LineErrReturn.LINEERR_STRUCTURETOOSMALL;

                // Copying the unmanaged buffer
                if (!continueOp)
                {
                    buffer = new byte[origSize];
                    Marshal.Copy(ptrlpLineDevCaps, buffer, 0, origSize);
                }

                Marshal.FreeHGlobal(ptrlpLineDevCaps);

            }

            if (lineret == LineErrReturn.LINEERR_OK)
            {
                if (!FillDeviceCaps(lpLineDevCaps, buffer))
                {
                    LineValid = false;
                }
            }

            return lineret;
        }


        public LineErrReturn FillAddressCaps()
        {
            LineErrReturn lineret = LineErrReturn.LINEERR_OK;
            TAPI2Address tapiAddress;

            for (int i = 0; i < NumOfAddresses; i++)
            {
                tapiAddress = new TAPI2Address(this, (uint)i, ExtVersion);

                lineret = tapiAddress.GetAddrCaps();

                if (lineret == LineErrReturn.LINEERR_OK)
                    tapiAddress.IsAddressValid = true;
                else
                {
                    tapiAddress.IsAddressValid = false;
                    System.Diagnostics.Debug.WriteLine("Error filling Address " + i + " for Line " + DeviceID);
                }

                tapi2Addresses[i] = tapiAddress;
            }

            return lineret;
        }

        #endregion
        public String GetLineInfoString()
        {
            StringBuilder sb = new StringBuilder(600);

            sb.Append("Device ID: " + DeviceID + Environment.NewLine);
            sb.Append("Line Name: " + this.LineName + Environment.NewLine);
            sb.Append("Provider Info: " + this.ProviderInfo + Environment.NewLine);
            sb.Append("Switch Info: " + this.SwitchInfo + Environment.NewLine);
            sb.Append("Address Modes: " + AddressModes + Environment.NewLine);
            sb.Append("Bearer Modes: " + BearerModes + Environment.NewLine);
            sb.Append("Media Modes: " + MediaModes + Environment.NewLine);
            sb.Append("Is Voice Line: " + this.IsVoiceLine().ToString() + Environment.NewLine);
            sb.Append("Number of Addresses: " + NumOfAddresses.ToString() + Environment.NewLine);
            sb.Append("Line Features: " + LineFeatures + Environment.NewLine);
            sb.Append("Extension Version: " + this.ExtVersion.ToString("X") + Environment.NewLine);

            return sb.ToString();
        }

        public bool IsVoiceLine()
        {
            return (this.BearerModes & LineBearerMode.LINEBEARERMODE_VOICE) != 0 &&
                        (this.MediaModes & LineMediaMode.LINEMEDIAMODE_INTERACTIVEVOICE) != 0 &&
                        (this.LineFeatures & LineFeature.LINEFEATURE_MAKECALL) != 0;
        }

        public LineErrReturn LineClose()
        {
            if (lineHandle != IntPtr.Zero)
            {
                LineErrReturn closed = TAPI2Wrapper.lineClose(lineHandle);
                lineHandle = IntPtr.Zero;
                return closed;
            }

            return LineErrReturn.LINEERR_OK;
        }

        public LineErrReturn LineOpen(uint inDeviceID, LineCallPrivilege priv)
        {
            if (priv == LineCallPrivilege.LINECALLPRIVILEGE_NONE)
                return LineErrReturn.LINEERR_INVALCALLPRIVILEGE;

            if (IsCompatible == false)
                return LineErrReturn.LINEERR_INCOMPATIBLEAPIVERSION;

            Tapi2Wrapper.Parameters.TAPI2LineCallParams tapi2CallParams = new Tapi2Wrapper.Parameters.TAPI2LineCallParams();

            return TAPI2Wrapper.lineOpen(TapiHandle, inDeviceID, out lineHandle, TapiNegotiatedVer, ExtVersion, parent.TapiCallBackEvent, priv, MediaModes, tapi2CallParams);
        }

        #region Private Methods

        private bool FillDeviceCaps(TAPI2LineDeviceCapabilities inLineDevCaps, byte[] buffer)
        {
            try
            {
                Decoder decoder = null;

                stringFormat = (StringFormat)inLineDevCaps.dwStringFormat;

                decoder = TAPI2Wrapper.GetDecoder(StringFormat);

                providerInfo = CAPIUtilities.StringFromByteArray(buffer, (int)inLineDevCaps.dwProviderInfoOffset, (int)inLineDevCaps.dwProviderInfoSize, decoder);

                switchInfo = CAPIUtilities.StringFromByteArray(buffer, (int)inLineDevCaps.dwSwitchInfoOffset, (int)inLineDevCaps.dwSwitchInfoSize, decoder);

                permanentLineID = inLineDevCaps.dwPermanentLineID;

                lineName = CAPIUtilities.StringFromByteArray(buffer, (int)inLineDevCaps.dwLineNameOffset, (int)inLineDevCaps.dwLineNameSize, decoder);

                addressModes = (LineAddressMode)inLineDevCaps.dwAddressModes;
                numOfAddresses = inLineDevCaps.dwNumAddresses;

                tapi2Addresses = new TAPI2Address[numOfAddresses];

                bearerModes = (LineBearerMode)inLineDevCaps.dwBearerModes;
                maxRate = inLineDevCaps.dwMaxRate;

                mediaModes = (LineMediaMode)inLineDevCaps.dwMediaModes;

                lineFeatures = (LineFeature)inLineDevCaps.dwLineFeatures;

                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
                return false;
            }
        }
        #endregion
    }
}
