/*
 * Drives the KDTeleCtrl plug-in through its setup panel, configuration control, call simulator and
 * dial button, then checks the registry values and call events that result. Each test gets a fresh
 * plug-in from the constructor. The constructor first resets the StandIn settings and recreates
 * the registry root with a stored line name, so no test sees another's selections. The plug-in's
 * new-call, call-state and call-info events are recorded as short strings in one list, which the
 * simulator test searches.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using ALVORIA.KDTeleWrapper;
using ALVORIA.KDTeleWrapper.Controls;
using ALVORIA.KDTeleWrapper.Interfaces;
using ALVORIA.KDTeleWrapper.SetupControl;
using Microsoft.Win32;
using Xunit;

public class PluginScreensTests
{
	/// <summary>
	/// Same key as TestHandler.ApplicationRegistryRoot, so the plug-in reads and writes the values
	/// these tests seed and check.
	/// </summary>
	const string Root = "Software\\TelephonyTests";
	readonly TestHandler handler = new TestHandler();
	readonly KDTeleCtrl plugin;
	readonly List<string> seen = new List<string>();

	public PluginScreensTests()
	{
		StandIn.Reset();
		// Passing false keeps the delete from throwing when the key does not exist yet.
		Registry.CurrentUser.DeleteSubKeyTree(Root, false);
		// This stored name is why the setup panel test expects the second line to be preselected.
		Registry.CurrentUser.CreateSubKey(Root).SetValue("line_name", "Test Line B");
		plugin = new KDTeleCtrl(handler, "89");
		plugin.AppNewCall += h => seen.Add("new " + h);
		plugin.OnCallStateEvent += (h, state) => seen.Add(h + " " + state);
		// Only the handle and caller number are kept, so assertions can match strings such as a
		// handle followed by caller 0301234.
		plugin.OnCallStateInfoEvent += (h, caller, callerName, called, calledName, connected, redirected) => seen.Add(h + " caller " + caller);
	}

	/// <summary>
	/// Searches all nested controls and takes the first match; a name that is not found throws
	/// rather than returning null.
	/// </summary>
	static T Find<T>(Control panel, string name) where T : Control { return (T)panel.Controls.Find(name, true)[0]; }

	static void Click(Control control)
	{
		// OnClick is protected, so it is called through reflection; this raises Click on labels
		// and panels, which have no PerformClick.
		typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
	}

	[Fact]
	public void TheSetupPanelListsTheLinesPreselectsTheStoredOneAndShowsTheLocation()
	{
		Control panel = plugin.GetSetupPlugin().UserCtrl();
		ListView lines = Find<ListView>(panel, "lvLines");
		Assert.Equal(new[] { "Test Line A", "Test Line B" }, lines.Items.Cast<ListViewItem>().Select(item => item.Text));
		Assert.False(lines.Items[0].Selected);
		Assert.True(lines.Items[1].Selected);
		// These texts match the location StandIn writes: country 49, area code 89, outside access
		// 0.
		Assert.Equal("0", Find<TextBox>(panel, "tbLocalLoopNbr").Text);
		Assert.Equal("089", Find<TextBox>(panel, "tbRemoveAreaCode").Text);
		Assert.Equal("0049", Find<TextBox>(panel, "tbRemoveCountryCode").Text);
	}

	[Fact]
	public void StoreSelectionWritesTheLineTheExtensionAndTheLineCount()
	{
		ISetupPlugin setup = plugin.GetSetupPlugin();
		Find<TextBox>(setup.UserCtrl(), "tbExtension").Text = "42";
		Find<ListView>(setup.UserCtrl(), "lvLines").Items[0].Selected = true;
		setup.StoreSelection(Root);
		RegistryKey key = Registry.CurrentUser.OpenSubKey(Root);
		Assert.Equal("Test Line A", key.GetValue("line_name"));
		Assert.Equal("42", key.GetValue("own_number"));
		Assert.Equal("2", key.GetValue("numOfLines"));
		// The extension typed before storing still shows in a panel fetched again.
		Assert.Equal("42", Find<TextBox>(plugin.GetSetupPlugin().UserCtrl(), "tbExtension").Text);
		// In maintenance mode the same store is expected to write the selection under
		// LocalMachine.
		setup.SetMaintainanceMode();
		setup.StoreSelection(Root);
		Assert.Equal("Test Line A", Registry.LocalMachine.OpenSubKey(Root).GetValue("line_name"));
		Assert.Equal(plugin.PluginLocation + "|" + plugin.PluginTypeName + "|False|True", setup.GetConfigString());
	}

	[Fact]
	public void IsValidWantsASelectedLineUnlessDisabledOrUnregistered()
	{
		ISetupPlugin setup = plugin.GetSetupPlugin();
		Find<ListView>(setup.UserCtrl(), "lvLines").Items[1].Selected = false;
		// Starts true so that the false afterwards proves IsValid ran; AnswerDialogs closes the
		// message box it shows and returns its text.
		bool valid = true;
		Assert.Contains("You need to select a line for the TAPI Setup", StandIn.AnswerDialogs(() => valid = setup.IsValid));
		Assert.False(valid);
		// With the plug-in disabled, no selected line is needed for IsValid.
		Find<CheckBox>(setup.UserCtrl(), "cbEnable").Checked = false;
		Assert.True(setup.IsValid);
		Assert.False(setup.IsDefault);
		setup.SetUnregistered();
		Assert.False(Find<ListView>(setup.UserCtrl(), "lvLines").Enabled);
		Assert.True(setup.IsValid);
	}

	[Fact]
	public void TheConfigurationPanelIsTheSetupPanel()
	{
		IPluginConfiguration config = plugin.GetConfigControl();
		Form window = new Form();
		window.Controls.Add((Control)config);
		window.Show();
		ListView lines = Find<ListView>((Control)config, "lvLines");
		((ISetupPlugin)config).PluginEnabledChanged = false;
		Assert.False(config.Changed);
		lines.Items[0].Selected = true;
		Assert.True(config.Changed);
		Assert.True(config.Validate());
		config.DefaultPlugin = false;
		Assert.False(config.DefaultPluginCheckbox.Checked);
		config.Save();
		Assert.Equal("Test Line A", Registry.CurrentUser.OpenSubKey(Root).GetValue("line_name"));
		window.Close();
	}

	[Fact]
	public void TheSimulatorFeedsCallsIntoThePlugin()
	{
		// The simulator's first text box takes the caller number, and its first and last buttons
		// ring and hang up, as the assertions below expect.
		plugin.ShowSimulator();
		SimulatorForm simulator = plugin.SimulationForm;
		simulator.Controls.OfType<TextBox>().First().Text = "0301234";
		simulator.Controls.OfType<Button>().First().PerformClick();
		Assert.Contains(plugin.ExternalCallHandle + " LINECALLSTATE_OFFERING", seen);
		Assert.Contains("new " + plugin.ExternalCallHandle, seen);
		Assert.Contains(plugin.ExternalCallHandle + " caller 0301234", seen);
		plugin.AnswerCall();
		Assert.Contains(plugin.ExternalCallHandle + " LINECALLSTATE_CONNECTED", seen);
		// Saved because the external handle is read again after the hang-up, and the next call
		// must get a different one.
		int handle = plugin.ExternalCallHandle;
		simulator.Controls.OfType<Button>().Last().PerformClick();
		Assert.Contains(handle + " LINECALLSTATE_DISCONNECTED", seen);
		Assert.Equal(0, plugin.CallHandle);
		plugin.MakeCall("0777");
		Assert.Contains(plugin.ExternalCallHandle + " LINECALLSTATE_CONNECTED", seen);
		Assert.NotEqual(handle, plugin.ExternalCallHandle);
		simulator.Close();
	}

	[Fact]
	public void TheDialButtonReportsThePluginClickedInBothStyles()
	{
		ucDialButton button = new ucDialButton();
		List<ILinePlugin> clicked = new List<ILinePlugin>();
		button.OnClick += p => clicked.Add(p);
		button.AddPlugin(plugin);
		button.DefaultPlugin = plugin;
		Click(Find<Label>(button, "lblCaption"));
		Click(Find<Panel>(button, "pnlIcon"));
		Assert.Equal(new ILinePlugin[] { plugin, plugin }, clicked);
		// The width depends on the display style, so the style switch is checked through the
		// width.
		Assert.Equal(87, button.Width);
		button.DisplayStyle = ucDialButton.eVisualStyle.iconButtonStyle;
		Assert.Equal(26, button.Width);
	}
}
