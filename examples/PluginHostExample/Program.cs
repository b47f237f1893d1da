// Example host of the line plug-in: a handler with plain settings, the plug-in created and
// initialized with it, every plug-in event printed, and typed commands that each make one plug-in
// call or open one of its screens. Commands run on the window thread, where the plug-in lives.
using System;
using System.Threading;
using System.Windows.Forms;
using ALVORIA.KDTeleWrapper;
using ALVORIA.KDTeleWrapper.Controls;
using ALVORIA.KDTeleWrapper.Interfaces;

/// <summary>
/// Fixed answers for the plug-in to query. No call is active, the line counts as connected, IDF use
/// is on and CopyRawNumberToClipboardIfCallingRuleFails answers true. Encrypt and Decrypt return
/// their text unchanged and ignore the password.
/// </summary>
class Handler : IKDTeleHandler
{
	public bool IsCallActive() { return false; }
	public bool IsCallConnected() { return true; }
	public bool DoForceEventDrops() { return false; }
	public bool UseIDF() { return true; }
	public void DebugMessage(string msg) { }
	public bool PreventEventDrops() { return false; }
	public void SetPopupPrevent() { Console.WriteLine("popup prevented"); }
	public string GetPreventPopupTelephoneNumber() { return ""; }
	public string ApplicationRegistryRoot() { return "Software\\PluginHostExample"; }
	public string ExtensionSeperator() { return "#"; }
	/// <summary>
	/// The only member the plug-in can write to. It starts null.
	/// </summary>
	public string ExtensionSequence { get; set; }
	public int GetMinimumNumberLength() { return 4; }
	public string Decrypt(string cypherText, string password) { return cypherText; }
	public string Encrypt(string clearText, string password) { return clearText; }
	public bool IsDebugActive() { return false; }
	public bool CopyRawNumberToClipboardIfCallingRuleFails() { return true; }
}

static class Program
{
	static KDTeleCtrl plugin;
	static Form host;
	static IPluginConfiguration config;

	[STAThread]
	static void Main()
	{
		host = new Form { Text = "Plug-in host", Width = 320, Height = 120 };
		// Reading Handle creates the window handle now. Without one, the console thread's Invoke
		// calls could not marshal onto this thread, because the host form is never shown.
		IntPtr windowHandle = host.Handle;
		Handler handler = new Handler();
		plugin = new KDTeleCtrl(handler, "89");
		plugin.Initialize(new object[] { handler, "89" });
		// Handlers are attached only after Initialize returns, so nothing raised during Initialize
		// is printed.
		plugin.AppNewCall += h => Console.WriteLine("new call " + h);
		plugin.OnCallStateEvent += (h, state) => Console.WriteLine("call " + h + ": " + state);
		plugin.OnCallStateInfoEvent += (h, caller, callerName, called, calledName, connected, redirected) =>
			Console.WriteLine("call " + h + " info: caller " + caller + " " + callerName + ", called " + called + ", connected " + connected + ", redirected " + redirected);
		plugin.OnError += (p, critical, msg) => Console.WriteLine(msg);
		plugin.OnLog += (p, msg) => Console.WriteLine(msg);
		plugin.OnUserNotify += (p, msg, isError) => Console.WriteLine("notify: " + msg);
		Console.WriteLine(plugin.PluginName + ": " + plugin.CurrentState);
		Console.WriteLine("commands: lines, activate NAME, dial N[, PREDIAL], answer, drop, redirect N, dtmf D, translate N, state, setup, config, save, sim, button, quit");
		// Application.Run holds the main thread, so console input is read on a background thread.
		// Each line is passed to the window thread with Invoke, which blocks until Run returns, so
		// commands run one at a time and in order. Being a background thread, a pending ReadLine
		// does not keep the process alive once the message loop ends.
		new Thread(() =>
		{
			string input;
			while ((input = Console.ReadLine()) != null && input != "quit")
				host.Invoke((MethodInvoker)(() => Run(input)));
			// Reached on "quit" or at the end of input, where ReadLine gives null. Exit must run
			// on the window thread to end its loop.
			host.Invoke((MethodInvoker)Application.Exit);
		}) { IsBackground = true }.Start();
		// Runs the message loop without a main form, so the loop ends only through
		// Application.Exit.
		Application.Run();
	}

	/// <summary>
	/// Every call opens a new non-modal window sized to the control, so repeating a command stacks
	/// windows.
	/// </summary>
	static void Show(string title, Control control)
	{
		Form window = new Form { Text = title, AutoSize = true };
		window.Controls.Add(control);
		window.Show();
	}

	static void Run(string input)
	{
		// Splitting at the first space only keeps spaces in the argument: "dial 030 123, 0" gives
		// "dial" and "030 123, 0". An empty line or an unknown word matches no case and is
		// ignored.
		string[] word = input.Split(new[] { ' ' }, 2);
		string arg = word.Length > 1 ? word[1] : "";
		switch (word[0])
		{
			case "lines": Console.WriteLine(string.Join(", ", plugin.Lines)); break;
			case "activate": Console.WriteLine(plugin.ActivateLine(arg)); break;
			case "dial":
				// With a comma, the first two trimmed parts become number and predial, so "dial
				// 0301234, 0" calls MakeCall("0301234", "0"), and parts after a second comma are
				// dropped. This form prints nothing.
				string[] number = arg.Split(',');
				if (number.Length > 1) plugin.MakeCall(number[0].Trim(), number[1].Trim());
				else Console.WriteLine(plugin.MakeCall(arg));
				break;
			case "answer": Console.WriteLine(plugin.AnswerCall()); break;
			case "drop": Console.WriteLine(plugin.DropCall()); break;
			case "redirect": plugin.RedirectCall(arg); break;
			case "dtmf": plugin.DialDTFM(arg); break;
			case "translate": Console.WriteLine(plugin.ApplyWindowsCallingRules(arg)); break;
			case "state": Console.WriteLine(plugin.CurrentState + ", call active: " + plugin.CallActive + ", handle " + plugin.CallHandle + ", first numbers: " + plugin.GetInitialCallInfo()); break;
			case "setup": Show("Setup", plugin.GetSetupPlugin().UserCtrl()); break;
			// The returned configuration must be a Control for the cast to succeed. It is kept for
			// "save", and each "config" replaces the one kept before.
			case "config": config = plugin.GetConfigControl(); Show("Configuration", (Control)config); break;
			case "save":
				if (config == null) { Console.WriteLine("open config first"); break; }
				Console.WriteLine("changed: " + config.Changed);
				// Save runs only after Validate succeeds, so an invalid configuration leaves the
				// stored settings as they were.
				if (config.Validate()) { config.Save(); Console.WriteLine("saved"); }
				else Console.WriteLine("not valid, nothing saved");
				break;
			case "sim": plugin.ShowSimulator(); break;
			case "button":
				// A new button on each command, holding this plug-in as its only and default
				// plug-in. A click prints that plug-in's action name.
				ucDialButton button = new ucDialButton();
				button.AddPlugin(plugin);
				button.DefaultPlugin = plugin;
				button.OnClick += p => Console.WriteLine("button clicked: " + p.PluginActionName);
				Show("Dial button", button);
				break;
		}
	}
}
