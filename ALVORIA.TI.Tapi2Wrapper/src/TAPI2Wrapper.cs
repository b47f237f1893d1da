using System;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Diagnostics;

using ALVORIA.TI.Tapi2Wrapper.Constants;
using ALVORIA.TI.Tapi2Wrapper.Enums;
using static ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums;
using static ALVORIA.TI.Tapi2Wrapper.Structs.TAPI2Structs;
using ALVORIA.TI.Tapi2Wrapper.EventArgs;
using ALVORIA.TI.Tapi2Wrapper.Parameters;
using ALVORIA.TI.Tapi2Wrapper.CAPI;

using Microsoft.Win32;

namespace ALVORIA.TI.Tapi2Wrapper
{
	public class TAPI2Wrapper : IDisposable	{
		private TAPI2Wrapper.ErrorEvent errorHandler;
		/// <summary>
		/// Holds the callback delegate passed to lineInitializeEx. It must live as long as
		/// tapiHandle, or native callbacks would land on a collected delegate.
		/// </summary>
		private TAPI2Wrapper.LineCallBack tapiCallBackEvent;
		private TAPI2Line[] lines;
		
		#region External dll functions
		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineCompleteTransfer(IntPtr hCall,IntPtr hConsultCall,out IntPtr lphConfCall,uint dwTransferMode);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineBlindTransfer(IntPtr hCall, string lpszDestAddress, IntPtr dwCountryCode);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineGetCallStatus(IntPtr hCall, IntPtr dwCallStatus);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineDial(IntPtr hCall, string lpszDestAddress, IntPtr dwCountryCode);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineSetupTransfer(IntPtr hCall, out IntPtr lphConsultCall, IntPtr lpCallParams);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineInitializeEx(out IntPtr hLineApp, IntPtr hAppHandle,LineCallBack lCalllBack, string FriendlyAppName, out uint NumDevices, ref uint APIVersion, ref LineInitializationParameters lineExInitParams);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineNegotiateAPIVersion(	IntPtr hLineApp, 
																		uint dwDeviceID, 
																		uint dwAPILowVersion, uint dwAPIHighVersion, 
																		out uint lpdwAPIVersion, 
																		out LineExtensionID lpExtensionID);
	
		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineNegotiateExtVersion(IntPtr hLineApp, uint dwDeviceID, uint dwAPIVersion, uint dwExtLowVersion, uint dwExtHighVersion, out uint dwExtVersion);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineGetDevCaps(	IntPtr hLineApp,
																uint dwDeviceID, 
																uint dwAPIVersion, uint dwExtVersion,
																IntPtr lpLineDevCaps);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineGetAddressCaps(IntPtr hLineApp, uint dwDeviceID, uint dwAddressID, uint dwAPIVersion, uint dwExtVersion, IntPtr lpAddressCaps);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineOpen(	IntPtr hLineApp,
														uint dwDeviceID, 
														out IntPtr hLine, 
														uint dwAPIVersion, uint dwExtVersion, LineCallBack dwCallbackInstance,
														LineCallPrivilege dwPrivileges, LineMediaMode dwMediaModes,
														TAPI2LineCallParams lpCallParams);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineClose(IntPtr hLine);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineUncompleteCall(IntPtr hLine, uint dwCompletionID);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineShutdown(IntPtr hTapi);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineGetCallInfo(IntPtr hCall, IntPtr lpCallInfo);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]
		internal static extern LineErrReturn lineDeallocateCall(IntPtr hLine);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]	
		internal static extern LineErrReturn lineTranslateAddress(IntPtr hLineApp, 
																uint dwDeviceID, 
																uint dwAPIVersion, 
																string AddressIn, 
																uint dwCard, 
																uint dwTranslateOptions, 
																IntPtr lpTranslateOutput);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]	
		internal static extern int lineMakeCall(IntPtr hLine, out IntPtr hCall, string DestAddress, uint CountryCode, IntPtr lpCallParams);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]	
		internal static extern LineErrReturn lineDrop(IntPtr hCall,string UserInfo,uint dwSize);

		[DllImport("Tapi32.dll", CallingConvention=CallingConvention.StdCall, CharSet=CharSet.Auto, SetLastError=true)]	
		internal static extern LineErrReturn lineAnswer(IntPtr hCall,byte[] UserUserInfo,uint dwSize);
		#endregion

		#region Events
		// Events 
		public  delegate void ErrorEvent(Exception ex);

		public delegate void LineCallBack(uint dwDevice, uint dwMessage, uint dwInstance, uint dwParam1, uint dwParam2, uint dwParam3);

		public event ErrorEvent OnError
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { errorHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { errorHandler -= value; }
		}
		
		public event AppNewCallEventHandler AppNewCall 
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { appNewCallHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { appNewCallHandler -= value; }
		}
		private AppNewCallEventHandler appNewCallHandler = null;
		
        public delegate void AppNewCallEventHandler(object sender, AppNewCallEventArgs e);
		public delegate void CallStateEventHandler(object sender,  CallStateEventArgs e);
        
        public event CallStateEventHandler CallStateEvent 
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { callStateHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { callStateHandler -= value; }
		}
		private CallStateEventHandler callStateHandler = null;
		
        public  delegate void LineReplyEventHandler(object sender,  LineReplyEventArgs e);
        
        public event LineReplyEventHandler LineReplyEvent 
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { lineReplyHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { lineReplyHandler -= value; }
		}
		private LineReplyEventHandler lineReplyHandler = null;
		
        public delegate void CallEvent(TAPI2Call callInfo);
        
        public event CallEvent CallStateInfoEvent 
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { callStateInfoHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { callStateInfoHandler -= value; }
		}
		private CallEvent callStateInfoHandler = null;
		
        public  delegate void TapiEventHandler (string eventName);
        public event TapiEventHandler TapiEvent 
		{
			[MethodImpl(MethodImplOptions.Synchronized)] add { tapiEventHandler += value; }
			[MethodImpl(MethodImplOptions.Synchronized)] remove { tapiEventHandler -= value; }
		}
		private TapiEventHandler tapiEventHandler = null;
		#endregion
		
		private System.IntPtr tapiHandle = IntPtr.Zero;		
		private uint tapiVersion = TAPI2Constants.const_TapiVersion;
		private uint numberOfDevices = 0;

		#region Constructors
		[SecurityPermissionAttribute(SecurityAction.Demand)]
		public TAPI2Wrapper(string lineName)
		{		
			IntPtr hAppHandle = IntPtr.Zero;

			// create the callback function
			tapiCallBackEvent =new LineCallBack(MainLineCallBack);
			// Initialize tapi
			LineInitializationParameters lep;

			lep = new LineInitializationParameters();
			
			// The three sizes all equal the managed struct size because the caller allocates
			// exactly this struct and asks for nothing variable-length after it.
			lep.dwTotalSize = (uint)Marshal.SizeOf(lep);
			lep.dwNeededSize = lep.dwTotalSize;
			lep.dwUsedSize = lep.dwTotalSize;
			lep.hEvent = IntPtr.Zero;
			// With the hidden-window option, TAPI posts events to a window of its own and calls
			// MainLineCallBack from that window's message processing. No window handle or event
			// handle is needed, so hAppHandle and hEvent stay zero.
			lep.dwOptions = (uint) LineInitializeOption.LINEINITIALIZEEXOPTION_USEHIDDENWINDOW;
			
			try
			{
				// TAPI calls back through tapiCallBackEvent for as long as the app handle is open.
				// The field keeps the delegate reachable so the garbage collector does not collect
				// it while native code still holds a pointer to it.
				LineErrReturn retVal = lineInitializeEx(out tapiHandle, hAppHandle, tapiCallBackEvent, "TAPI2Wrapper",out numberOfDevices, ref tapiVersion, ref lep);
			
				// On failure, lines is left null, so Lines returns null and GetLineByFilter cannot
				// be used. CloseLines copes with the null.
				if (retVal != LineErrReturn.LINEERR_OK)
					RaiseError (retVal.ToString());
				else	
					retVal = InitializeLines();
			}
			catch(Exception e)
			{
				RaiseError(e);
			}
		}

		public void Dispose()
		{
			GC.SuppressFinalize(this);
			Dispose( true );
		}

		// Dispose logic
		private void Dispose(bool disposing)
		{
			// The shutdown runs under a lock on this instance. The synchronized event accessors
			// also lock on the instance, so subscribing blocks while shutdown is in progress.
			lock( this )
			{
				if(disposing)
				{
					ShutDown();
				}
			}
		}

		public IntPtr TapiHandle
		{
			get {return this.tapiHandle;}
		}

		public TAPI2Wrapper.LineCallBack TapiCallBackEvent
		{
			get {return this.tapiCallBackEvent;}
		}
		public int NumberOfDevices
		{
			get{ return (int)this.numberOfDevices;}
		}
		
		public int GetNumberOfDevices()
		{
			return (int)this.numberOfDevices;
		}
		#endregion

		#region Public Functions
		[SecurityPermissionAttribute(SecurityAction.Demand)]
		public LineErrReturn GetTranslateAddress(TAPI2Line inLine,string inDialNumber, ref LineTranslateOutput translateOutput, ref byte[] totalBuffer)
		{
			int extendByte = 1;
			int outBufferSize=Marshal.SizeOf(translateOutput)+2048;
			int initBufSize=outBufferSize;
			int needed = outBufferSize;
			bool partialBuffer = true;

			LineErrReturn inRetVal= LineErrReturn.LINEERR_STRUCTURETOOSMALL;

			// This loop grows the buffer until TAPI reports that everything fit. The first pass
			// gives extendByte 1, so dwTotalSize equals outBufferSize. Later passes size the buffer
			// to needed + 511. Example: if the struct is 24 bytes, the first buffer is 2072 bytes.
			// If TAPI then reports needed = 3000, extendByte is 3000 - 2072 + 512 = 1440 and the next
			// buffer is 1440 + 2071 = 3511 bytes.
			while (partialBuffer)
			{
				if ((needed - initBufSize ) > 0)
					extendByte = needed - outBufferSize +512;
				else
					extendByte = 1;
				
				// dwTotalSize is written into the struct before it is copied out, because TAPI
				// reads it to learn how large the caller's buffer is.
				translateOutput.dwTotalSize = (uint) (extendByte + (outBufferSize -1));
														
				IntPtr tBufferOut = Marshal.AllocHGlobal((int)translateOutput.dwTotalSize);
				Marshal.StructureToPtr (translateOutput, tBufferOut, true);
				inRetVal = lineTranslateAddress ( tapiHandle,
					inLine.DeviceID,
					tapiVersion,
					inDialNumber, 
					0, 
					0, 
					tBufferOut);
				
				// The returned header carries dwNeededSize and the string offsets. Those offsets
				// are relative to the start of the buffer, which is why the whole buffer is later
				// copied into totalBuffer.
				Marshal.PtrToStructure(tBufferOut, translateOutput);

				initBufSize =(int)translateOutput.dwTotalSize;
				needed = (int)translateOutput.dwNeededSize;
				// The loop repeats when the call succeeded but TAPI needed more room than was
				// given, or when it returned STRUCTURETOOSMALL. Any other error ends the loop, and
				// totalBuffer still receives the buffer from that last pass.
				partialBuffer = ((inRetVal==LineErrReturn.LINEERR_OK)&&(needed>initBufSize))||(inRetVal==LineErrReturn.LINEERR_STRUCTURETOOSMALL);
				
				if (!partialBuffer)
				{
					// totalBuffer is copied before the native buffer is freed. The offsets in
					// translateOutput index into this array.
					totalBuffer = new Byte[initBufSize];
					Marshal.Copy(tBufferOut,totalBuffer,0,initBufSize);
				}

				// Each pass frees its own buffer, so only the last pass's contents survive, and
				// only in totalBuffer.
				Marshal.FreeHGlobal(tBufferOut);
			}
			return (inRetVal);
		}

		[SecurityPermissionAttribute(SecurityAction.Demand)]
		public TAPI2Call DialNumber(TAPI2Line inLine, string inDialNumber, out IntPtr outCallHandle)
		{
			LineErrReturn lineTapiRtn = LineErrReturn.LINEERR_OK;
			LineTranslateOutput translateOutput = new LineTranslateOutput();
			TAPI2LineCallParams cParams=new TAPI2LineCallParams();
			uint callParamsSize;
			string LocationAddr;
			byte[] totalBuffer=null;

			outCallHandle = IntPtr.Zero;
			Decoder tDecoder = null;
			StringFormat tStringFormat = inLine.StringFormat;

			lineTapiRtn = GetTranslateAddress(inLine,inDialNumber,ref translateOutput,ref totalBuffer);
			// When translation fails, no call is attempted and null is returned instead of a call
			// object, so callers must check for null.
			if (lineTapiRtn != LineErrReturn.LINEERR_OK)
				return (null);
			tDecoder = GetDecoder(tStringFormat);

			
			// The dialable string is decoded with the line's own string format. With the binary
			// format GetDecoder returns null.
			LocationAddr = CAPIUtilities.StringFromByteArray(totalBuffer, (int)translateOutput.dwDialableStringOffset, (int)translateOutput.dwDialableStringSize, tDecoder);
			
			callParamsSize = (uint) Marshal.SizeOf(cParams);
			// The call parameters are laid out as the fixed struct followed by a variable part.
			// The displayable address is declared to start right after the struct, at offset
			// callParamsSize.
			cParams.dwTotalSize = callParamsSize + translateOutput.dwDisplayableStringSize;
			cParams.dwBearerMode = (uint)(LineBearerMode.LINEBEARERMODE_VOICE);
			cParams.dwMediaMode = (uint)(LineMediaMode.LINEMEDIAMODE_INTERACTIVEVOICE);
			cParams.dwCallParamFlags =(uint)(LineCallParamFlags.LINECALLPARAMFLAGS_NOHOLDCONFERENCE);
			cParams.dwAddressMode = (uint)(LineAddressMode.LINEADDRESSMODE_ADDRESSID);
			// Always uses the first address of the line. The line must report at least one
			// address, or this indexing throws.
			cParams.dwAddressID = inLine.TapiAddresses[0].AddressID;
			cParams.dwDisplayableAddressSize = translateOutput.dwDisplayableStringSize;
			cParams.dwDisplayableAddressOffset = callParamsSize;
			int cNeedSize = (int)(callParamsSize + translateOutput.dwDisplayableStringSize);
			
			IntPtr cParamsPtr =  Marshal.AllocHGlobal(cNeedSize); 

			
			IntPtr retBuf = cParamsPtr + (int)callParamsSize;

			Marshal.StructureToPtr( cParams, cParamsPtr,false );

			// The displayable address text itself goes where dwDisplayableAddressOffset points.
			Marshal.Copy(totalBuffer,(int)translateOutput.dwDisplayableStringOffset,retBuf,(int)translateOutput.dwDisplayableStringSize);

			
			int requestID = lineMakeCall(	inLine.LineHandle, 
											out outCallHandle,
											LocationAddr,
											0,
											cParamsPtr);
			// A negative result is an error, and no call is returned; a positive one is the
			// request ID of the call being placed.
			TAPI2Call retCall = requestID < 0 ? null : new TAPI2Call(this, outCallHandle);
			Marshal.FreeHGlobal(cParamsPtr);
			return( retCall);
			
		}

		[SecurityPermissionAttribute(SecurityAction.Demand)]
		public LineErrReturn LineDial(TAPI2Line inLine, IntPtr hCall, string inDialNumber)
		{
			LineErrReturn lineTapiRtn = LineErrReturn.LINEERR_OK;
			LineTranslateOutput translateOutput = new LineTranslateOutput();
			byte[] totalBuffer=null;
		 	
			lineTapiRtn = GetTranslateAddress(inLine,inDialNumber,ref translateOutput,ref totalBuffer);
			if (lineTapiRtn != LineErrReturn.LINEERR_OK)
				return (LineErrReturn.LINEERR_INVALADDRESS);

			// The translation only checks the number: it is dialed as the caller passed it, and the
			// country code argument is zero.
			LineErrReturn retVal = lineDial(hCall, inDialNumber, IntPtr.Zero);
			return( retVal);
		}
		public LineErrReturn LineCompleteTransfer(IntPtr hCall,IntPtr hTargetCall)
		{
			IntPtr lOutCall = IntPtr.Zero;
			LineErrReturn retVal = lineCompleteTransfer(hCall,hTargetCall,out lOutCall,1);
			return retVal;
		}

		[SecurityPermissionAttribute(SecurityAction.Demand)]
		public TAPI2Call LineTransferSetup(TAPI2Line inLine, IntPtr hCall, string inDialNumber,out IntPtr outCallHandle)
		{
			LineErrReturn lineTapiRtn = LineErrReturn.LINEERR_OK;
			LineTranslateOutput translateOutput = new LineTranslateOutput();
			TAPI2LineCallParams cParams=new TAPI2LineCallParams();
			uint callParamsSize;
			byte[] totalBuffer=null;
			outCallHandle = IntPtr.Zero;
            
			lineTapiRtn = GetTranslateAddress(inLine,inDialNumber,ref translateOutput,ref totalBuffer);
			if (lineTapiRtn != LineErrReturn.LINEERR_OK)
				return (null);

			callParamsSize = (uint) Marshal.SizeOf(cParams);
			// The same parameter layout as in DialNumber: the displayable address sits right after
			// the fixed struct.
			cParams.dwTotalSize = callParamsSize + translateOutput.dwDisplayableStringSize;
			cParams.dwBearerMode = (uint)(LineBearerMode.LINEBEARERMODE_VOICE);
			cParams.dwMediaMode = (uint)(LineMediaMode.LINEMEDIAMODE_INTERACTIVEVOICE);
			cParams.dwCallParamFlags =(uint)(LineCallParamFlags.LINECALLPARAMFLAGS_NOHOLDCONFERENCE);
			cParams.dwAddressMode = (uint)(LineAddressMode.LINEADDRESSMODE_ADDRESSID);
			cParams.dwAddressID = inLine.TapiAddresses[0].AddressID;
			cParams.dwDisplayableAddressSize = translateOutput.dwDisplayableStringSize;
			cParams.dwDisplayableAddressOffset = callParamsSize;
			int cNeedSize = (int)(callParamsSize + translateOutput.dwDisplayableStringSize);
			
			IntPtr cParamsPtr =  Marshal.AllocHGlobal(cNeedSize); 
			IntPtr retBuf = cParamsPtr + (int)callParamsSize;
			Marshal.StructureToPtr( cParams, cParamsPtr,false );

			Marshal.Copy(totalBuffer,(int)translateOutput.dwDisplayableStringOffset,retBuf,(int)translateOutput.dwDisplayableStringSize);
			
			LineErrReturn retVal=lineSetupTransfer (hCall,out outCallHandle,cParamsPtr);
			Marshal.FreeHGlobal(cParamsPtr);
			// The consultation call, or null when the setup failed.
			return( (int)retVal < 0 ? null : new TAPI2Call(this, outCallHandle));
		}

		public LineErrReturn HangUp(IntPtr inCallHandle)
		{
			// Hangs up with no user-to-user information, so the empty string is paired with a size
			// of zero.
			return lineDrop(inCallHandle,"",0);
		}

		public LineErrReturn PickUp(IntPtr inCallHandle)
		{
			// Answers with no user-to-user information, so the empty array is paired with a size
			// of zero.
			return lineAnswer(inCallHandle,new byte[0],0);
		}
		#endregion

		#region Private  && Static Functions
		private void RaiseError(string msg)
		{
			Exception e = new Exception(msg);
			RaiseError(e);
		}

		/// <summary>
		/// If no OnError handler is attached, the error is dropped without a trace. Constructor
		/// failures are therefore invisible to a caller that subscribes only after construction.
		/// </summary>
		private void RaiseError(Exception ex)
		{
			Exception temp;
			// The handler runs synchronously on the thread that raised the error, which can be the
			// TAPI callback thread.
			if (this.errorHandler != null)
			{	
				errorHandler(ex);
				try
				{
					temp = ex.InnerException;
					while (temp != null) temp=temp.InnerException;
				}
				catch{}
			}
		}
		public static string TapiEventToString(TAPI2Enums.TapiEvent ev)
		{
			return Enum.Format(typeof(TAPI2Enums.TapiEvent),ev,"G");
		}
		#endregion

		#region Event
		public virtual  void OnCallStateEvent(CallStateEventArgs e)
		{
			if (this.callStateHandler != null)
				this.callStateHandler(this, e);
		}
		
		public virtual void OnTapiEvent(string eventName)
		{
			if (this.tapiEventHandler != null)
				this.tapiEventHandler(eventName);			
		}

		public virtual void OnCallStateInfoEvent(TAPI2Call callItem)
		{
			if (this.callStateInfoHandler != null)
				this.callStateInfoHandler(callItem);			
		}
		
		public virtual void OnAppNewCall(AppNewCallEventArgs e)
		{
			if (this.appNewCallHandler != null)
				this.appNewCallHandler(this, e);
		}
		#endregion

		#region Lines Info
		public TAPI2Line [] Lines
		{
			get {return lines;}
		}
		#endregion

		#region Line Information
		private LineErrReturn DeallocateCall(IntPtr hCall)
		{
			if (hCall!=IntPtr.Zero)
                return lineDeallocateCall(hCall);
			else
				return LineErrReturn.LINEERR_OK;
		}

		/// <summary>
		/// Every TAPI message is first reported by name through TapiEvent, and only then
		/// dispatched. For call messages, dwDevice carries the call handle, not a device ID.
		/// </summary>
		public void MainLineCallBack(uint dwDevice,  uint dwMessage,  uint dwInstance,  uint dwParam1, uint dwParam2, uint dwParam3)
		{
			OnTapiEvent(((TAPI2Enums.TapiEvent)dwMessage).ToString());
			switch ((TAPI2Enums.TapiEvent)dwMessage)  
			{

				case TAPI2Enums.TapiEvent.LINE_ADDRESSSTATE:
					// This event indicates that the status of the address has changed. 
					break;
				case TAPI2Enums.TapiEvent.LINE_CALLINFO:
					// This event indicates that some of the fields in the lineCallInfo structure have changed. Exactly which fields have changed is not specified.
					OnCallStateInfoEvent(new TAPI2Call(this, (IntPtr)dwDevice));
					break;
				case TAPI2Enums.TapiEvent.LINE_CALLSTATE:
					// This event is used by service providers to inform applications when the status of a call changes. 
					LineCallState lineCallState = (LineCallState)dwParam1;
					IntPtr callHandle=(IntPtr)dwDevice;
					OnCallStateEvent(new CallStateEventArgs(callHandle, new TAPI2Call(this,callHandle),lineCallState,dwParam2));
					// The handle is deallocated only after subscribers have seen the idle state,
					// so handlers may still use it during the event. Afterwards the handle is
					// invalid, and the wrapper objects handed out must not be used with it.
					if (lineCallState==LineCallState.LINECALLSTATE_IDLE)
					{
						DeallocateCall(callHandle);
					}
					break;
				case TAPI2Enums.TapiEvent.LINE_CLOSE:
					// This event is sent whenever a line that the application is currently using has been forcibly closed. 
					break;
				case TAPI2Enums.TapiEvent.LINE_DEVSPECIFIC:
					// This event is sent back to the application to indicate that the message originated at a remote party location or PBX. 
					break;
				case TAPI2Enums.TapiEvent.LINE_DEVSPECIFICFEATURE:
					//This event is sent back to the application to indicate that the message originated at a remote party location or PBX. 
					break;
				case TAPI2Enums.TapiEvent.LINE_GATHERDIGITS:
					// This message indicates that the digit gathering request, started via lineGatherDigits, has terminated. 
					break;
				case TAPI2Enums.TapiEvent.LINE_GENERATE:
					// This event indicates a completion of one generation request. 
					break;
				case TAPI2Enums.TapiEvent.LINE_LINEDEVSTATE:
					//This event indicates that the status of the line device has changed. 
					break;
				case TAPI2Enums.TapiEvent.LINE_MONITORDIGITS:
					//This event indicates that a digit (DTMF or pulse) was detected on the specified call. 
					break;
				case TAPI2Enums.TapiEvent.LINE_MONITORMEDIA:
					//This event indicates that a media-mode was detected on the specified call.
					break;
				case TAPI2Enums.TapiEvent.LINE_MONITORTONE:
					//This event indicates that the specified tone was detected on the specified call. 
					break;
				case TAPI2Enums.TapiEvent.LINE_REPLY:
					//This event indicates that the reply from an asynchronous function is being returned. The wParam parameter identifies the original asynchronous request.
					break;
				case TAPI2Enums.TapiEvent.LINE_REQUEST:
					//This asynchronous specifies that the device for this line is in a requested mode. 
					break;
				case TAPI2Enums.TapiEvent.PHONE_BUTTON:
					//This asynchronous event indicates that the user has pressed a button on the phone. 
					break;
				case TAPI2Enums.TapiEvent.PHONE_CLOSE:
					//This asynchronous event indicates that the service provider has forcibly closed the phone. 
					break;
				case TAPI2Enums.TapiEvent.PHONE_DEVSPECIFIC:
					//This event is sent back to the application to indicate that the message originated at a remote party location or PBX. 
					break;
				case TAPI2Enums.TapiEvent.PHONE_REPLY:
					//This event indicates that the reply from an asynchronous function is being returned.
					break;
				case TAPI2Enums.TapiEvent.PHONE_STATE:
					//This event indicates that the state of the phone device has changed. 
					break;
				case TAPI2Enums.TapiEvent.LINE_CREATE:
					//This event indicates that a new line device is created and it is time for the application to update its internal references to the line device number range that is supported. 
					break;
				case TAPI2Enums.TapiEvent.PHONE_CREATE:
					//This event indicates that a new phone device is created and it is time for the application to update its internal references to the phone device number range that is supported. 
					break;
				case TAPI2Enums.TapiEvent.LINE_AGENTSPECIFIC:
					//This event indicates the notification of a service provider specific event associated with an Automatic Call Distributor (ACD) agent. 
					break;
				case TAPI2Enums.TapiEvent.LINE_AGENTSTATUS:
					//This event indicates a change in the specified ACD agent's status. 
					break;
				case TAPI2Enums.TapiEvent.LINE_APPNEWCALL:
					// This event indicates that a new call appearance handle has been created on an existing call. 
					IntPtr newCallHandle=(IntPtr)dwParam2;
					IntPtr lineHandle=(IntPtr)dwDevice;
					// dwParam1 is the address ID; the line is the one whose handle came in dwDevice.
					OnAppNewCall(new AppNewCallEventArgs(Array.Find(lines, l => l.LineHandle == lineHandle),new TAPI2Call(this, newCallHandle)));
					break;
				case TAPI2Enums.TapiEvent.LINE_PROXYREQUEST:
					//This event indicates to the proxy service provider that the specified proxy request is being made. 
					break;
				case TAPI2Enums.TapiEvent.LINE_REMOVE:
					//This event indicates that a line device has been removed from the system and it is time for the application to update its internal references to the line device number range that is supported. 
					break;
				case TAPI2Enums.TapiEvent.PHONE_REMOVE:
					//This event indicates that a phone device has been removed from the system and it is time for the application to update its internal references to the phone device number range that is supported. 
					break;
				default:
					break;
			}
		}
		#endregion

		private LineErrReturn InitializeLines()
		{
			// There is exactly one entry per device, in device-ID order. Lines that fail
			// negotiation are still stored, marked incompatible, so indexes keep matching device
			// IDs.
			lines = new TAPI2Line[numberOfDevices];
	
			for (int i=0;i < numberOfDevices;i++)
			{
				LineErrReturn retVal;
				LineExtensionID lineExtensionID;
				uint apiVersion;

				TAPI2Line inLine = new TAPI2Line(this,(uint)i);

				LineErrReturn tapiRet = lineNegotiateAPIVersion(
					this.tapiHandle, 
					(uint) i, 
					TAPI2Constants.TAPILOWVERSION, 
					TAPI2Constants.TAPIHIVERSION, 
					out apiVersion, 
					out lineExtensionID); 

				if ( tapiRet == LineErrReturn.LINEERR_OK)
				{	
					inLine.TapiNegotiatedVer  = apiVersion;
					inLine.LineExtensionID    = lineExtensionID;
					uint extVersionNumber = 0;
					LineErrReturn negoExtVer=lineNegotiateExtVersion(
						this.tapiHandle, 
						(uint)i, 
						inLine.TapiNegotiatedVer, 
						TAPI2Constants.TSPLOWEXTVERSION, 
						TAPI2Constants.TSPHIEXTVERSION, 
						out extVersionNumber);
					
					// A failed extension negotiation is not an error; the line simply runs with
					// extension version 0.
					inLine.ExtVersion = extVersionNumber;
					if (negoExtVer!=LineErrReturn.LINEERR_OK)
						inLine.ExtVersion = 0;
                    
					retVal=inLine.GetDeviceCaps();
					if (retVal!=LineErrReturn.LINEERR_OK)
					{
						// A line whose capabilities cannot be read stays in the array but is
						// marked invalid, and GetLineByFilter skips it.
						RaiseError (retVal.ToString());
						inLine.LineValid = false;
					}	
				}
				else
				{
					inLine.IsCompatible = false;
				}

				lines[i] = inLine;
			}

			// Always reports success. Failures for individual lines show up only through OnError
			// and the line flags.
			return LineErrReturn.LINEERR_OK;
		}

		/// <summary>
		/// Returns the first compatible, valid voice line whose name and inLineName share a prefix,
		/// in either direction. For example, "Line" matches "Line 1", and "Line 1 ext" also matches
		/// "Line 1". The line is opened with monitor and owner privileges before it is returned.
		/// </summary>
		public TAPI2Line GetLineByFilter(string inLineName)
		{
			TAPI2Line tLine;
			bool isFound = false;
			LineCallPrivilege lCallPriv = LineCallPrivilege.LINECALLPRIVILEGE_MONITOR | LineCallPrivilege.LINECALLPRIVILEGE_OWNER;
			for(int i=0; i < lines.Length; i++)
			{
				tLine = lines[i];
				// Capabilities are read again here, so the name and flags reflect the current
				// device state rather than the state at construction.
				tLine.GetDeviceCaps();
				isFound = false;
				if ((tLine.IsCompatible)&&(tLine.LineValid))
				{
					// Whichever name is shorter is treated as the prefix, so an empty inLineName
					// matches the first eligible voice line.
					if (inLineName.Length > tLine.LineName.Length )
						isFound = inLineName.IndexOf(tLine.LineName) == 0 ;
					else
						isFound = tLine.LineName.IndexOf(inLineName) == 0 ;                    
					if (isFound == true) 
						isFound = tLine.IsVoiceLine();

					if (isFound == true)					
					{
						LineErrReturn lRetVal = tLine.FillAddressCaps();
						for (int j=0;j < tLine.NumOfAddresses; j++)
						{
							System.Diagnostics.Debug.WriteLine ("Line = " + tLine.DeviceID
								+" Address = " + j + 
								" Address ExtVer = " + tLine.TapiAddresses[j].ExtVersion);
						}
						
						lRetVal = tLine.LineOpen(tLine.DeviceID,lCallPriv);
						return tLine;
					}
				}
			}
			if (isFound == false)
			{
				// Throws when no line matches, so the null return below is never reached by a
				// normal exit from the loop.
				throw new Exception("Line " + inLineName + " could not be registered!");
			}
            
			return null;
		}

		/// <summary>
		/// Lines are closed before the TAPI handle is shut down, because line handles belong to
		/// that app handle.
		/// </summary>
		public LineErrReturn ShutDown()
		{
			CloseLines();
			if (tapiHandle!=IntPtr.Zero)
				return lineShutdown(tapiHandle);
			else
				return LineErrReturn.LINEERR_OK;
		}
	
		/// <summary>
		/// Every entry is closed, including lines that were never opened. This relies on LineClose
		/// coping with a line that is not open.
		/// </summary>
		private void CloseLines()
		{
			if (lines == null)
				return;
			for(int i=0; i < lines.Length; i++)
			{
				lines[i].LineClose();
			}
		}
		
		/// <summary>
		/// Returns null for the binary format and for any value not listed, so callers must accept
		/// a null decoder. The double-byte format is decoded with code page 1252.
		/// </summary>
		public static Decoder GetDecoder(StringFormat sf)
		{
			Decoder retDecoder=null;
			Encoding tEncoding;

			switch (sf)
			{
				case StringFormat.STRINGFORMAT_ASCII:
					tEncoding= new ASCIIEncoding();
					retDecoder=tEncoding.GetDecoder();
					break;
				case StringFormat.STRINGFORMAT_BINARY:
					break;
				case StringFormat.STRINGFORMAT_DBCS:
					tEncoding = Encoding.GetEncoding(1252);
					retDecoder=tEncoding.GetDecoder();
					break;
				case StringFormat.STRINGFORMAT_UNICODE:
					tEncoding = new UnicodeEncoding();
					retDecoder=tEncoding.GetDecoder();
					break;
			}
		
			return retDecoder;
		}
	}
}
