using System;
using System.Collections.Generic;
using ALVORIA.KDTeleWrapper;
using KDTele;
using Xunit;
using LineCallState = ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.LineCallState;

public class KDTeleCtrlTests : IDisposable
{
	readonly TestHandler handler = new TestHandler();
	readonly KDTeleCtrl plugin;
	readonly List<string> seen = new List<string>();

	public KDTeleCtrlTests()
	{
		StandIn.Reset();
		// The constructor gets no handler. The handler arrives through Initialize.
		plugin = new KDTeleCtrl(null, "");
		Assert.True(plugin.Initialize(new object[] { handler, "89" }));
		plugin.AppNewCall += h => Add("new " + h);
		plugin.OnCallStateEvent += (h, state) => Add(h + " " + state);
		plugin.OnCallStateInfoEvent += (h, caller, callerName, called, calledName, connected, redirected) =>
			Add(h + " info " + caller + "/" + callerName + "/" + called + "/" + connected + "/" + redirected);
		plugin.OnUserNotify += (p, msg, isError) => Add("notify " + msg);
	}

	public void Dispose() { plugin.DropCall(); }

	void Add(string what) { lock (seen) seen.Add(what); }

	bool Saw(string what) { return StandIn.WaitFor(() => { lock (seen) return seen.Contains(what); }); }

	void Event(TxKDPhoneEvents id, int int1, int int2, int int3, int int4, string str1 = null)
	{
		plugin.kdPhone_OnControlEvents((int)id, int1, int2, int3, int4, str1, null, false);
	}

	[Fact]
	public void ReportsItsStateNamesAndSettings()
	{
		Assert.True(plugin.PluginReady);
		Assert.Equal("TAPI", plugin.PluginName);
		Assert.Equal("TAPI Connected", plugin.CurrentState);
		Assert.Equal("Dial", plugin.PluginActionName);
		// Translation maps text keys to display text. Only the action name is translated here, so
		// the failed reason shows its key unchanged.
		plugin.OnTranslationRequest += (item, text) => item == "TAPIPluginActionName" ? "Wählen" : item;
		Assert.Equal("Wählen", plugin.PluginActionName);
		Assert.Equal("TAPIPluginFailedReason", plugin.PluginFailedReason);
		// After "x|y|True|False" the state reads TAPIDisabled, and the settings read back end in
		// the plug-in's full type name followed by |True|False.
		plugin.PluginSettings = "x|y|True|False";
		Assert.Equal("TAPIDisabled", plugin.CurrentState);
		Assert.EndsWith("|" + typeof(KDTeleCtrl).FullName + "|True|False", plugin.PluginSettings);
		// 65535 is accepted, while 65536 and -1 are not.
		Assert.True(plugin.CallHandleIsValid(65535));
		Assert.False(plugin.CallHandleIsValid(65536));
		Assert.False(plugin.CallHandleIsValid(-1));
	}

	[Fact]
	public void ListsTheLinesAndActivatesOneByNamePrefix()
	{
		Assert.Equal(new[] { "Test Line A", "Test Line B" }, plugin.Lines);
		Assert.Equal(new[] { "Test Line A", "Test Line B" }, plugin.GetLines(5));
		List<string> log = new List<string>();
		plugin.OnLog += (p, msg) => log.Add(msg);
		Assert.True(plugin.ActivateLine("Test Line B"));
		Assert.Contains("[KDTeleWrapper] Activating line 1 returned 0", log);
	}

	[Fact]
	public void MakeCallDialsTheRewrittenNumberAndKeepsTheExtension()
	{
		plugin.ActivateLine("Test Line A");
		// The part after # ends up in ExtensionSequence, and BeforeDial's rewrite drops the
		// hyphen, so "0301-234#77" dials 0301234 with extension 77.
		plugin.BeforeDial += (p, number) => number.Replace("-", "");
		Assert.True(plugin.MakeCall("0301-234#77"));
		Assert.Equal("77", handler.ExtensionSequence);
		Assert.True(StandIn.WaitFor(() => plugin.CallActive));
		Assert.True(Saw(plugin.ExternalCallHandle + " " + LineCallState.LINECALLSTATE_CONNECTED));
		// For an outgoing call, only the called number is filled in the info.
		Assert.True(Saw(plugin.ExternalCallHandle + " info ///0301234/"));
		Assert.Contains("new " + plugin.ExternalCallHandle, seen);
		Assert.Equal("0301234", plugin.GetInitialCalledData());
		Assert.Equal("KDTele dial 0301234\n", StandIn.Log);
	}

