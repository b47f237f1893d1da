/*
 * Stand-in for the telephony control KDTele (a COM control, used through its interop namespace):
 * only the members that the line plug-in calls. It reports the lines and dialing location of the
 * settings file shared with the TAPI stand-in (TELEPHONY_SETTINGS, else telephony.ini beside the
 * program), dials under the same dialing rules, and simulates the far end through the files
 * "incoming" and "hangup" in the far-end folder, logging what the far end sees to farend.log.
 * Events are raised from a worker thread, or posted to the creating thread where that thread has
 * a Windows Forms synchronization context. The licence values are kept as given and judged by
 * nothing here.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading;

namespace KDTele
{
	public enum TxLinePrivilege { PH_L_UNKNOWN }
	public enum TxMediaMode { PH_M_NONE }
	public enum TxConsultCallMode { PH_C_TRANSFER }
	public enum TxKDPhoneEvents { PH_E_ONTAPIEVENT, PH_E_ONLINESTATE, PH_E_ONCALLERID, PH_E_ONREDIRECTIONID, PH_E_ONCALLINFO, PH_E_ONCALLSTATE, PH_E_ONDIALTONE, PH_E_ONREMOTEPARTYCONNECTED, PH_E_ONCONSULTCALLSTATE }
	public enum TxCallState { PH_CLS_IDLE, PH_CLS_OFFERING, PH_CLS_CONNECTING, PH_CLS_CONNECTED, PH_CLS_HOLD, PH_CLS_REM_DISC, PH_CLS_DISC }
	public enum TxConsultCallState { PH_C_STARTED, PH_C_SUCCESS, PH_C_FAILED, PH_C_ABORT }
	public enum ErrorCodes { PH_OK, PH_ERR_NOLINE, PH_ERR_NOCALL, PH_ERR_CALLACTIVE, PH_ERR_INVALIDNUMBER }

	public delegate void KDPhoneEvents_OnControlEventsEventHandler(int EventID, int ParamInt1, int ParamInt2, int ParamInt3, int ParamInt4, string ParamStr1, string ParamStr2, bool ParamBool1);

	public interface KDPhone
	{
		event KDPhoneEvents_OnControlEventsEventHandler OnControlEvents;
		string LicenseName { get; set; }
		string LicenseKey { get; set; }
		bool AutoDisconnect { get; set; }
		TxLinePrivilege LinePrivilege { get; set; }
		TxMediaMode MediaMode { get; set; }
		int NumberOfLines { get; }
		int NumberOfActiveCalls { get; }
		bool IsConnected { get; }
		int CallHandle { get; }
		int GetLineName(int index, ref string name);
		int OpenLine(int index);
		int DialNumber(string number, int mode);
		int Answer(int mode);
		int Hangup();
		int GenerateDTMFDigits(string digits);
		int ConsultCallDialNumber(TxConsultCallMode mode, string number);
		int ConsultCallComplete();
		int ConsultCallCancel();
		int TranslateDialNumber(ref string number, ref string profile);
		string TranslateConvertToIDF(string number);
		string GetErrorMsg(int code);
	}

	public class KDPhoneClass : KDPhone
	{
		public event KDPhoneEvents_OnControlEventsEventHandler OnControlEvents;
		public string LicenseName { get; set; }
		public string LicenseKey { get; set; }
		public bool AutoDisconnect { get; set; }
		public TxLinePrivilege LinePrivilege { get; set; }
		public TxMediaMode MediaMode { get; set; }

		static int nextHandle = 1;
		static KDPhoneClass newestOpen;
		readonly SynchronizationContext context = SynchronizationContext.Current;
		readonly Queue<object[]> events = new Queue<object[]>();
		readonly Dictionary<string, string> settings = new Dictionary<string, string>();
		readonly string[] lines;
		int activeLine = -1, call, consultHandle;
		string party, consultTarget;
		bool connected, offering, remoteDisconnected;
		Thread worker;

		public KDPhoneClass()
		{
			string path = Environment.GetEnvironmentVariable("TELEPHONY_SETTINGS");
			if (string.IsNullOrEmpty(path))
				path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "telephony.ini");
			foreach (string line in File.ReadAllLines(path))
				if (!line.StartsWith("#") && line.Contains("="))
					settings[line.Substring(0, line.IndexOf('='))] = line.Substring(line.IndexOf('=') + 1).Trim();
			lines = Setting("Lines").Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
		}

		string Setting(string key) { string value; return settings.TryGetValue(key, out value) ? value : ""; }

		string FarEnd(string name) { return Path.Combine(Setting("FarEnd"), name); }

		void Log(string what) { lock (events) File.AppendAllText(FarEnd("farend.log"), "KDTele " + what + "\n"); }

		void Raise(TxKDPhoneEvents id, int int1, int int2, int int4, string str1 = null, string str2 = null)
		{
			lock (events) events.Enqueue(new object[] { (int)id, int1, int2, 0, int4, str1, str2, false });
		}

		void State(TxCallState state, int handle) { Raise(TxKDPhoneEvents.PH_E_ONCALLSTATE, (int)state, 0, handle); }

		/// <summary>Delivers the queued events one by one and watches the far end's folder.</summary>
		void Work()
		{
			for (;;)
			{
				object[] e = null;
				lock (events)
				{
					if (events.Count > 0)
						e = events.Dequeue();
					else
						WatchFarEnd();
				}
				if (e != null && OnControlEvents != null)
				{
					SendOrPostCallback raise = unused => OnControlEvents((int)e[0], (int)e[1], (int)e[2], (int)e[3], (int)e[4], (string)e[5], (string)e[6], (bool)e[7]);
					if (context != null) context.Post(raise, null); else raise(null);
				}
				Thread.Sleep(e != null ? 20 : 50);
			}
		}

		bool Take(string name, out string content)
		{
			content = File.Exists(FarEnd(name)) ? File.ReadAllText(FarEnd(name)).Trim() : null;
			if (content != null) File.Delete(FarEnd(name));
			return content != null;
		}

		/// <summary>The far end reaches only the control that opened a line last.</summary>
		void WatchFarEnd()
		{
			string content;
			if (newestOpen != this) return;
			if (Take("incoming", out content) && call == 0)
			{
				string[] caller = content.Split('\t');
				call = nextHandle++;
				party = caller[0];
				offering = true;
				State(TxCallState.PH_CLS_OFFERING, call);
				Raise(TxKDPhoneEvents.PH_E_ONCALLERID, 0, call, 0, caller[0], caller.Length > 1 ? caller[1] : "");
			}
			if (Take("hangup", out content) && call != 0 && !remoteDisconnected)
			{
				remoteDisconnected = true;
				connected = false;
				State(TxCallState.PH_CLS_REM_DISC, call);
			}
		}

		public int NumberOfLines { get { return lines.Length; } }
		public int NumberOfActiveCalls { get { return call != 0 ? 1 : 0; } }
		public bool IsConnected { get { return connected; } }
		public int CallHandle { get { return call; } }

		public int GetLineName(int index, ref string name)
		{
			if (index < 0 || index >= lines.Length) return (int)ErrorCodes.PH_ERR_NOLINE;
			name = lines[index];
			return 0;
		}

		public int OpenLine(int index)
		{
			if (index < 0 || index >= lines.Length) return (int)ErrorCodes.PH_ERR_NOLINE;
			activeLine = index;
			newestOpen = this;
			Directory.CreateDirectory(Setting("FarEnd"));
			if (worker == null)
			{
				worker = new Thread(Work) { IsBackground = true, Name = "KDTele stand-in" };
				worker.Start();
			}
			return 0;
		}

		public int DialNumber(string number, int mode)
		{
			lock (events)
			{
				if (activeLine < 0) return (int)ErrorCodes.PH_ERR_NOLINE;
				if (call != 0 && !remoteDisconnected) return (int)ErrorCodes.PH_ERR_CALLACTIVE;
				call = nextHandle++;
				party = number;
				connected = true;
				offering = remoteDisconnected = false;
				Log("dial " + number);
				Raise(TxKDPhoneEvents.PH_E_ONDIALTONE, call, 0, 0, number);
				State(TxCallState.PH_CLS_CONNECTING, call);
				State(TxCallState.PH_CLS_CONNECTED, call);
				Raise(TxKDPhoneEvents.PH_E_ONREMOTEPARTYCONNECTED, call, 0, 0, number);
				return 0;
			}
		}

		public int Answer(int mode)
		{
			lock (events)
			{
				if (!offering) return (int)ErrorCodes.PH_ERR_NOCALL;
				offering = false;
				connected = true;
				Log("answer " + party);
				State(TxCallState.PH_CLS_CONNECTED, call);
				return 0;
			}
		}

		public int Hangup()
		{
			lock (events)
			{
				if (call == 0) return (int)ErrorCodes.PH_ERR_NOCALL;
				if (!remoteDisconnected) Log("hangup " + party);
				State(TxCallState.PH_CLS_DISC, call);
				call = 0;
				connected = offering = remoteDisconnected = false;
				return 0;
			}
		}

		public int GenerateDTMFDigits(string digits)
		{
			if (!connected) return (int)ErrorCodes.PH_ERR_NOCALL;
			Log("digits " + digits);
			return 0;
		}

		/// <summary>Dials the consultation call of a transfer; the far end answers it.</summary>
		public int ConsultCallDialNumber(TxConsultCallMode mode, string number)
		{
			lock (events)
			{
				if (!connected) return (int)ErrorCodes.PH_ERR_NOCALL;
				consultHandle = nextHandle++;
				consultTarget = number;
				Raise(TxKDPhoneEvents.PH_E_ONCONSULTCALLSTATE, (int)TxConsultCallState.PH_C_STARTED, 0, consultHandle);
				Raise(TxKDPhoneEvents.PH_E_ONCONSULTCALLSTATE, (int)TxConsultCallState.PH_C_SUCCESS, 0, consultHandle);
				return 0;
			}
		}

		public int ConsultCallComplete()
		{
			lock (events)
			{
				if (consultTarget == null || call == 0) return (int)ErrorCodes.PH_ERR_NOCALL;
				Log("transfer " + party + " to " + consultTarget);
				State(TxCallState.PH_CLS_IDLE, call);
				call = 0;
				consultTarget = null;
				connected = false;
				return 0;
			}
		}

		public int ConsultCallCancel()
		{
			consultTarget = null;
			return 0;
		}

		/// <summary>The dialing rules: a canonical "+CC (AREA) SUBSCRIBER" becomes dialable.</summary>
		public int TranslateDialNumber(ref string number, ref string profile)
		{
			Match m = Regex.Match(number ?? "", @"^\+(\d+) \((\d+)\) (.+)$");
			string subscriber = Regex.Replace(m.Groups[3].Value, @"[^0-9*#]", "");
			if (!m.Success || subscriber == "") return (int)ErrorCodes.PH_ERR_INVALIDNUMBER;
			string country = m.Groups[1].Value, area = m.Groups[2].Value;
			if (country == Setting("Country") && area == Setting("AreaCode"))
				number = Setting("OutsideAccess") + subscriber;
			else if (country == Setting("Country"))
				number = Setting("OutsideAccess") + "0" + area + subscriber;
			else
				number = Setting("OutsideAccess") + "00" + country + area + subscriber;
			profile = "Stand-in location";
			return 0;
		}

		/// <summary>Makes "+CC AREA SUB" and "(AREA) SUB" canonical; other text comes back as given.</summary>
		public string TranslateConvertToIDF(string number)
		{
			Match m = Regex.Match(number, @"^\+(\d+) (\d+) (.+)$");
			if (m.Success) return "+" + m.Groups[1].Value + " (" + m.Groups[2].Value + ") " + m.Groups[3].Value;
			if (Regex.IsMatch(number, @"^\(\d+\) .+$")) return "+" + Setting("Country") + " " + number;
			return number;
		}

		public string GetErrorMsg(int code)
		{
			switch ((ErrorCodes)code)
			{
				case ErrorCodes.PH_OK: return "No error";
				case ErrorCodes.PH_ERR_NOLINE: return "No such line, or no line activated";
				case ErrorCodes.PH_ERR_NOCALL: return "No call in a fitting state";
				case ErrorCodes.PH_ERR_CALLACTIVE: return "A call is already active";
				case ErrorCodes.PH_ERR_INVALIDNUMBER: return "The number is not in canonical form";
				default: return "Unknown error " + code;
			}
		}
	}
}
