/*
 * Exercises TAPI2Wrapper against the line settings StandIn writes: listing lines, opening one by
 * name filter, dialling, answering, hanging up, sending digits, transferring and shutting down.
 * The constructor resets StandIn so each test gets its own far-end folder and empty log. It then
 * records call states, event names and the latest new call from the wrapper's events. Call states
 * can arrive while the test waits, so tests poll with StandIn.WaitFor and read the list under its
 * lock. Dispose releases the wrapper after every test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ALVORIA.TI.Tapi2Wrapper;
using Xunit;
using static ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums;

public class Tapi2WrapperJobsTests : IDisposable
{
	readonly TAPI2Wrapper tapi;
	readonly List<LineCallState> states = new List<LineCallState>();
	readonly List<string> events = new List<string>();
	TAPI2Call newCall;
	TAPI2Line newCallLine;

	public Tapi2WrapperJobsTests()
	{
		StandIn.Reset();
		tapi = new TAPI2Wrapper("");
		// The lock here and in Saw guards the lists, since the handlers may run on a thread other
		// than the test's.
		tapi.CallStateEvent += (s, e) => { lock (states) states.Add(e.CallState); };
		tapi.TapiEvent += name => { lock (events) events.Add(name); };
		// Fetches the call's info before storing the call, so CallerID and CallerIDName can be
		// read afterwards.
		tapi.AppNewCall += (s, e) => { e.call.GetCallInfo(); newCallLine = e.line; newCall = e.call; };
	}

	public void Dispose() { tapi.Dispose(); }

	bool Saw(LineCallState state) { lock (states) return states.Contains(state); }

	[Fact]
	public void ListsTheLinesOfTheSettingsWithTheirCapabilities()
	{
		Assert.Equal(2, tapi.NumberOfDevices);
		Assert.Equal("Test Line B", tapi.Lines[1].LineName);
		Assert.True(tapi.Lines[0].IsVoiceLine());
		Assert.Contains("Provider Info: Telephony stand-in", tapi.Lines[0].GetLineInfoString());
	}

	[Fact]
	public void GetLineByFilterMatchesAPrefixInEitherDirectionAndOpensTheLine()
	{
		TAPI2Line line = tapi.GetLineByFilter("Test Line B ext 5");
		Assert.Equal(1u, line.DeviceID);
		Assert.NotEqual(IntPtr.Zero, line.LineHandle);
		Assert.Equal("102", line.TapiAddresses[0].AddressName);
		Assert.True(line.TapiAddresses[0].SupportsBlindTransfer);
		// A filter shorter than a line name matches too; both lines start with Test, and the first
		// one is returned.
		Assert.Same(tapi.Lines[0], tapi.GetLineByFilter("Test"));
		Assert.Contains("could not be registered", Assert.Throws<Exception>(() => tapi.GetLineByFilter("Other")).Message);
	}

	[Fact]
	public void DialNumberTranslatesTheNumberAndReportsTheCallUpToConnected()
	{
		TAPI2Line line = tapi.GetLineByFilter("Test Line A");
		IntPtr handle;
		TAPI2Call call = tapi.DialNumber(line, "+49 (30) 12345", out handle);
		Assert.True(StandIn.WaitFor(() => Saw(LineCallState.LINECALLSTATE_CONNECTED)));
		Assert.Equal(new[] { LineCallState.LINECALLSTATE_DIALTONE, LineCallState.LINECALLSTATE_DIALING, LineCallState.LINECALLSTATE_PROCEEDING, LineCallState.LINECALLSTATE_CONNECTED }, states.ToArray());
		Assert.Contains("LINE_REPLY", events);
		Assert.Equal(LineErrReturn.LINEERR_OK, call.GetCallInfo());
		// The test expects outside access 0 followed by 030 12345, with the home country 49
		// dropped.
		Assert.Equal("003012345", call.CalledID);
		Assert.Contains("Called ID: 003012345", call.GetCallInfoString());
		Assert.Equal("TAPI dial 003012345\n", StandIn.Log);
	}

	[Fact]
	public void AnIncomingCallIsAnsweredHungUpAndItsHandleFreed()
	{
		tapi.GetLineByFilter("Test Line B");
		StandIn.Ring("0301234\tAlice");
		Assert.True(StandIn.WaitFor(() => newCall != null && Saw(LineCallState.LINECALLSTATE_OFFERING)));
		Assert.Same(tapi.Lines[1], newCallLine);
		Assert.Equal("0301234", newCall.CallerID);
		Assert.Equal("Alice", newCall.CallerIDName);
		Assert.True(tapi.PickUp(newCall.CallHandle) > 0);
		Assert.True(StandIn.WaitFor(() => Saw(LineCallState.LINECALLSTATE_CONNECTED)));
		tapi.HangUp(newCall.CallHandle);
		Assert.True(StandIn.WaitFor(() => Saw(LineCallState.LINECALLSTATE_IDLE)));
		// The handle is freed after the idle state, so this also waits until the call info reports
		// it invalid.
		Assert.True(StandIn.WaitFor(() => newCall.GetCallInfo() == LineErrReturn.LINEERR_INVALCALLHANDLE));
		Assert.Equal("TAPI answer 0301234\nTAPI hangup 0301234\n", StandIn.Log);
	}

	[Fact]
	public void AConnectedCallSendsDigitsAndIsTransferred()
	{
		TAPI2Line line = tapi.GetLineByFilter("Test Line A");
		IntPtr handle, consult;
		tapi.DialNumber(line, "+49 (89) 777", out handle);
		Assert.True(StandIn.WaitFor(() => Saw(LineCallState.LINECALLSTATE_CONNECTED)));
		Assert.True(tapi.LineDial(line, handle, "12#") > 0);
		TAPI2Call consultCall = tapi.LineTransferSetup(line, handle, "+49 (89) 888", out consult);
		Assert.Equal(consult, consultCall.CallHandle);
		Assert.True(StandIn.WaitFor(() => Saw(LineCallState.LINECALLSTATE_ONHOLDPENDTRANSFER)));
		tapi.LineDial(line, consult, "0888");
		tapi.LineCompleteTransfer(handle, consult);
		Assert.True(StandIn.WaitFor(() => Saw(LineCallState.LINECALLSTATE_IDLE)));
		// The log shows each far-end action in order; 89 is the home area code, so 777 and 888 are
		// dialled as 0777 and 0888.
		Assert.Equal("TAPI dial 0777\nTAPI digits 12#\nTAPI dial 0888\nTAPI transfer 0777 to 0888\n", StandIn.Log);
		// Once transferred, the first call can no longer set up another transfer.
		Assert.Null(tapi.LineTransferSetup(line, handle, "0999", out consult));
	}

	[Fact]
	public void ShutDownClosesTheLinesSoNoCallCanBeMade()
	{
		TAPI2Line line = tapi.GetLineByFilter("Test Line A");
		Assert.Equal(LineErrReturn.LINEERR_OK, tapi.ShutDown());
		IntPtr handle;
		// After shutdown, dialling on the line opened earlier returns null and never reaches the
		// far end.
		Assert.Null(tapi.DialNumber(line, "0777", out handle));
		Assert.Equal("", StandIn.Log);
	}
}
