// Example: a caller of the TAPI 2 wrapper. Lists the lines, opens the line named on the command
// line and takes typed commands, printing every event the wrapper raises.
using System;
using ALVORIA.TI.Tapi2Wrapper;
using ALVORIA.TI.Tapi2Wrapper.EventArgs;

static class Program
{
	static TAPI2Wrapper tapi;
	static TAPI2Line line;
	static TAPI2Call call;

	static void Main(string[] args)
	{
		tapi = new TAPI2Wrapper("");
		tapi.OnError += ex => Console.WriteLine("error: " + ex.Message);
		tapi.TapiEvent += name => Console.WriteLine("event: " + name);
		// Whichever call the latest state or new-call event carries becomes the current call, so
		// the commands below act on that call.
		tapi.CallStateEvent += (s, e) => { Console.WriteLine("call state: " + e.CallState); call = e.Call; };
		// GetCallInfo is called before the caller fields are read.
		tapi.AppNewCall += (s, e) => { call = e.call; call.GetCallInfo(); Console.WriteLine("new call from " + call.CallerID + " " + call.CallerIDName); };
		foreach (TAPI2Line l in tapi.Lines)
			Console.WriteLine(l.GetLineInfoString());
		// With no argument the filter is empty.
		line = tapi.GetLineByFilter(args.Length > 0 ? args[0] : "");
		// Reads the first address of the opened line, so the line needs at least one address.
		Console.WriteLine("opened " + line.LineName + ", address " + line.TapiAddresses[0].AddressName + ", blind transfer: " + line.TapiAddresses[0].SupportsBlindTransfer);
		Console.WriteLine("commands: dial N, answer, hangup, digits D, transfer N, info, quit");
		string input;
		while ((input = Console.ReadLine()) != null && input != "quit")
		{
			string[] word = input.Split(new[] { ' ' }, 2);
			string arg = word.Length > 1 ? word[1] : "";
			IntPtr handle;
			switch (word[0])
			{
				case "dial": call = tapi.DialNumber(line, arg, out handle); break;
				case "answer": Console.WriteLine(tapi.PickUp(call.CallHandle)); break;
				case "hangup": Console.WriteLine(tapi.HangUp(call.CallHandle)); break;
				case "digits": Console.WriteLine(tapi.LineDial(line, call.CallHandle, arg)); break;
				// Sets up a consultation call for the current call, dials the target on the new
				// consultation handle, then completes the transfer from the held call to it, with
				// short sleeps between the steps.
				case "transfer":
					IntPtr held = call.CallHandle;
					tapi.LineTransferSetup(line, held, arg, out handle);
					System.Threading.Thread.Sleep(200);
					tapi.LineDial(line, handle, arg);
					System.Threading.Thread.Sleep(500);
					Console.WriteLine(tapi.LineCompleteTransfer(held, handle));
					break;
				case "info": Console.WriteLine(call.GetCallInfo()); Console.WriteLine(call.GetCallInfoString()); break;
			}
		}
		// Runs after "quit" or at the end of input.
		tapi.Dispose();
	}
}
