/*
 * Checks the byte-to-string helpers used for TAPI data: where StringFromByteArray stops, when it
 * returns null, and which decoder GetDecoder gives each string format.
 */
using System.Text;
using ALVORIA.TI.Tapi2Wrapper;
using ALVORIA.TI.Tapi2Wrapper.CAPI;
using Xunit;
using static ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums;

public class Tapi2WrapperRulesTests
{
	[Fact]
	public void StringFromByteArrayCutsAtTheFirstControlCharacter()
	{
		byte[] buffer = Encoding.ASCII.GetBytes("xxLine 1\0garbage");
		Assert.Equal("Line 1", CAPIUtilities.StringFromByteArray(buffer, 2, buffer.Length - 2, new ASCIIEncoding().GetDecoder()));
		// A zero length here, or a null decoder below, gives null rather than an empty string.
		Assert.Null(CAPIUtilities.StringFromByteArray(buffer, 2, 0, new ASCIIEncoding().GetDecoder()));
		Assert.Null(CAPIUtilities.StringFromByteArray(buffer, 2, 4, null));
	}

	[Fact]
	public void GetDecoderPicksOneDecoderPerStringFormat()
	{
		byte[] unicode = Encoding.Unicode.GetBytes("Ab");
		Assert.Equal("Ab", CAPIUtilities.StringFromByteArray(unicode, 0, unicode.Length, TAPI2Wrapper.GetDecoder(StringFormat.STRINGFORMAT_UNICODE)));
		Assert.Equal("\u00e9", CAPIUtilities.StringFromByteArray(new byte[] { 0xE9 }, 0, 1, TAPI2Wrapper.GetDecoder(StringFormat.STRINGFORMAT_DBCS)));
		// The DBCS decoder turns 0xE9 into é while the ASCII one yields ?, and binary data gets no
		// decoder at all.
		Assert.Equal("?", CAPIUtilities.StringFromByteArray(new byte[] { 0xE9 }, 0, 1, TAPI2Wrapper.GetDecoder(StringFormat.STRINGFORMAT_ASCII)));
		Assert.Null(TAPI2Wrapper.GetDecoder(StringFormat.STRINGFORMAT_BINARY));
	}
}
