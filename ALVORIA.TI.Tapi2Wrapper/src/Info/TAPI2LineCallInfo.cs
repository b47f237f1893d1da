/*
 * Mirrors TAPI's call information block as a sequentially laid-out class. Its fixed fields are
 * marshalled in declared order, and the dialing parameters are embedded. The many Size/Offset
 * pairs point at strings and binary data placed after the fixed part, counted in bytes from the
 * block's start. Those bytes lie outside the class and must be read from the raw buffer.
 */
using System;
using System.Runtime.InteropServices;
using ALVORIA.TI.Tapi2Wrapper.Structs;

namespace ALVORIA.TI.Tapi2Wrapper.Info
{
	/// <summary>
	/// LINECALLINFO, in TAPI's field order, up to the device specific data.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class TAPI2LineCallInfo
	{
		/// <summary>
		/// Set by the caller to the full buffer size before TAPI fills the block.
		/// </summary>
		public UInt32 dwTotalSize;
		public UInt32 dwNeededSize;
		public UInt32 dwUsedSize;
		/// <summary>
		/// IntPtr follows the process's pointer width. In a 64-bit process, the three UInt32s
		/// before it end at byte 12, so 4 padding bytes put it at 16. In a 32-bit process it sits
		/// at 12. Every later offset therefore differs between the two.
		/// </summary>
		public IntPtr hLine;
		public UInt32 dwLineDeviceID;
		public UInt32 dwAddressID;
		public UInt32 dwBearerMode;
		public UInt32 dwRate;
		public UInt32 dwMediaMode;
		public UInt32 dwAppSpecific;
		public UInt32 dwCallID;
		public UInt32 dwRelatedCallID;
		public UInt32 dwCallParamFlags;
		public UInt32 dwCallStates;
		public UInt32 dwMonitorDigitModes;
		public UInt32 dwMonitorMediaModes;
		public TAPI2Structs.LineDialParams DialParams;
		public UInt32 dwOrigin;
		public UInt32 dwReason;
		public UInt32 dwCompletionID;
		public UInt32 dwNumOwners;
		public UInt32 dwNumMonitors;
		public UInt32 dwCountryCode;
		public UInt32 dwTrunk;
		public UInt32 dwCallerIDFlags;
		public UInt32 dwCallerIDSize;
		/// <summary>
		/// The caller ID text is dwCallerIDSize bytes starting here. With offset 300 and size 12,
		/// it is bytes 300 to 311, and size 0 means there is none.
		/// </summary>
		public UInt32 dwCallerIDOffset;
		public UInt32 dwCallerIDNameSize;
		public UInt32 dwCallerIDNameOffset;
		public UInt32 dwCalledIDFlags;
		public UInt32 dwCalledIDSize;
		public UInt32 dwCalledIDOffset;
		public UInt32 dwCalledIDNameSize;
		public UInt32 dwCalledIDNameOffset;
		public UInt32 dwConnectedIDFlags;
		public UInt32 dwConnectedIDSize;
		public UInt32 dwConnectedIDOffset;
		public UInt32 dwConnectedIDNameSize;
		public UInt32 dwConnectedIDNameOffset;
		public UInt32 dwRedirectionIDFlags;
		public UInt32 dwRedirectionIDSize;
		public UInt32 dwRedirectionIDOffset;
		public UInt32 dwRedirectionIDNameSize;
		public UInt32 dwRedirectionIDNameOffset;
		public UInt32 dwRedirectingIDFlags;
		public UInt32 dwRedirectingIDSize;
		public UInt32 dwRedirectingIDOffset;
		public UInt32 dwRedirectingIDNameSize;
		public UInt32 dwRedirectingIDNameOffset;
		public UInt32 dwAppNameSize;
		public UInt32 dwAppNameOffset;
		public UInt32 dwDisplayableAddressSize;
		public UInt32 dwDisplayableAddressOffset;
		public UInt32 dwCalledPartySize;
		public UInt32 dwCalledPartyOffset;
		public UInt32 dwCommentSize;
		public UInt32 dwCommentOffset;
		public UInt32 dwDisplaySize;
		public UInt32 dwDisplayOffset;
		public UInt32 dwUserUserInfoSize;
		public UInt32 dwUserUserInfoOffset;
		public UInt32 dwHighLevelCompSize;
		public UInt32 dwHighLevelCompOffset;
		public UInt32 dwLowLevelCompSize;
		public UInt32 dwLowLevelCompOffset;
		public UInt32 dwChargingInfoSize;
		public UInt32 dwChargingInfoOffset;
		public UInt32 dwTerminalModesSize;
		public UInt32 dwTerminalModesOffset;
		public UInt32 dwDevSpecificSize;
		/// <summary>
		/// Last field mapped; the class's marshalled size ends here.
		/// </summary>
		public UInt32 dwDevSpecificOffset;
	}
}
