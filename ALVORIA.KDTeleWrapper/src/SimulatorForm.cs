/*
 * Sends synthetic events straight into the plug-in's phone event handler, so call handling can be
 * tried without a real line. SimOutboundCall and SimIncomingCall each start a call with a new
 * handle, while SimPickUp and SimRemoteHangUp act on the most recent handle.
 */
using System;
using System.Windows.Forms;
using KDTele;

namespace ALVORIA.KDTeleWrapper
{
    /// <summary>
    /// Call simulator: feeds simulated control events into the plug-in, for an outbound call, the
    /// pickup of the offered call, an incoming call with a typed caller ID and a far-end hang-up.
    /// </summary>
    public class SimulatorForm : Form
    {
        private readonly KDTeleCtrl plugin;
        private readonly TextBox tbCallerID = new TextBox();
        private int simCallHandle = 0;
        /// <summary>
        /// Static, so handles keep rising across all simulator windows in the process, starting at
        /// 1000.
        /// </summary>
        private static int nextSimCallHandle = 1000;

        public SimulatorForm(KDTeleCtrl inPlugin)
        {
            plugin = inPlugin;
            Text = "TAPI Simulator";
            ClientSize = new System.Drawing.Size(260, 70);
            tbCallerID.SetBounds(10, 10, 240, 20);
            Button btIncoming = new Button { Text = "Incoming call", Left = 10, Top = 38, Width = 115 };
            Button btHangUp = new Button { Text = "Far-end hang-up", Left = 135, Top = 38, Width = 115 };
            btIncoming.Click += delegate { SimIncomingCall(tbCallerID.Text); };
            btHangUp.Click += delegate { SimRemoteHangUp(); };
            Controls.AddRange(new Control[] { tbCallerID, btIncoming, btHangUp });
        }

        private void SimCallState(TxCallState state)
        {
            // Call-state events carry the state in the second argument and the call handle in the
            // fifth.
            plugin.kdPhone_OnControlEvents((int)TxKDPhoneEvents.PH_E_ONCALLSTATE, (int)state, 0, 0, simCallHandle, null, null, false);
        }

        public void SimOutboundCall()
        {
            simCallHandle = nextSimCallHandle++;
            SimCallState(TxCallState.PH_CLS_CONNECTING);
            SimCallState(TxCallState.PH_CLS_CONNECTED);
        }

        public void SimPickUp()
        {
            SimCallState(TxCallState.PH_CLS_CONNECTED);
        }

        public void SimIncomingCall(string callerID)
        {
            simCallHandle = nextSimCallHandle++;
            SimCallState(TxCallState.PH_CLS_OFFERING);
            // The caller-ID event carries the handle in the third argument instead, with the
            // number passed as text.
            plugin.kdPhone_OnControlEvents((int)TxKDPhoneEvents.PH_E_ONCALLERID, 0, simCallHandle, 0, 0, callerID, null, false);
        }

        public void SimRemoteHangUp()
        {
            // The remote disconnect is sent before idle.
            SimCallState(TxCallState.PH_CLS_REM_DISC);
            SimCallState(TxCallState.PH_CLS_IDLE);
        }
    }
}
