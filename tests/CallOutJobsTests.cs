using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using ALVORIA.TI.TAPI2CallOut;
using ALVORIA.TI.TAPI2CallOut.Controller;
using ALVORIA.TI.TAPI2CallOut.Cryptographie;
using ALVORIA.TI.TAPI2CallOut.UserControls;
using Microsoft.Win32;
using Xunit;

public class CallOutJobsTests : IDisposable
{
	const string Key = "YOUR_ENCRYPTION_KEY";

	public CallOutJobsTests()
	{
		StandIn.Reset();
		Registry.CurrentUser.CreateSubKey(CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRoot).SetValue("line_name", "Test Line B");
		UIController.Instance.InitializeTapi2("");
	}

	/// <summary>The tool's own key stays as the program left it.</summary>
	public void Dispose() { Registry.CurrentUser.OpenSubKey(CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRoot, true).DeleteValue("line_name", false); }

	/// <summary>
	/// Reads a private instance field by reflection. A wrong name makes GetField return null, so
	/// the call throws.
	/// </summary>
	static T Field<T>(object owner, string name)
	{
		return (T)owner.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(owner);
	}

	[Fact]
	public void TheToolStartsWithSevenStepsStartOnTheFirstAndTapi3Chosen()
	{
		using (FrmTAPICheck form = new FrmTAPICheck())
		{
			form.Show();
			ucCheckItemContainer steps = Field<ucCheckItemContainer>(form, "ucCheckItemContainer1");
			Assert.Equal(7, steps.Items.Count);
			Assert.Equal("Start", ((ucCheckItem)steps.Items[0]).ButtonText);
			Assert.True(((ucCheckItem)steps.Items[0]).IsButtonVisible);
			Assert.True(Field<RadioButton>(form, "rbTapi3").Checked);
			Assert.NotNull(Field<PictureBox>(form, "pictureBox1").Image);
		}
	}

	[Fact]
	public void PrepareNumberForCallingStripsTheOwnCountryAndAreaAndAddsTheOutsideAccess()
	{
		// The first number is in the own country but another area, so the result is outside access
		// 0, then 0 and area 30, then the digits with punctuation dropped: 0 0 30 1234567. In the
		// second, the own area 89 is stripped, giving 0 + 1234. The third is abroad: 0 + 00 + 44 +
		// 20 + 7.
		Assert.Equal("00301234567", UIController.Instance.PrepareNumberForCalling("+49 (30) 123-45/67"));
		Assert.Equal("01234", UIController.Instance.PrepareNumberForCalling("+49 89 1234"));
		Assert.Equal("00044207", UIController.Instance.PrepareNumberForCalling("0044 20 7"));
	}

	[Fact]
	public void TheTapi2CallOutDecryptsWithTheKeyItWasEncryptedWith()
	{
		Assert.Equal("0301234", CryptoService.Decrypt(CryptoService.Encrypt("0301234", Key), Key));
		string clear = Path.Combine(StandIn.FarEnd, "clear"), encrypted = Path.Combine(StandIn.FarEnd, "encrypted"), decrypted = Path.Combine(StandIn.FarEnd, "decrypted");
		File.WriteAllText(clear, "0301234");
		// The target files start longer than the result, so the assertion also shows that no old
		// bytes remain after the content is written.
		File.WriteAllText(encrypted, new string('x', 100));
		File.WriteAllText(decrypted, new string('x', 100));
		CryptoService.Encrypt(clear, encrypted, Key);
		CryptoService.Decrypt(encrypted, decrypted, Key);
		Assert.Equal("0301234", File.ReadAllText(decrypted));
		// One call-out with a set number must leave exactly one TAPI dial line in the log.
		TAPI2Test test = new TAPI2Test(new TextBox()) { CallNumber = "0301234" };
		Assert.True(test.RunCallOut());
		Assert.Equal("TAPI dial 0301234\n", StandIn.Log);
	}

	[Fact]
	public void InitiateOutboundCallPreparesLongNumbersOnly()
	{
		// "+49 89 12345" is prepared to 012345, while the short "123" is dialed as given. Both
		// arrive encrypted with the same key.
		Assert.True(UIController.Instance.InitiateOutboundCall(CryptoService.Encrypt("+49 89 12345", Key), true));
		Assert.True(UIController.Instance.InitiateOutboundCall(CryptoService.Encrypt("123", Key), true));
		Assert.Equal("TAPI dial 012345\nTAPI dial 123\n", StandIn.Log);
	}

	/// <summary>Runs the tool's FTP upload under the tool's own settings file.</summary>
	public class Uploader : MarshalByRefObject
	{
		public void Upload(string text, string fileName)
		{
			FTPClient ftp = new FTPClient();
			ftp.Login();
			ftp.UploadContent(text, fileName, false);
			ftp.CloseConnection();
		}
	}

	[Fact]
	public void TheLogIsUploadedToTheFtpServerOfTheSettings()
	{
		string config = Path.Combine(Path.GetDirectoryName(typeof(Uploader).Assembly.Location), "ALVORIA.TI.TAPI2CallOut.exe.config");
		// Reads the value of the "add" element with the given key. A missing key makes First
		// throw.
		Func<string, string> setting = key => XDocument.Load(config).Descendants("add").First(e => (string)e.Attribute("key") == key).Attribute("value").Value;
		string folder = Path.Combine(StandIn.FarEnd, "ftp");
		Directory.CreateDirectory(folder);
		AppDomain domain = AppDomain.CreateDomain("ftp", null, new AppDomainSetup { ApplicationBase = Path.GetDirectoryName(config), ConfigurationFile = config });
		Uploader uploader = (Uploader)domain.CreateInstanceAndUnwrap(typeof(Uploader).Assembly.FullName, typeof(Uploader).FullName);
		// Starts a local FTP server with the host, port, user and password from the tool's
		// settings, serving the folder with write access (-w).
		Process server = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i " + setting("ftpServer") + " -p " + setting("ftpPort") + " -u " + setting("ftpUser") + " -P " + setting("ftpPassword") + " -d " + folder + " -w") { UseShellExecute = false, RedirectStandardError = true });
		try
		{
			// The server counts as ready once a TCP connection to the configured host and port is
			// accepted.
			Assert.True(StandIn.WaitFor(() => { try { new TcpClient(setting("ftpServer"), int.Parse(setting("ftpPort"))).Close(); return true; } catch { return false; } }));
			uploader.Upload("the log", "log.txt");
			Assert.Equal("the log", File.ReadAllText(Path.Combine(folder, "log.txt")));
		}
		finally
		{
			// The server is killed even when an assertion fails, and waited for so the port is
			// free.
			server.Kill();
			server.WaitForExit();
		}
		// With the server gone, a second upload must throw.
		Assert.ThrowsAny<Exception>(() => uploader.Upload("the log", "again.txt"));
		AppDomain.Unload(domain);
	}
}
