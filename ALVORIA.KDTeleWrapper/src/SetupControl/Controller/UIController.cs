/*
 * Holds process-wide UI state in one shared instance: a telephony wrapper created on first access,
 * an outbound call control, an optional log text box and a debug flag. Debug messages go to the
 * debug output, are put at the top of the log box, and are written to a debug.log file in a folder
 * read from app settings or the registry install path. CheckForDebugMode must run before DebugMsg
 * writes anything, because debug mode starts false. Errors raised by the wrapper are sent into the
 * same debug log.
 */
using System.Windows.Forms;
using KDTeleWrapper.Properties;
using ALVORIA.TI.Tapi2Wrapper;
namespace ALVORIA.KDTeleWrapper.SetupControl.Controller
{
    using System;
    using System.IO;
    using System.Text;

    public sealed class UIController
    {
        private TAPI2Wrapper tapi2Wrapper = null;

        /// <summary>
        /// The static readonly field and the private constructor give a single instance, created
        /// when the type is initialized.
        /// </summary>
        private static readonly UIController instance = new UIController();
        private bool interruptOutBound = false;
        private KDTeleCtrl calloutTapi3Ctrl = null;

        public KDTeleCtrl CalloutTapi3Ctrl
        {
            get { return calloutTapi3Ctrl; }
            set { calloutTapi3Ctrl = value; }
        }

        public void InitializeTapi2(string lineName)
        {
            tapi2Wrapper = new TAPI2Wrapper("");
            tapi2Wrapper.OnError += new TAPI2Wrapper.ErrorEvent(tapi2Wrapper_OnError);
        }

        public TAPI2Wrapper Tapi2Wrapper
        {
            get
            {
                // Creates the wrapper on first read, so callers get a non-null wrapper with its
                // error handler attached.
                if (tapi2Wrapper == null)
                    InitializeTapi2("");
                return tapi2Wrapper;
            }
        }

        private UIController()
        {
        }

        public static UIController Instance
        {
            get { return instance; }
        }

        private TextBox logBox;
        public TextBox LogBox
        {
            set
            {
                logBox = value;
            }
            get
            {
                return logBox;
            }
        }

        public string ReadAppSetting(string valueID, string defaultValue)
        {
            // Returns defaultValue only when the key is absent; an empty value is returned as it
            // is.
            string retVal = System.Configuration.ConfigurationSettings.AppSettings[valueID];
            if (retVal == null) return defaultValue;
            else return retVal;
        }

        private bool debugMode;

        public void CheckForDebugMode()
        {
            // The app setting overrides the registry value, and bool.ToString gives "True", which
            // lowers to "true"; for example "TRUE" enables debug mode, while "1" disables it.
            string debug = ReadAppSetting("debug", RegistryController.Instance.DebugMode.ToString());
            debug = debug.ToLower();
            if (debug.ToLower() == "true") DebugMode = true;
            else DebugMode = false;
        }

        public bool DebugMode
        {
            get { return debugMode; }
            set { debugMode = value; }
        }

        public void DebugMsg(string as_text)
        {
            this.DebugMsg(as_text, false);
        }

        public void DebugMsg(string as_text, bool ab_create)
        {
            // Any failure, including a file access error, is swallowed, so logging never throws to
            // the caller.
            try
            {
                if (!DebugMode) return;
                System.Diagnostics.Debug.WriteLine(as_text);
                // The newest message goes above the box's existing text.
                if (LogBox != null)
                    LogBox.Text = as_text + System.Environment.NewLine + LogBox.Text;

                string ls_FileLocation = this.ReadAppSetting("debugFileLocation", RegistryController.Instance.InstallationPath);

                // A missing or empty location skips only the file; the box and the debug output
                // are already written.
                if (ls_FileLocation == null || ls_FileLocation == string.Empty) return;


                try
                {
                    ls_FileLocation += "\\debug.log";
                    FileStream l_io = null;
                    // ab_create truncates the file to start a new log; otherwise the line is
                    // appended.
                    if (ab_create)
                        l_io = new FileStream(ls_FileLocation, FileMode.Create);
                    else
                        l_io = new FileStream(ls_FileLocation, FileMode.Append);
                    System.DateTime dt = System.DateTime.Now;
                    as_text = dt.ToString("yyyy-MM-dd HH:mm:ss:fff") + "   " + as_text;
                    byte[] l_textB = new UTF8Encoding(true).GetBytes("\r\n" + as_text);
                    if (l_io != null)
                    {
                        l_io.Write(l_textB, 0, l_textB.Length);
                        l_io.Close();
                    }
                    else
                    {
                        throw new ArgumentNullException("l_io");
                    }
                }
                catch
                {
                }
            }
            catch
            {
            }
        }

        public void ReportUserrelevantError(string msg)
        {
            DebugMsg(msg);
            // Logs first, so the message is recorded even while the modal box blocks.
            MessageBox.Show(msg, "ERROR");
        }

        private void tapi2Wrapper_OnError(System.Exception ex)
        {
            DebugMsg(ex.Message);
        }
    }
}
