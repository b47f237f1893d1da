/*
 * Holds the application name and TAPI version numbers as static fields, which any code can read or
 * overwrite at run time.
 */
namespace ALVORIA.TI.Tapi2Wrapper.Constants
{
	public sealed class TAPI2Constants	
	{
		#region Public Constants

		public static string const_ApplicationName = "TAPI2Wrapper";
		public static uint const_TapiVersion = 0x20000;

		/// <summary>
		/// These two fields give the lowest and highest bounds of a version range.
		/// </summary>
		public static uint TAPILOWVERSION = 0x00010003;
		public static uint TAPIHIVERSION = 0x00020002;
		public static uint TSPLOWEXTVERSION = 0x00010001;
		public static uint TSPHIEXTVERSION = 0x00010001;

		#endregion
	}
}
