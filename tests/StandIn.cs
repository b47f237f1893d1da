using System;
using System.IO;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-ins' settings for the tests: two lines, location +49 (89) with outside access 0,
/// and a far-end folder of the tests' own.
/// </summary>
static class StandIn
{
	public static readonly string FarEnd = Path.Combine(Path.GetTempPath(), "telephony-tests-" + Environment.UserName);

	static StandIn()
	{
		Directory.CreateDirectory(FarEnd);
		string settings = Path.Combine(FarEnd, "telephony.ini");
		File.WriteAllText(settings, "Lines=Test Line A;Test Line B\nCountry=49\nAreaCode=89\nOutsideAccess=0\nFarEnd=" + FarEnd + "\n");
		Environment.SetEnvironmentVariable("TELEPHONY_SETTINGS", settings);
	}

	public static void Reset()
	{
		foreach (string name in new[] { "farend.log", "incoming", "hangup" })
			File.Delete(Path.Combine(FarEnd, name));
	}

	public static void Ring(string caller) { File.WriteAllText(Path.Combine(FarEnd, "incoming"), caller); }

	public static void HangUp() { File.WriteAllText(Path.Combine(FarEnd, "hangup"), ""); }

	public static string Log
	{
		get { string path = Path.Combine(FarEnd, "farend.log"); return File.Exists(path) ? File.ReadAllText(path) : ""; }
	}

	/// <summary>Waits up to five seconds for the condition, running the message loop meanwhile.</summary>
	public static bool WaitFor(Func<bool> condition)
	{
		for (int i = 0; i < 250 && !condition(); i++)
		{
			System.Windows.Forms.Application.DoEvents();
			Thread.Sleep(20);
		}
		return condition();
	}
}
