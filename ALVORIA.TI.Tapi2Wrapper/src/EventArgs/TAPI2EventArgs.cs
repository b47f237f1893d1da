/*
 * Event argument types describing what a TAPI event refers to: the line and call of a new call, or
 * a call's handle, object, new state and detail value.
 */
using System;
using ALVORIA.TI.Tapi2Wrapper.Enums;

namespace ALVORIA.TI.Tapi2Wrapper.EventArgs
{
	public class AppNewCallEventArgs : System.EventArgs
	{
		public TAPI2Line line;
		public TAPI2Call call;

		public AppNewCallEventArgs(TAPI2Line inLine, TAPI2Call inCall)
		{
			line = inLine;
			call = inCall;
		}
	}

	public class CallStateEventArgs : System.EventArgs
	{
		public IntPtr CallHandle;
		public TAPI2Call Call;
		public TAPI2Enums.LineCallState CallState;
		public uint CallStateDetail;

		public CallStateEventArgs(IntPtr inCallHandle, TAPI2Call inCall, TAPI2Enums.LineCallState inCallState, uint inCallStateDetail)
		{
			CallHandle = inCallHandle;
			Call = inCall;
			CallState = inCallState;
			CallStateDetail = inCallStateDetail;
		}
	}

	/// <summary>
	/// Carries no data; only the firing of the event informs a listener.
	/// </summary>
	public class LineReplyEventArgs : System.EventArgs
	{
	}
}
