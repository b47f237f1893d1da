/*
 * Runs TAPI2 telephony checks and an outbound call through the shared UIController and
 * RegistryController singletons. CreateTapi2Wrapper takes the controller's wrapper and subscribes
 * to its call-state and new-call events. CreateTapi2Line uses that wrapper field, so it needs
 * CreateTapi2Wrapper to run first. RunCallOut encrypts CallNumber with CryptoService's string
 * password overload and passes the Base64 text to the controller. Only the new-call handler sets
 * the tracked call. That handler, the call-state handler and UpdateCallInfo copy its caller ID
 * into IncomingReport when a text box is assigned.
 */
#region using
using System.Windows.Forms;

using ALVORIA.TI.TAPI2CallOut.Controller;
using ALVORIA.TI.TAPI2CallOut.Cryptographie;

using ALVORIA.TI.Tapi2Wrapper;
using ALVORIA.TI.Tapi2Wrapper.EventArgs;
#endregion using

namespace ALVORIA.TI.TAPI2CallOut
{
    #region class TAPI2Test
    public class TAPI2Test:TestBase
    {
        #region fields
        private TAPI2Wrapper tapi2wrapper = null;
        private TAPI2Line tapi2Line = null;
        private TAPI2Call tapi2Call = null;
        private string lineName = string.Empty;
        private string callNumber = string.Empty;
        private TextBox incomingReport = null;
        #endregion fields

        #region ctors
        public TAPI2Test(TextBox tbLog)
		{
            // Sets state on the singleton, so debug logging into tbLog also applies to every other
            // user of UIController.
            UIController.Instance.DebugMode = true;
            UIController.Instance.LogBox = tbLog;
		}
        #endregion ctors

        #region props
        public override string LineName
        {
            get { return lineName; }
            set { lineName = value; }
        }

        public override TextBox IncomingReport
        {
            get { return incomingReport; }
            set { incomingReport = value; }
        }

        public override string CallNumber
        {
            get { return callNumber; }
            set { callNumber = value; }
        }
        #endregion props

        #region methods public
        public bool CreateTapi2Wrapper()
        {
            tapi2wrapper = UIController.Instance.Tapi2Wrapper;
            // When the controller has no wrapper, nothing is subscribed and the method returns
            // false. Calling it twice subscribes each handler twice.
            if (tapi2wrapper != null)
            {
                tapi2wrapper.CallStateEvent += new TAPI2Wrapper.CallStateEventHandler(tapi2wrapper_CallStateEvent);
                tapi2wrapper.AppNewCall += new TAPI2Wrapper.AppNewCallEventHandler(tapi2wrapper_AppNewCall);
            }
            return tapi2wrapper != null;
        }

        public bool CheckTAPI2LinesFound()
        {
            // Reads the controller's wrapper directly, not the field, so it requires
            // UIController.Instance.Tapi2Wrapper to be non-null.
            TAPI2Line[] lines = UIController.Instance.Tapi2Wrapper.Lines;
            return lines != null && lines.Length > 0;
        }

        public bool CreateTapi2Line()
        {
            // LineName serves as the filter, so it must be set before this call.
            tapi2Line = tapi2wrapper.GetLineByFilter(LineName);
            tapi2Line.GetDeviceCaps();
            if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[LINEINFO] " + tapi2Line.GetLineInfoString(), false);
            return tapi2Line != null;
        }

        /// <summary>
        /// Each of the three registry values only has to be non-null, so an empty string passes.
        /// The method returns false at the first null it finds.
        /// </summary>
        public bool CheckTelephonieSettings()
        {
            string strReturn = null;
            strReturn = RegistryController.Instance.OutsideAccess;
            if (strReturn == null) return false;

            strReturn = RegistryController.Instance.AreaCode;
            if (strReturn == null) return false;

            strReturn = RegistryController.Instance.CountryCode;
            if (strReturn == null) return false;

            return true;
        }

        public bool RunCallOut()
        {
            bool blnReturn = false;
            try
            {
                string key = "YOUR_ENCRYPTION_KEY";
                string encr = CryptoService.Encrypt(callNumber, key);
                // Any exception from encryption or the call request is logged with an [ERROR]
                // prefix, and the method then returns false.
                blnReturn = UIController.Instance.InitiateOutboundCall(encr, false);
            }
            catch (System.Exception ex) { UIController.Instance.DebugMsg("[ERROR] " + ex.Message); }
            return blnReturn;
        }

        public override void UpdateCallInfo()
        {
            // Does nothing until a new-call event has set tapi2Call. Exceptions are swallowed, so
            // a failed query leaves the text box unchanged.
            if (tapi2Call != null)
            {
                try
                {
                    if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[TAPI2] UpdateCallInfo info retrieve");
                    tapi2Call.GetCallInfo();
                    if (incomingReport != null) incomingReport.Text = tapi2Call.CallerID;
                    if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[TAPI2] UpdateCallInfo Read Data " + tapi2Call.GetCallInfoString(), false);
                }
                catch { }
            }
        }
        #endregion methods public

        #region private
        /// <summary>
        /// Logs every state change, but refreshes call info only for the call last reported by
        /// AppNewCall.
        /// </summary>
        private void tapi2wrapper_CallStateEvent(object sender, CallStateEventArgs e)
        {
            if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[CALLSTATE] " + e.CallState.ToString(), false);
            if (tapi2Call != null)
            {
                try
                {
                    if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[TAPI2] Active Call info retrieve");
                    tapi2Call.GetCallInfo();
                    if (incomingReport != null) incomingReport.Text = tapi2Call.CallerID;
                    if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[TAPI2] Read Data " + tapi2Call.GetCallInfoString(), false);
                }
                catch { }
            }
        }

        private void tapi2wrapper_AppNewCall(object sender, AppNewCallEventArgs e)
        {
            if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[TAPI2] New Call request");
            // Each new call replaces the tracked one, so later updates follow the most recent
            // call. GetCallInfo here is outside any try, so its exceptions reach the wrapper's
            // event raiser.
            tapi2Call = e.call;
            if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[TAPI2] New Call info retrieve");
            tapi2Call.GetCallInfo();
            if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[TAPI2] call Data " + tapi2Call.GetCallInfoString(), false);
            if (incomingReport != null) incomingReport.Text = tapi2Call.CallerID;
        }

        private void tapi2wrapper_TapiEvent(string eventName)
        {
            if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg("[TAPI2] " + eventName, false);
        }
        #endregion privat

        #region not Implemented
        public bool DummyTest()
        {
            return true;
        }
        #endregion not Implemented
    }
    #endregion class TAPI2Test
}
