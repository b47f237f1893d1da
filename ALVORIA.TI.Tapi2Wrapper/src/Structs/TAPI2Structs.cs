/*
 * Groups plain value structs of 32-bit fields in a sealed holder; C# structs default to sequential
 * layout, so marshalling keeps declared field order.
 */
using System;

namespace ALVORIA.TI.Tapi2Wrapper.Structs
{
	public sealed class TAPI2Structs
	{
		public TAPI2Structs()
		{
		}

		public struct LineInitializationParameters
		{
			public UInt32 dwTotalSize;
			public UInt32 dwNeededSize;
			public UInt32 dwUsedSize;
			public UInt32 dwOptions;
			/// <summary>
			/// IntPtr is 4 or 8 bytes depending on process bitness, so this struct's marshalled
			/// size differs between 32- and 64-bit.
			/// </summary>
			public IntPtr  hEvent;
			public UInt32 dwCompletionKey;

		}

		public struct LineDialParams
		{
			public UInt32 dwDialPause;
			public UInt32 dwDialSpeed;
			public UInt32 dwDigitDuration;
			public UInt32 dwWaitForDialtone;
		}

		public struct LineExtensionID
		{
			public UInt32 dwExtensionID0;
			public UInt32 dwExtensionID1;
			public UInt32 dwExtensionID2;
			public UInt32 dwExtensionID3;
		}

	}
}