	[Fact]
	public void MakeCallWithPredialSendsTheRestAsTones()
	{
		plugin.ActivateLine("Test Line A");
		// The predial 0 is dialed on its own, and the number, minus its leading 0, follows as
		// tones: 0301234 gives "0" and then digits 301234.
		plugin.MakeCall("0301234", "0");
		Assert.Equal("KDTele dial 0\nKDTele digits 301234\n", StandIn.Log);
		plugin.DropCall();
		plugin.ShutDown();
		// After ShutDown, Initialize with null still leaves the plug-in able to place a predial
		// call.
		plugin.Initialize(null);
		plugin.MakeCall("0407777", "0");
		Assert.EndsWith("KDTele dial 0\nKDTele digits 407777\n", StandIn.Log);
	}

	[Fact]
	public void ARefusedDialNotifiesCallFailed()
	{
		Assert.False(plugin.MakeCall("0301234"));
		Assert.Contains("notify CallFailed(No such line, or no line activated)", seen);
	}

	[Fact]
	public void AnIncomingCallIsAnsweredAndDropped()
	{
		plugin.ActivateLine("Test Line A");
		handler.PreventPopupNumber = "1234";
		// The tab separates number and name. With 1234 as the prevent-popup number, a call from
		// 0301234 sets PopupPrevented.
		StandIn.Ring("0301234\tAlice");
		Assert.True(StandIn.WaitFor(() => plugin.CallActive));
		Assert.True(Saw(plugin.ExternalCallHandle + " info 0301234/Alice///"));
		Assert.Contains(plugin.ExternalCallHandle + " " + LineCallState.LINECALLSTATE_OFFERING, seen);
		Assert.Contains("new " + plugin.ExternalCallHandle, seen);
		Assert.Equal("0301234", plugin.GetInitialCallData());
		Assert.Equal(";initialCallerID~0301234", plugin.GetInitialCallInfo());
		Assert.True(handler.PopupPrevented);
		int handle = plugin.ExternalCallHandle;
		Assert.True(plugin.AnswerCall());
		Assert.True(Saw(handle + " " + LineCallState.LINECALLSTATE_CONNECTED));
		handler.ExtensionSequence = "9";
		// Dropping clears the handle and the extension, and the idle state is reported with handle
		// 0. The log shows "hangup" because the far end had not hung up first.
		Assert.True(plugin.DropCall());
		Assert.Equal(0, plugin.CallHandle);
		Assert.Null(handler.ExtensionSequence);
		Assert.True(Saw("0 " + LineCallState.LINECALLSTATE_IDLE));
		Assert.Equal("KDTele answer 0301234\nKDTele hangup 0301234\n", StandIn.Log);
		StandIn.Ring("0407777\tBob");
		Assert.True(StandIn.WaitFor(() => plugin.CallActive));
		// A second incoming call replaces the first caller's data and initial info.
		Assert.True(Saw(plugin.ExternalCallHandle + " info 0407777/Bob///"));
		Assert.Equal(";initialCallerID~0407777", plugin.GetInitialCallInfo());
		plugin.DropCall();
		Assert.True(plugin.MakeCall("0777"));
		Assert.True(StandIn.WaitFor(() => plugin.CallActive));
		// The outgoing call after the incoming ones keeps none of their caller data.
		Assert.True(Saw(plugin.ExternalCallHandle + " info ////"));
	}

	[Fact]
	public void AFarEndHangUpDisconnects()
	{
		plugin.ActivateLine("Test Line A");
		handler.CallActive = true;
		plugin.MakeCall("0777");
		Assert.True(StandIn.WaitFor(() => plugin.CallActive));
		StandIn.HangUp();
		Assert.True(Saw(plugin.ExternalCallHandle + " " + LineCallState.LINECALLSTATE_DISCONNECTED));
	}

