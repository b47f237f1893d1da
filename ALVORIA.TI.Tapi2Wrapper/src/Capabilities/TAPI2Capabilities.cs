/*
 * Declares managed mirrors of TAPI's line device and address capability blocks. They are laid out
 * sequentially, so the marshaller reads their fields in declared order. Each block starts with
 * dwTotalSize, dwNeededSize and dwUsedSize. Every Size/Offset pair locates variable-length data
 * placed after the fixed part, counted in bytes from the start of the block.
 */
using System;
using System.Runtime.InteropServices;
using ALVORIA.TI.Tapi2Wrapper.Structs;

namespace ALVORIA.TI.Tapi2Wrapper.Capabilities
{
	/// <summary>
	/// LINEDEVCAPS, in TAPI's field order, up to the line features.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class TAPI2LineDeviceCapabilities
	{
		/// <summary>
		/// Bytes in the buffer given to TAPI; the caller sets this before the call, and it must
		/// cover at least the fixed fields.
		/// </summary>
		public UInt32 dwTotalSize;
		/// <summary>
		/// When this exceeds dwTotalSize, the variable data did not fit, and a larger buffer is
		/// needed to get all of it.
		/// </summary>
		public UInt32 dwNeededSize;
		public UInt32 dwUsedSize;
		public UInt32 dwProviderInfoSize;
		public UInt32 dwProviderInfoOffset;
		public UInt32 dwSwitchInfoSize;
		public UInt32 dwSwitchInfoOffset;
		public UInt32 dwPermanentLineID;
		/// <summary>
		/// The line name is dwLineNameSize bytes at dwLineNameOffset. With offset 200 and size 10,
		/// it spans bytes 200 to 209, which SubArray or StringFromByteArray can cut out of the raw
		/// buffer.
		/// </summary>
		public UInt32 dwLineNameSize;
		public UInt32 dwLineNameOffset;
		public UInt32 dwStringFormat;
		public UInt32 dwAddressModes;
		public UInt32 dwNumAddresses;
		public UInt32 dwBearerModes;
		public UInt32 dwMaxRate;
		public UInt32 dwMediaModes;
		public UInt32 dwGenerateToneModes;
		public UInt32 dwGenerateToneMaxNumFreq;
		public UInt32 dwGenerateDigitModes;
		public UInt32 dwMonitorToneMaxNumFreq;
		public UInt32 dwMonitorToneMaxNumEntries;
		public UInt32 dwMonitorDigitModes;
		public UInt32 dwGatherDigitsMinTimeout;
		public UInt32 dwGatherDigitsMaxTimeout;
		public UInt32 dwMedCtlDigitMaxListSize;
		public UInt32 dwMedCtlMediaMaxListSize;
		public UInt32 dwMedCtlToneMaxListSize;
		public UInt32 dwMedCtlCallStateMaxListSize;
		public UInt32 dwDevCapFlags;
		public UInt32 dwMaxNumActiveCalls;
		public UInt32 dwAnswerMode;
		public UInt32 dwRingModes;
		public UInt32 dwLineStates;
		public UInt32 dwUUIAcceptSize;
		public UInt32 dwUUIAnswerSize;
		public UInt32 dwUUIMakeCallSize;
		public UInt32 dwUUIDropSize;
		public UInt32 dwUUISendUserUserInfoSize;
		public UInt32 dwUUICallInfoSize;
		public TAPI2Structs.LineDialParams MinDialParams;
		public TAPI2Structs.LineDialParams MaxDialParams;
		public TAPI2Structs.LineDialParams DefaultDialParams;
		public UInt32 dwNumTerminals;
		public UInt32 dwTerminalCapsSize;
		public UInt32 dwTerminalCapsOffset;
		public UInt32 dwTerminalTextEntrySize;
		public UInt32 dwTerminalTextSize;
		public UInt32 dwTerminalTextOffset;
		public UInt32 dwDevSpecificSize;
		public UInt32 dwDevSpecificOffset;
		/// <summary>
		/// Marshal.SizeOf on this class stops after this field, so a buffer sized from it alone
		/// leaves no room for names or provider data.
		/// </summary>
		public UInt32 dwLineFeatures;
	}

	/// <summary>
	/// LINEADDRESSCAPS, in TAPI's field order, up to the call features.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class TAPI2LineAddressCapabilities
	{
		public UInt32 dwTotalSize;
		public UInt32 dwNeededSize;
		public UInt32 dwUsedSize;
		public UInt32 dwLineDeviceID;
		/// <summary>
		/// The address string is found the same way: with offset 120 and size 8, it occupies bytes
		/// 120 to 127 of the returned block.
		/// </summary>
		public UInt32 dwAddressSize;
		public UInt32 dwAddressOffset;
		public UInt32 dwDevSpecificSize;
		public UInt32 dwDevSpecificOffset;
		public UInt32 dwAddressSharing;
		public UInt32 dwAddressStates;
		public UInt32 dwCallInfoStates;
		public UInt32 dwCallerIDFlags;
		public UInt32 dwCalledIDFlags;
		public UInt32 dwConnectedIDFlags;
		public UInt32 dwRedirectionIDFlags;
		public UInt32 dwRedirectingIDFlags;
		public UInt32 dwCallStates;
		public UInt32 dwDialToneModes;
		public UInt32 dwBusyModes;
		public UInt32 dwSpecialInfo;
		public UInt32 dwDisconnectModes;
		public UInt32 dwMaxNumActiveCalls;
		public UInt32 dwMaxNumOnHoldCalls;
		public UInt32 dwMaxNumOnHoldPendingCalls;
		public UInt32 dwMaxNumConference;
		public UInt32 dwMaxNumTransConf;
		public UInt32 dwAddrCapFlags;
		/// <summary>
		/// Last field mapped; later LINEADDRESSCAPS fields and the variable data sit beyond the
		/// marshalled size.
		/// </summary>
		public UInt32 dwCallFeatures;
	}
}
