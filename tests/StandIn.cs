using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// The stand-ins' settings for the tests: two lines, location +49 (89) with outside access 0,
/// and a far-end folder of the tests' own.
/// </summary>
static class StandIn
{
	static readonly string Folder = Path.Combine(Path.GetTempPath(), "telephony-tests-" + Environment.UserName);
	static int resets;

	/// <summary>The far end of the current test; each test has its own, so no stand-in of an earlier test answers.</summary>
	public static string FarEnd { get; private set; }

	static StandIn()
	{
		if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
		RegistryKey locations = Registry.LocalMachine.CreateSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations");
		locations.SetValue("CurrentID", "1");
		RegistryKey location = locations.CreateSubKey("Location1");
		location.SetValue("Country", "49");
		location.SetValue("AreaCode", "89");
		location.SetValue("OutsideAccess", "0");
	}

	public static void Reset()
	{
		FarEnd = Path.Combine(Folder, (++resets).ToString());
		Directory.CreateDirectory(FarEnd);
		string settings = Path.Combine(FarEnd, "telephony.ini");
		File.WriteAllText(settings, "Lines=Test Line A;Test Line B\nCountry=49\nAreaCode=89\nOutsideAccess=0\nFarEnd=" + FarEnd + "\n");
		Environment.SetEnvironmentVariable("TELEPHONY_SETTINGS", settings);
	}

	public static void Ring(string caller) { File.WriteAllText(Path.Combine(FarEnd, "incoming"), caller); }

	public static void HangUp() { File.WriteAllText(Path.Combine(FarEnd, "hangup"), ""); }

	public static string Log
	{
		get { string path = Path.Combine(FarEnd, "farend.log"); return File.Exists(path) ? File.ReadAllText(path) : ""; }
	}

	/// <summary>Runs the action, closing each message box it shows; returns what they said.</summary>
	public static List<string> AnswerDialogs(Action action)
	{
		List<string> said = new List<string>();
		System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += delegate
		{
			foreach (Form form in new List<Form>(System.Linq.Enumerable.OfType<Form>(Application.OpenForms)))
				if (form.Modal)
				{
					foreach (FieldInfo field in form.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
						if (field.FieldType == typeof(string)) said.Add((string)field.GetValue(form));
					form.Close();
				}
		};
		timer.Start();
		try { action(); } finally { timer.Stop(); }
		return said;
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
