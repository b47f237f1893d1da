using System;
using System.Runtime.InteropServices;
using ALVORIA.TI.Tapi2Wrapper.Structs;

namespace ALVORIA.TI.Tapi2Wrapper.Parameters
{
	/// <summary>
	/// LINECALLPARAMS, in TAPI's field order, up to the displayable address.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class TAPI2LineCallParams
	{
		public UInt32 dwTotalSize;
		public UInt32 dwBearerMode;
		public UInt32 dwMinRate;
		public UInt32 dwMaxRate;
		public UInt32 dwMediaMode;
		public UInt32 dwCallParamFlags;
		public UInt32 dwAddressMode;
		public UInt32 dwAddressID;
		public TAPI2Structs.LineDialParams DialParams;
		public UInt32 dwOrigAddressSize;
		public UInt32 dwOrigAddressOffset;
		public UInt32 dwDisplayableAddressSize;
		public UInt32 dwDisplayableAddressOffset;
	}

	/// <summary>
	/// LINETRANSLATEOUTPUT, in TAPI's field order, up to the displayable string.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public class LineTranslateOutput
	{
		public UInt32 dwTotalSize;
		public UInt32 dwNeededSize;
		public UInt32 dwUsedSize;
		public UInt32 dwDialableStringSize;
		public UInt32 dwDialableStringOffset;
		public UInt32 dwDisplayableStringSize;
		public UInt32 dwDisplayableStringOffset;
	}
}