	[Fact]
	public void RedirectCallTransfersTheConnectedCallAndDtmfSendsDigits()
	{
		plugin.ActivateLine("Test Line A");
		plugin.MakeCall("0777");
		plugin.DialDTFM("");
		plugin.DialDTFM("55");
		plugin.RedirectCall("0999");
		Assert.True(StandIn.WaitFor(() => StandIn.Log.Contains("transfer")));
		Assert.Equal("KDTele dial 0777\nKDTele digits 55\nKDTele transfer 0777 to 0999\n", StandIn.Log);
	}

	[Fact]
	public void ApplyWindowsCallingRulesNormalisesTranslatesAndFallsBack()
	{
		// "0049  30 1234" becomes +49 (30) 1234, in the own country but another area: 0 + 0 + 30 +
		// 1234. The local "555" gets outside access 0. Text that cannot be translated comes back
		// raw while CopyRaw is on and as null once it is off. The forced variant returns null for
		// it, and with IDF off even "555" gives null.
		Assert.Equal("00301234", plugin.ApplyWindowsCallingRules("0049  30 1234"));
		Assert.Equal("0555", plugin.ApplyWindowsCallingRules("555"));
		Assert.Equal("abc", plugin.ApplyWindowsCallingRules("abc"));
		handler.CopyRaw = false;
		Assert.Null(plugin.ApplyWindowsCallingRules("abc"));
		Assert.Null(plugin.ApplyWindowsCallingRulesForced("abc"));
		Assert.Equal("0555", plugin.ApplyWindowsCallingRulesForced("555"));
		handler.IDF = false;
		Assert.Null(plugin.ApplyWindowsCallingRules("555"));
		// A foreign canonical number: 0 + 00 + 44 + 20 + 7.
		Assert.Equal("00044207", plugin.TranslateDialNumber("+44 (20) 7"));
		Assert.Equal("7", plugin.TranslateDialNumberWIDF("7"));
	}

	[Fact]
	public void EventsOfOtherCallsAreDroppedWhileACallIsTracked()
	{
		// The offering for handle 17 starts tracking it, so a caller-ID event for handle 18 is
		// dropped. With PreventDrops set it is applied to call 17, and with ForceDrops set an idle
		// event for 17 leaves CallHandle at 17.
		Event(TxKDPhoneEvents.PH_E_ONCALLSTATE, (int)TxCallState.PH_CLS_OFFERING, 0, 0, 17);
		Event(TxKDPhoneEvents.PH_E_ONCALLERID, 0, 18, 0, 0, "other");
		Assert.DoesNotContain("17 info other////", seen);
		handler.PreventDrops = true;
		Event(TxKDPhoneEvents.PH_E_ONCALLERID, 0, 18, 0, 0, "other");
		Assert.Contains("17 info other////", seen);
		handler.ForceDrops = true;
		Event(TxKDPhoneEvents.PH_E_ONCALLSTATE, (int)TxCallState.PH_CLS_IDLE, 0, 0, 17);
		Assert.Equal(17, plugin.CallHandle);
	}

	[Fact]
	public void HoldKeepsTheHeldCallAndLargeHandlesAreFolded()
	{
		handler.PreventDrops = true;
		Event(TxKDPhoneEvents.PH_E_ONCALLSTATE, (int)TxCallState.PH_CLS_OFFERING, 0, 0, 70000);
		// 70000 is reported as 70000 − 65535 = 4465, inside the range CallHandleIsValid accepts.
		Assert.Equal(4465, plugin.ExternalCallHandle);
		Assert.Contains("new 4465", seen);
		Event(TxKDPhoneEvents.PH_E_ONCALLSTATE, (int)TxCallState.PH_CLS_HOLD, 0, 0, 70000);
		// While the held call is tracked, an offering for handle 5 does not replace it. CallHandle
		// keeps the unfolded 70000.
		Event(TxKDPhoneEvents.PH_E_ONCALLSTATE, (int)TxCallState.PH_CLS_OFFERING, 0, 0, 5);
		Assert.Equal(70000, plugin.CallHandle);
	}
}
