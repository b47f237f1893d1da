/*
 * Exposes a machine-wide telephony ActiveX control to the host application as a line plug-in. Host
 * commands for dialing, answering, hanging up, transferring and sending tones go through the
 * shared kdPhone instance. Before a call is dialed, numbers can be normalized through the Windows
 * dialing rules. Control events come back through kdPhone_OnControlEvents, which drops events that
 * belong to calls other than activeCallHandle and turns the rest into call-state, call-info and
 * new-call events stamped with ExternalCallHandle. The call handle, caller and called numbers and
 * the hold flag are shared between the command methods and the event handler. The control must
 * exist, from the constructor or Initialize, and a line should be chosen through ActivateLine
 * before dialing.
 */
using System;
using System.Collections.Generic;
using ALVORIA.KDTeleWrapper.Interfaces;
using KDTele;
using System.Reflection;

using System.Windows.Forms;
using ALVORIA.TI.Tapi2Wrapper.Enums;
using ALVORIA.KDTeleWrapper.SetupControl;
using ALVORIA.KDTeleWrapper.Controls;
using LineCallState = ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.LineCallState;

namespace ALVORIA.KDTeleWrapper
{
    /// <summary>
    /// Tapi will be handles by a machine wide installed activeX.
    /// </summary>
    public partial class KDTeleCtrl : ILinePlugin
    {
        //needed delegates
        public delegate void AppNewCallEventHandler();
         /// <summary>
        /// Raise an event to nofity other objects of a new call.
        /// </summary>
        public event NewCallEventHandler AppNewCall;
        /// <summary>
        /// Raise an event to nofity other objects of a new call state
        /// </summary>
        public event CallStateEventHandler OnCallStateEvent;
        /// <summary>
        /// Raise an event to nofity other objects of new call informations
        /// </summary>
        public event CallStateInfoEventHandler OnCallStateInfoEvent;
        /// <summary>
        /// Raise an event to nofity other objects of an error.
        /// </summary>
        public event ErrorEventHandler OnError;
        /// <summary>
        /// Raise an event to nofity other objects of new Logging information.
        /// </summary>
        public event LogEventHandler OnLog;
        /// <summary>
        /// Raise an event to nofity other objects of an notification.
        /// </summary>
        public event NotifyEventHandler OnUserNotify;
        /// <summary>
        /// Raise an event to nofity other objects of changed plugin state information.
        /// </summary>
        public event PluginStateChangedEventHandler OnPluginStateChanged;
        /// <summary>
        /// event is raised before any dialing
        /// listener can  pre process the number to be dialed
        /// </summary>
        public event PluginNumberProcessing BeforeDial;
        /// <summary>
        /// Requests a localized text for a given item name
        /// </summary>
        public event LocalizedStringRequest OnTranslationRequest;
        /// <summary>
        /// This event is raised when a user has check the IsDefault Action
        /// </summary>
        public event DefaultPluginChangedEventHandler OnDefaultPluginChanged;

        /// <summary>
        /// When true, call-state, call-info and new-call events are not passed to listeners, and
        /// readiness or initialization failures are not reported. Logging still runs.
        /// </summary>
        private bool disabled = false;
        public delegate void KdTeleErrorEventHandler(string msg);
        public delegate void KdTeleLogEventHandler(string msg);
        
        /// <summary>
        /// Most recent caller ID from a caller-ID event. The CONNECTING state re-sends it as call
        /// info, so an outbound or connecting call still carries a number even if the caller-ID
        /// event came earlier.
        /// </summary>
        private string lastCallerID = string.Empty;

        /// <summary>
        /// The one control instance that every command and every translation call goes through. It
        /// is created in the constructor or Initialize, and ShutDown releases the reference.
        /// </summary>
        KDTele.KDPhoneClass kdPhone = null;
        /// <summary>
        /// Index of the line chosen by ActivateLine(string, int). It starts at -1 and changes only
        /// when a reported line name matches. Dial retries use it to re-activate the line.
        /// </summary>
        private int registeredLineID = -1;

        /// <summary>
        /// Host-side handler, passed in through the constructor or Initialize. It supplies settings
        /// such as the IDF flag, the extension separator and the event-drop switches, and it
        /// receives the debug text of every log and error.
        /// </summary>
        IKDTeleHandler callController = null;

        /// <summary>
        /// Set when a call goes on hold and cleared only on DISC or IDLE. While it is set, OFFERING
        /// does not take over the handle, and caller-ID info is not forwarded.
        /// </summary>
        bool callOnHold = false;
        /// <summary>
        /// First caller ID of the call, because a caller-ID event fills it only while it is empty.
        /// Later caller-ID events update lastCallerID only. The DISC and IDLE states clear both.
        /// </summary>
        string connectedCallerID = string.Empty;
        /// <summary>
        /// First number reported with a dial-tone event. The DISC and IDLE states clear it, so the
        /// next call can fill it again.
        /// </summary>
        string connectedCalledID = string.Empty;
        /// <summary>
        /// A second copy of the first dial-tone number. Unlike connectedCalledID, it is not cleared
        /// on DISC or IDLE, so it can still be read after the call ends.
        /// </summary>
        string acxconnectedCalledID = string.Empty;

        /// <summary>
        /// Handle of the call this wrapper is following, with 0 meaning none. While it is non-zero,
        /// control events that carry a different handle are dropped.
        /// </summary>
        private int intActiveCallHandle = 0;

        private int imageListOffset = 0;

        public int ImageListOffset { get { return imageListOffset; } set { imageListOffset = value; } }

        /// <summary>
        /// Internal Getter for the external internal call handle number of the CTI handler
        /// </summary>
        public int activeCallHandle
        {
            get { return intActiveCallHandle; }
            set { intActiveCallHandle = value; }
        }

        /// <summary>
        /// Handle passed to listeners, folded into the range up to maximumCallHandleValue. With the
        /// default maximum of 65535, an internal handle of 70000 is reported as 70000 % 65535 =
        /// 4465, and 500 is reported unchanged.
        /// </summary>
        public int ExternalCallHandle
        {
            get
            {
                // Only values strictly above the maximum are folded, so a handle equal to the
                // maximum is passed through as is.
                if (intActiveCallHandle > maximumCallHandleValue)
                {
                    return intActiveCallHandle % maximumCallHandleValue;
                }
                else
                    return intActiveCallHandle;
            }
        }
        int alternateCallHandle = 0;
        string localAreaCode = string.Empty;

        System.IO.Stream imageStream = null;

        /// <summary>
        /// Minimum value for function callHandle
        /// </summary>
        private int minimumCallHandleValue = 0;

        /// <summary>
        /// Maximum value for function callHandle
        /// </summary>
        private int maximumCallHandleValue = 65535;

        SimulatorForm simulationForm;
        public SimulatorForm SimulationForm
        {
            get { return simulationForm; }
            set { simulationForm = value; }
        }

        bool isDefaultInterface = true;

        string pluginLocation = null;
        string pluginTypeName = null;

        /// <summary>
        /// Setting this to true from false raises OnDefaultPluginChanged before the field changes,
        /// so handlers still read the old value. Setting it to false, or to its current value,
        /// raises nothing.
        /// </summary>
        public bool IsDefaultInterface
        {
            get { return isDefaultInterface; }
            set
            {
                if (isDefaultInterface != value)
                    if (value == true)
                    {
                        if (!OnDefaultPluginChanged.IsNull())
                            OnDefaultPluginChanged(this);
                    }
                isDefaultInterface = value;
            }
        }
        /// <summary>
        /// Returns the current configuration control
        /// </summary>
        /// <returns></returns>
        public IPluginConfiguration GetConfigControl()
        {
            // Hands the host's registry root to the configuration control and routes that
            // control's text lookups through this plug-in's translation event.
            IPluginConfiguration isc = new ucConfiguration(this, callController.ApplicationRegistryRoot());
            isc.OnTranslationRequest += new LocalizedStringRequest(isp_OnTranslationRequest);
            return isc;
        }
       
        /// <summary>
        /// Checks availability by creating a throwaway instance of the control. If the control
        /// cannot be created, the exception is caught, reported as an error and a user notification
        /// unless the plug-in is disabled, and false is returned.
        /// </summary>
        public bool PluginReady
        {
            get
            {
                try
                {
                    KDTele.KDPhone kd = new KDTele.KDPhoneClass();
                    return true;
                }
                catch (Exception ex)
                {
                    if (!Disabled)
                    {
                        RaiseOnError(ex.Message);
                        RaiseOnUserNotify("PluginReadyFailed", true);
                    }
                    return false;
                }
            }
        }
        public string PluginFailedReason
        {
            get
            {
                string returnValue = "Could not initialize TAPI Connector!";
                if (!OnTranslationRequest.IsNull())
                    returnValue = OnTranslationRequest(PluginName + "PluginFailedReason", returnValue);
                return returnValue;
            }
        }
        public string PluginName
        {
            get { return "TAPI"; }
        }
       
        public string PluginActionName
        {
            get
            {
                string returnValue = "Dial";
                if (!OnTranslationRequest.IsNull())
                    returnValue = OnTranslationRequest(PluginName + "PluginActionName", returnValue);
                return returnValue;
            }
        }
        
        public bool Disabled
        {
            get { return disabled; }
            set { disabled = value; }
        }

        /// <summary>
        /// Asks the control for its number of active calls, unlike CallActive, which only looks at
        /// the locally tracked handle. With no control, or when the control throws, the answer is
        /// false.
        /// </summary>
        public bool IsCallActive
        {
            get
            {
                try
                {
                    if (!kdPhone.IsNull())
                        return (kdPhone.NumberOfActiveCalls > 0);
                }
                catch { }
                return false;
            }
        }
        /// <summary>
        /// Serialized as four '|' separated fields: location, type name, Disabled and
        /// IsDefaultInterface, for example "loc|Type|False|True".
        /// </summary>
        public string PluginSettings
        {
            get
            {
                return
                    PluginLocation + "|" +
                    PluginTypeName + "|" +
                    Disabled.ToString() + "|" +
                    IsDefaultInterface.ToString();
            }
            set
            {
                // Only the third and fourth fields are read back. Location and type name are not
                // restored from the string, and assigning IsDefaultInterface can raise
                // OnDefaultPluginChanged.
                string[] set = value.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries);
                Disabled = Boolean.Parse(set[2]);
                IsDefaultInterface = Boolean.Parse(set[3]);
            }
        }

        /// <summary>
        /// Falls back to the executing assembly's path whenever nothing has been set or an empty
        /// value was assigned.
        /// </summary>
        public string PluginLocation
        {
            get
            {
                if (String.IsNullOrEmpty(pluginLocation))
                    pluginLocation = Assembly.GetExecutingAssembly().Location;
                return pluginLocation;
            }
            set
            {
                pluginLocation = value;
            }
        }

        public string PluginTypeName
        {
            get
            {
                if (string.IsNullOrEmpty(pluginTypeName))
                    pluginTypeName = GetType().FullName;
                return pluginTypeName;
            }
            set
            {
                pluginTypeName = value;
            }
        }

        public string LogFileLocation
        {
            get
            {
                return "";
            }
            set
            {
            }
        }

        /// <summary>
        /// Builds the icon from a new bitmap of Image through GetHicon each time it is read.
        /// </summary>
        public System.Drawing.Icon Icon
        {
            [System.Security.Permissions.SecurityPermission(
                System.Security.Permissions.SecurityAction.Demand)]
            get
            {
                return (System.Drawing.Icon.FromHandle(new System.Drawing.Bitmap(Image).GetHicon()));
            }
        }

        /// <summary>
        /// The embedded resource stream is opened once and cached. Each read rewinds it and decodes
        /// a new Image from it.
        /// </summary>
        public System.Drawing.Image Image
        {
            get
            {
                if (imageStream == null)
                {

                    imageStream = Assembly.GetExecutingAssembly().
                        GetManifestResourceStream("KDTeleWrapper.phonecall.png");

                }
                imageStream.Position = 0;
                System.Drawing.Image img = System.Drawing.Image.FromStream(imageStream);
                return img;

            }
        }

        /// <summary>
        /// True whenever a call handle is being tracked. It does not ask the control.
        /// </summary>
        public bool CallActive
        {
            get
            {
                return (activeCallHandle != 0);
            }
        }
        public int CallHandle
        {
            get { return activeCallHandle; }
        }
        public int MaximumCallHandleValue
        {
            get
            {
                return maximumCallHandleValue;
            }
            set
            {
                maximumCallHandleValue = value;
            }
        }
        public int MinimumCallHandleValue
        {
            get
            {
                return minimumCallHandleValue;
            }
            set
            {
                minimumCallHandleValue = value;
            }
        }
        /// <summary>
        /// param[0] is expected to be the IKDTeleHandler and param[1] the local area code. A cast
        /// or index failure is swallowed, and the previous values are kept.
        /// </summary>
        public bool Initialize(object[] param)
        {
            try
            {
                try
                {
                    if (param != null)
                    {
                        callController = (IKDTeleHandler)param[0];
                        localAreaCode = (string)param[1];
                    }
                }
                catch { }

                // The control is created only when none exists. The constructor normally has
                // already made one, so this matters after ShutDown or after a failed construction.
                if (kdPhone == null)
                {
                    kdPhone = new KDPhoneClass();
                    kdPhone.OnControlEvents += kdPhone_OnControlEvents;
                    kdPhone.LicenseName = "<LICENSE_NAME>";
                    kdPhone.LicenseKey = "<LICENSE_KEY>";
                    kdPhone.AutoDisconnect = false;
                    kdPhone.LinePrivilege = TxLinePrivilege.PH_L_UNKNOWN;
                    kdPhone.MediaMode = TxMediaMode.PH_M_NONE;
                }
                return true;
            }
            catch (Exception ex)
            {
                if (!Disabled)
                    RaiseOnError(ex.Message);
                return false;
            }
        }

        /// <summary>
        /// Only drops the reference. Any later command that touches kdPhone will throw until
        /// Initialize creates a new control.
        /// </summary>
        public void ShutDown()
        {
            kdPhone = null;
        }

        /// <summary>
        /// Both bounds are inclusive. With the defaults, 0 and 65535 are valid and 65536 is not.
        /// </summary>
        public bool CallHandleIsValid(int handle)
        {
            return (handle >= minimumCallHandleValue &&
                    handle <= maximumCallHandleValue);
        }

        /// <summary>
        /// Creates and configures the control right away. If that fails, the error and a
        /// "PluginFailedReason" notification are raised, but no listeners can be attached yet, so
        /// usually only the host's debug output sees them.
        /// </summary>
        public KDTeleCtrl(IKDTeleHandler inCallController, string inLocalAreaCode)
        {
            callController = inCallController;
            localAreaCode = inLocalAreaCode;

            try
            {

                kdPhone = new KDPhoneClass();
                kdPhone.OnControlEvents += kdPhone_OnControlEvents;
                kdPhone.LicenseName = "<LICENSE_NAME>";
                kdPhone.LicenseKey = "<LICENSE_KEY>";
                kdPhone.AutoDisconnect = false;
                kdPhone.LinePrivilege = TxLinePrivilege.PH_L_UNKNOWN;
                kdPhone.MediaMode = TxMediaMode.PH_M_NONE;
            }
            catch (Exception ex)
            {
                RaiseOnError("ctor() failed! " + ex.Message);
                RaiseOnUserNotify("PluginFailedReason", true);
                System.Diagnostics.Debug.WriteLine(ex.Message);
            }


        }
        /// <summary>
        /// Disabled is checked first, so a disabled plug-in never probes the control. Otherwise
        /// PluginReady creates a test instance of the control and may raise error notifications as
        /// a side effect of reading this text.
        /// </summary>
        public string CurrentState
        {
            get
            {
                if (Disabled == true)
                {
                    string disabled = "TAPI Disabled";
                    if (!OnTranslationRequest.IsNull())
                        disabled = OnTranslationRequest(PluginName + "Disabled", disabled);
                    return disabled;
                }
                if (PluginReady == true)
                {
                    string connected = "TAPI Connected";
                    if (!OnTranslationRequest.IsNull())
                        connected = OnTranslationRequest(PluginName+"Connected",connected);
                    return connected;
                }
                return PluginFailedReason;
            }
        }

        /// <summary>
        /// The same creation probe as PluginReady, but static and silent. Any failure only returns
        /// false.
        /// </summary>
        public static bool CheckOCXRegistered()
        {
            try
            {
                KDTele.KDPhone kd = new KDTele.KDPhoneClass();
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Runs the control's dial-number translation in place on a copy. On any non-zero result
        /// the untouched input comes back, so callers cannot tell whether a translation happened.
        /// </summary>
        public string TranslateDialNumberWIDF(string number)
        {

            string transnumber;

            string profilename = string.Empty;
            transnumber = number;

            int rslt = kdPhone.TranslateDialNumber(ref transnumber, ref profilename);
            if (rslt == 0)
                return transnumber;

            return number;
        }

        /// <summary>
        /// Same behaviour as TranslateDialNumberWIDF: the translated number on result 0, otherwise
        /// the original number.
        /// </summary>
        public string TranslateDialNumber(string number)
        {

            string transnumber;

            string profilename = string.Empty;
            transnumber = number;

            int rslt = kdPhone.TranslateDialNumber(ref transnumber, ref profilename);
            if (rslt == 0)
                return transnumber;

            return number;

        }

        /// <summary>
        /// Normalizes the number, converts it to IDF and translates it. If that fails, it retries
        /// with the local area code prefixed. When translation gives up, it returns the raw number
        /// if the host copies raw numbers on failure, otherwise null.
        /// </summary>
        public string ApplyWindowsCallingRules(string number)
        {
            string profile = "";
            string transnumber;

            // Collapses runs of spaces first, so the "00" and "+ " steps see single spaces. For
            // example, "00  49 30" becomes "00 49 30", then "+ 49 30", then "+49 30".
            while (number.Contains("  ")) { number = number.Replace("  ", " "); }

            // Only a leading "00" is turned into "+". A "00" later in the number is left alone.
            if (number.IndexOf("00") == 0)
                number = "+" + number.Remove(0, 2);

            while (number.Contains("+ "))
            {
                number = number.Replace("+ ", "+");
            }

            RaiseOnLog("ApplyWindowsCallingRules converting " + number);
            transnumber = number;
            // When the host does not use IDF, no translation is tried at all. The result depends
            // only on the host's clipboard setting: the normalized number or null.
            if (callController.UseIDF() == true)
            {
                transnumber = kdPhone.TranslateConvertToIDF(number);
                RaiseOnLog("ApplyWindowsCallingRules IDF : " + transnumber);
            }
            else
            {
                RaiseOnLog("ApplyWindowsCallingRules IDF skipped");
                return callController.CopyRawNumberToClipboardIfCallingRuleFails() ? number : null;
            }

            // The control returns 0 on success. Any other value is an error code that GetErrorMsg
            // turns into text.
            int rslt = kdPhone.TranslateDialNumber(ref transnumber, ref profile);

            RaiseOnLog("ApplyWindowsCallingRules.TranslateDialNumber : " + transnumber);

            if (rslt == 0)
                return transnumber;


            RaiseOnError("ApplyWindowsCallingRules " + number + " failed to convert with " + rslt.ToString());

            // Second attempt, which treats the number as local. With area code "30" and number
            // "123456", the text converted is "(30) 123456".
            transnumber = "(" + localAreaCode + ") " + number;
            RaiseOnLog("ApplyWindowsCallingRules converting " + transnumber);
            transnumber = kdPhone.TranslateConvertToIDF(transnumber);
            RaiseOnLog("ApplyWindowsCallingRules IDF : " + transnumber);

            rslt = kdPhone.TranslateDialNumber(ref transnumber, ref profile);
            RaiseOnLog("ApplyWindowsCallingRules.TranslateDialNumber : " + transnumber);

            if (rslt == 0)
                return transnumber;

            RaiseOnError("Applying windows calling rules returned error " + kdPhone.GetErrorMsg(rslt));
            RaiseOnUserNotify("ApplyWindowsCallingRulesFailed", true);
            return callController.CopyRawNumberToClipboardIfCallingRuleFails() ? number : null;
        }

        /// <summary>
        /// Applies the windows calling rules without checking the IDF setting
        /// </summary>
        /// <param name="number"></param>
        /// <returns></returns>
        public string ApplyWindowsCallingRulesForced(string number)
        {
            string profile = "";
            string transnumber;

            // Same normalization as ApplyWindowsCallingRules, but without collapsing double
            // spaces, and IDF conversion always runs whatever the host's IDF setting is.
            if (number.IndexOf("00") == 0)
                number = "+" + number.Remove(0, 2);

            while (number.Contains("+ "))
            {
                number = number.Replace("+ ", "+");
            }

            RaiseOnLog("ApplyWindowsCallingRules converting " + number);
            transnumber = kdPhone.TranslateConvertToIDF(number);
            RaiseOnLog("ApplyWindowsCallingRules IDF : " + transnumber);

            int rslt = kdPhone.TranslateDialNumber(ref transnumber, ref profile);
            RaiseOnLog("ApplyWindowsCallingRules.TranslateDialNumber : " + transnumber);

            // The area-code retry runs only after the first translation fails. Both attempts share
            // the profile variable, which the first call may already have filled.
            if (rslt != 0)
            {
                RaiseOnError("ApplyWindowsCallingRules " + number + " failed to convert with " + kdPhone.GetErrorMsg(rslt));

                transnumber = "(" + localAreaCode + ") " + number;
                RaiseOnLog("ApplyWindowsCallingRules converting " + transnumber);
                transnumber = kdPhone.TranslateConvertToIDF(transnumber);
                RaiseOnLog("ApplyWindowsCallingRules IDF : " + transnumber);

                rslt = kdPhone.TranslateDialNumber(ref transnumber, ref profile);
                RaiseOnLog("ApplyWindowsCallingRules.TranslateDialNumber : " + transnumber);
            }

            if (rslt == 0)
                return transnumber;

            // Unlike ApplyWindowsCallingRules, there is no fallback to the raw number here.
            // Failure always ends in null after the user is notified.
            RaiseOnUserNotify("ApplyWindowsCallingRulesFailed", true);
            return null;
        }

        /// <summary>
        /// trys to activate a specific line
        /// </summary>
        /// <param name="inLineName"></param>
        /// <returns></returns>
        public bool ActivateLine(string inLineName)
        {
            // Scans up to 10000 line indexes for a matching name.
            return ActivateLine(inLineName, 10000);
        }

        /// <summary>
        /// Walks the control's line names from index 0 upward and picks the first name that is a
        /// prefix of the wanted name, or that starts with the wanted name. It then activates the
        /// line by index. If nothing matches, registeredLineID keeps its earlier value, initially
        /// -1, and that value is passed on.
        /// </summary>
        public bool ActivateLine(string inLineName, int maxDeviceRange)
        {
            try
            {
                int index = 0;

                RaiseOnLog("Identifying device " + inLineName);

                string line = string.Empty;
                // The GetLineName result code is not checked. Only whether the returned name is
                // null decides if an index is examined.
                kdPhone.GetLineName(index, ref line);

                RaiseOnLog("Identifying device loop " + DateTime.Now.ToLongTimeString());
                while (index < maxDeviceRange)  // just to limit the number of lines to capture to something sensible)
                {
                    if (line != null)
                    {
                        RaiseOnLog("Identifying device " + inLineName + " with item " + line + " index is :" + index.ToString());
                        // comparison of the current line with the given string
                        // target line should be a subset of the current phone reported line
                        if (inLineName.Length > line.Length)
                        {
                            if (inLineName.IndexOf(line) == 0)
                            {
                                registeredLineID = index;
                                break;
                            }
                        }
                        else
                        {
                            if (line.IndexOf(inLineName) == 0)
                            {
                                registeredLineID = index;
                                break;
                            }
                        }

                    }
                    else
                    {
                        RaiseOnLog("Identifying device " + inLineName + " index " + index + " rejected");
                    }

                    index++;
                    kdPhone.GetLineName(index, ref line);
                    
                }
                RaiseOnLog("Identifying device loop end" + DateTime.Now.ToLongTimeString());
                // Activation by index decides the return value. Exceptions from the scan or the
                // activation are reported to the user and give false.
                return (ActivateLine(registeredLineID));

            }
            catch (Exception ex)
            {
                RaiseOnError("ActivateLine failed with " + ex.Message);
                RaiseOnUserNotify("LineRegisterFailed", "(" + ex.Message + ")", true);
            }
            return false;
        }

        /// <summary>
        /// Activates the control's line of that index; true when the control accepts it.
        /// </summary>
        public bool ActivateLine(int inDeviceID)
        {
            int result = kdPhone.OpenLine(inDeviceID);
            RaiseOnLog("Activating line " + inDeviceID + " returned " + result);
            return result == 0;
        }

        /// <summary>
        /// Transfers the current call to inTarget through a consult call. The transfer is finished
        /// or cancelled later in kdPhone_OnControlEvents when the consult-call state event arrives.
        /// </summary>
        public void RedirectCall(string inTarget)
        {


            int callHandle = kdPhone.CallHandle;
            RaiseOnLog("Redirecting to " + inTarget);

            int result = 0;
            // Only a call that the host reports as connected is transferred. Otherwise result
            // stays 0, and the method returns without doing anything or reporting anything.
            switch (callController.IsCallConnected())
            {

                case true:
                    RaiseOnLog("Redirecting via transfercall");
                    result = kdPhone.ConsultCallDialNumber(TxConsultCallMode.PH_C_TRANSFER,
                                                        inTarget);
                    break;
            }

            if (result != 0)
            {
                RaiseOnError("Redirect failed with " + result.ToString());
                RaiseOnUserNotify("RedirectFailed", "(" + kdPhone.GetErrorMsg(result) + ")", true);

            }
        }

        /// <summary>
        /// Dials on the current line first. Only if that fails does it activate inDeviceID and dial
        /// once more. The return value is the control's result code, or -1 when an exception is
        /// caught.
        /// </summary>
        public int MakeCall(string inNumber, int inDeviceID)
        {
            try
            {
                RaiseOnLog("Calling " + inNumber + " on device " + inDeviceID);

                int result = 0;
                result = kdPhone.DialNumber(inNumber, 0);
                // One retry after re-activating the line covers the case where no line, or a stale
                // line, is open. The second result is final.
                if (result != 0)
                {
                    ActivateLine(inDeviceID);
                    result = kdPhone.DialNumber(inNumber, 0);
                }
                if (result != 0)
                {
                    RaiseOnLog(" MakeCall failed with " + result.ToString());
                    RaiseOnUserNotify("CallFailed", "(" + kdPhone.GetErrorMsg(result) + ")", true);
                }
                else
                    RaiseOnLog("Calling " + inNumber + " on device " + inDeviceID.ToString() + " succeeded");
                return result;

            }
            catch (Exception ex)
            {
                RaiseOnError(" MakeCall failed with " + ex.Message);
                RaiseOnUserNotify("CallFailed", "(" + ex.Message + ")", true);
            }
            return -1;
        }

        /// <summary>
        /// Lets BeforeDial listeners rewrite the number, splits off any extension digits for later
        /// tone dialing, then dials with one retry on the registered line. Returns true only when
        /// the control reports 0.
        /// </summary>
        public bool MakeCall(string inNumber)
        {
            if (!BeforeDial.IsNull())
                inNumber = BeforeDial(this, inNumber);

            try
            {
                RaiseOnLog("Calling " + inNumber + " on default device " + registeredLineID.ToString());
                string separator = string.Empty;
                if (!callController.IsNull())
                    separator = callController.ExtensionSeperator();

                // With a separator of "#", "030123#45" dials "030123" and stores "45" as the
                // host's ExtensionSequence. A separator at position 0 is not treated as a split,
                // because the check requires an index above 0.
                string extensionsBackup = string.Empty;
                // Store the digits after the separator as extension sequence
                if (!string.IsNullOrEmpty(separator) && inNumber.IndexOf(separator) > 0) {
                    extensionsBackup = inNumber.Substring(inNumber.IndexOf(separator)+separator.Length);
                    callController.ExtensionSequence = extensionsBackup;
                    inNumber = inNumber.Substring(0, inNumber.IndexOf(separator));
                }
                    // The first attempt uses whatever line is already open. registeredLineID is
                    // re-activated only if the control refuses the dial.
                    int result = kdPhone.DialNumber(inNumber, 0);
                if (result != 0)
                {
                    ActivateLine(registeredLineID);
                    result = kdPhone.DialNumber(inNumber, 0);
                }

                // The simulator is told about the outbound call whether or not dialing succeeded.
                if (SimulationForm != null)
                    SimulationForm.SimOutboundCall();

                if (result != 0)
                {
                    RaiseOnLog("MakeCall failed with " + result.ToString());
                    RaiseOnUserNotify("CallFailed", "(" + kdPhone.GetErrorMsg(result) + ")", true);
                }
                else
                    RaiseOnLog("Calling " + inNumber + " on default device " + registeredLineID.ToString() + " succeeded");
                return (result == 0);

            }
            catch (Exception ex)
            {
                RaiseOnError("MakeCall failed with " + ex.Message);
                RaiseOnUserNotify("CallFailed", "(" + ex.Message + ")", true);
            }
            return false;
        }

        /// <summary>
        /// Makes a call  and sends some predials, something to the called number
        /// 
        /// </summary>
        /// <param name="inNumber"></param>
        /// <param name="predial"></param>
        public void MakeCall(string inNumber, string predial)
        {
            // Dials only the predial part, waits, then sends the rest of inNumber as tones. For
            // example, inNumber "0123456" with predial "0" dials "0" and then sends "123456".
            try
            {
                RaiseOnLog("Calling " + inNumber);


                // The remainder is taken by length, so inNumber must start with predial. A predial
                // longer than inNumber throws, and the catch below reports it as a failed call.
                string postDialNumbers = inNumber.Substring(predial.Length);
                int result = kdPhone.DialNumber(predial, 0);
                if (result != 0)
                {
                    ActivateLine(registeredLineID);
                    result = kdPhone.DialNumber(predial, 0);
                }

                // Spins for two seconds, keeping the calling thread busy, so the call can progress
                // before the tone digits are sent.
                DateTime waitStart = DateTime.Now;
                waitStart = waitStart.AddSeconds(2);
                while (waitStart > DateTime.Now) { }

                // The tone result is added to the dial result, so any non-zero part makes the sum
                // non-zero and the call is reported as failed.
                result = result + kdPhone.GenerateDTMFDigits(postDialNumbers);

                if (result != 0)
                {
                    RaiseOnLog(" MakeCall failed with " + result.ToString());
                    RaiseOnUserNotify("CallFailed", "(" + kdPhone.GetErrorMsg(result) + ")", true);
                }
                else
                    RaiseOnLog("Calling " + inNumber + " succeeded ");

            }
            catch (Exception ex)
            {
                RaiseOnError(" MakeCall failed with " + ex.Message);
                RaiseOnUserNotify("CallFailed", "(" + ex.Message + ")", true);
            }
        }

        /// <summary>
        /// Just ask the com object if the line is busy
        /// </summary>
        /// <returns></returns>
        public bool LineBusy()
        {
            // Reports the control's connected flag, not the locally tracked call handle.
            return kdPhone.IsConnected;
        }
        /// <summary>
        /// if there is a problem reset active handle
        /// call off the active call hanle this could be wrong if a call is out bound by ALVORIA Desktop.
        /// If everything goes well and the data services writes pack the call state changed events
        /// the active call handle gets the correct value again
        /// </summary>
        public void ResetPrevCallHandle()
        {

            // Clearing the handle stops the event filter from dropping events of other calls. The
            // next CONNECTED or OFFERING event sets the handle again.
            activeCallHandle = 0;
            RaiseOnLog("Resetting active Call handle");
            // Also discards any extension digits that MakeCall stored for tone dialing, so they
            // cannot be sent on a later call.
            callController.ExtensionSequence = null;
        }
        /// <summary>
        /// Dials an bunch of numbers to the active plugin gateway
        /// </summary>
        /// <param name="sequence"></param>
        public void DialDTFM(string sequence)
        {
            // Null or empty sequences are ignored without any log or notification.
            if (!string.IsNullOrEmpty(sequence))
            {
                int result = 0;

                result = kdPhone.GenerateDTMFDigits(sequence);
                if (result != 0)
                {
                    RaiseOnLog("DTMF failed with " + result.ToString());
                    RaiseOnUserNotify("DTMF failed", "(" + kdPhone.GetErrorMsg(result) + ")", true);
                }
                else
                {
                    RaiseOnLog("Sending DTMF " + sequence + " on default device " + registeredLineID.ToString() + " succeeded");
                }
            }
        }

        /// <summary>
        /// Sets anserwe mode
        /// </summary>
        /// <returns></returns>
        public bool AnswerCall()
        {
            RaiseOnLog("Answering call on default device " + registeredLineID.ToString());

            // Answers through the control with argument 0. The simulator, if shown, is told about
            // the pickup whatever the result.
            int result = kdPhone.Answer(0);
            if (SimulationForm != null)
                SimulationForm.SimPickUp();

            if (result != 0)
            {
                RaiseOnLog("Answerphone failed with " + result.ToString());
                RaiseOnUserNotify("AnswerFailed", "(" + kdPhone.GetErrorMsg(result) + ")", true);
            }
            else
                RaiseOnLog("Answering call on default device " + registeredLineID.ToString() + " succeeded");
            return (result == 0);
        }

        /// <summary>
        /// Sets Hangup
        /// </summary>
        /// <returns></returns>
        public bool DropCall()
        {
            RaiseOnLog("Dropping call on default device " + registeredLineID.ToString());

            // The handle and the stored extension digits are reset after the hangup even if the
            // control reports an error.
            int result = kdPhone.Hangup();
            if (result != 0)
            {
                RaiseOnError(" Dropphone failed with " + result.ToString());
                RaiseOnUserNotify("AnswerFailed", "(" + kdPhone.GetErrorMsg(result) + ")", true);
            }
            else
                RaiseOnLog("Dropping call on default device " + registeredLineID.ToString() + " succeeded");

            ResetPrevCallHandle();
            return (result == 0);
        }
        /// <summary>
        /// returns an initial caller id if one was provide withthe first call state
        /// message to identify inbound calls
        /// </summary>
        /// <returns></returns>
        public string GetInitialCallData()
        {
            // An empty caller ID is returned as null, so callers only have to test for null.
            if ((connectedCallerID != null) && (connectedCallerID != string.Empty))
                return (connectedCallerID);
            else
                return (null);
        }

        /// <summary>
        /// Returns null for an empty value, like GetInitialCallData. The value is cleared on DISC
        /// or IDLE, so after a call ends this usually gives null.
        /// </summary>
        public string GetInitialCalledData()
        {
            if ((connectedCalledID != null) && (connectedCalledID != string.Empty))
                return (connectedCalledID);
            else
                return (null);
        }

        /// <summary>
        /// Unlike the called ID, this value survives DISC and IDLE, so it can still give the first
        /// dialed number after the call.
        /// </summary>
        public string GetAcxconnectedCalledID()
        {
            if ((acxconnectedCalledID != null) && (acxconnectedCalledID != string.Empty))
                return (acxconnectedCalledID);
            else
                return (null);
        }

        /// <summary>
        /// Builds a tagged string such as ";initialCallerID~4930123;initialCalledID~200". It also
        /// tells the host to suppress its popup when either number contains the host's
        /// prevent-popup number.
        /// </summary>
        public string GetInitialCallInfo()
        {
            string returnValue = string.Empty;

            if ((connectedCallerID != null) && (connectedCallerID != string.Empty))
                returnValue += ";initialCallerID~" + connectedCallerID;

            if ((connectedCalledID != null) && (connectedCalledID != string.Empty))
                returnValue += ";initialCalledID~" + connectedCalledID;
            

            // A plain substring test. A prevent-popup number "123" also matches a caller ID
            // "0301234".
            if (connectedCallerID.IndexOf(callController.GetPreventPopupTelephoneNumber()) > -1)
            {
                // String.IndexOf with an empty argument returns 0. This check keeps an unset
                // prevent-popup number from matching every call.
                if (!string.IsNullOrEmpty(callController.GetPreventPopupTelephoneNumber()))
                {
                    RaiseOnLog("[GetInitialCallInfo] PopupPrevented by connectedCallerID");
                    callController.SetPopupPrevent();
                }
                
            }

            if (connectedCalledID.IndexOf(callController.GetPreventPopupTelephoneNumber()) > -1)
            {
                if (!string.IsNullOrEmpty(callController.GetPreventPopupTelephoneNumber()))
                {
                    RaiseOnLog("[GetInitialCallInfo] PopupPrevented by connectedCalledID");
                    callController.SetPopupPrevent();
                }
            }
            RaiseOnLog("[GetInitialCallInfo] initial info " + returnValue);



            return returnValue;
        }
        /// <summary>
        /// This is only for internal usage and will not be exported
        /// </summary>
        /// <param name="EventID"></param>
        /// <param name="ParamInt1"></param>
        /// <param name="ParamInt2"></param>
        /// <param name="ParamInt3"></param>
        /// <param name="ParamInt4"></param>
        /// <param name="ParamStr1"></param>
        /// <param name="ParamStr2"></param>
        /// <param name="ParamBool1"></param>
        internal void kdPhone_OnControlEvents(int EventID, int ParamInt1, int ParamInt2, int ParamInt3, int ParamInt4,
            string ParamStr1, string ParamStr2, bool ParamBool1)
        {

            // The host can ask for all control events to be discarded. This is checked before
            // anything is logged.
            if (!callController.IsNull())
            {
                if (callController.DoForceEventDrops())
                {
                    return;
                }
            }

            // Log text: the event name and number, then the four integer and two string
            // parameters, separated by '/'.
            string output =
                ((TxKDPhoneEvents)EventID).ToString() + "(" +
                EventID.ToString() + ")/" +
                ParamInt1.ToString() + "/" +
                ParamInt2.ToString() + "/" +
                ParamInt3.ToString() + "/" +
                ParamInt4.ToString() + "/" +
                ParamStr1 + "/" +
                ParamStr2;

            RaiseOnLog("ControlEventData " + output);

            // Each event type carries the call handle in a different parameter: TAPI and
            // line-state events in ParamInt1, caller-ID and redirection events in ParamInt2, call
            // info in ParamInt3, and call state in ParamInt4. The checks below compare the
            // matching parameter.
            if ((!callController.IsNull() && !callController.PreventEventDrops()) &&
                ((EventID == (int)TxKDPhoneEvents.PH_E_ONTAPIEVENT) ||
                  (EventID == (int)TxKDPhoneEvents.PH_E_ONLINESTATE)))
            {

                // Dropping happens only while a call is tracked, and only when the host has not
                // turned dropping off. With activeCallHandle 0, every event passes.
                if ((activeCallHandle != 0) && (activeCallHandle != ParamInt1))
                {
                    RaiseOnLog("ControlEvent DROPPED from call PH_E_OnTAPIEvent" + ((TxKDPhoneEvents)EventID).ToString() + " " + output);
                    return;
                }
            }

            // While call 17 is tracked, a caller-ID event with ParamInt2 = 18 is logged and
            // ignored, so a second ringing call cannot overwrite the current call's numbers.
            if ((EventID == (int)TxKDPhoneEvents.PH_E_ONCALLERID) &&
                (!callController.IsNull() && !callController.PreventEventDrops()))
            {
                if ((activeCallHandle != 0) && (activeCallHandle != ParamInt2))
                {
                    RaiseOnLog("ControlEvent DROPPED from call PH_E_OnCallerID " + ((TxKDPhoneEvents)EventID).ToString() + " " + output);
                    return;
                }
            }

            // Redirection events are filtered on ParamInt2, like caller-ID events.
            if ((EventID == (int)TxKDPhoneEvents.PH_E_ONREDIRECTIONID) &&
                (!callController.IsNull() && !callController.PreventEventDrops()))
            {
                if ((activeCallHandle != 0) && (activeCallHandle != ParamInt2))
                {
                    RaiseOnLog("ControlEvent DROPPED from call PH_E_OnRedirectionID " + ((TxKDPhoneEvents)EventID).ToString() + " " + output);
                    return;
                }
            }

            // Call-info events are filtered on ParamInt3.
            if ((EventID == (int)TxKDPhoneEvents.PH_E_ONCALLINFO) &&
                (!callController.IsNull() && !callController.PreventEventDrops()))
            {
                if ((activeCallHandle != 0) && (activeCallHandle != ParamInt3))
                {
                    RaiseOnLog("ControlEvent DROPPED PH_E_OnCallInfo from call" + ((TxKDPhoneEvents)EventID).ToString() + " " + output);
                    return;
                }
            }

            // Call-state events are filtered on ParamInt4, the same parameter the state handling
            // below takes as the new handle.
            if ((EventID == (int)TxKDPhoneEvents.PH_E_ONCALLSTATE) &&
                (!callController.IsNull() && !callController.PreventEventDrops()))
            {
                if ((activeCallHandle != 0) && (activeCallHandle != ParamInt4))
                {
                    RaiseOnLog("ControlEvent DROPPED PH_E_OnCallState from call" + ((TxKDPhoneEvents)EventID).ToString() + " " + output);
                    return;
                }
            }

            RaiseOnLog("ControlEvent " + ((TxKDPhoneEvents)EventID).ToString() + " " + output);

            // Only the events listed below are acted on. Every other event that gets this far has
            // only been logged.
            switch ((TxKDPhoneEvents)EventID)
            {
                
                //this actually work with redirection requests
                case TxKDPhoneEvents.PH_E_ONREDIRECTIONID:
                    // A redirection ID is forwarded only in the last, redirected-ID slot of the
                    // info event.
                    RaiseOnCallStateInfoEventHandler(null, null, null, null, null, ParamStr1);
                    break;

                case TxKDPhoneEvents.PH_E_ONCALLERID:
                    // The call's first caller ID is kept for GetInitialCallData and GetInitialCallInfo.
                    // lastCallerID always follows the newest one.
                    if (connectedCallerID == string.Empty)
                        connectedCallerID = ParamStr1;
                    lastCallerID = ParamStr1;
                    // While a call is on hold, caller IDs from other calls are recorded but not
                    // forwarded.
                    if (callOnHold == false)
                        RaiseOnCallStateInfoEventHandler(ParamStr1, ParamStr2, null, null, null, null);
                    break;

                case TxKDPhoneEvents.PH_E_ONDIALTONE:
                    // The dialed number from the dial-tone event fills connectedCalledID only if
                    // it is empty, and it is always forwarded as the called ID.
                    if (string.IsNullOrEmpty(connectedCalledID))
                        connectedCalledID = ParamStr1;

                    // Filled only once, and not reset by DISC or IDLE in this handler.
                    if (string.IsNullOrEmpty(acxconnectedCalledID))
                    {
                        // some dialing apps can not deliver the connected id this is the case
                        // when am agemt uses telephone instead of a soft phone for example
                        // so this one here alternately delivers the raw dial number to the API
                        acxconnectedCalledID = ParamStr1;
                        RaiseOnLog("acxconnectedCalledID set : " + acxconnectedCalledID);
                    }

                    RaiseOnCallStateInfoEventHandler(null, null, ParamStr1, null, null, null);
                    break;




                case TxKDPhoneEvents.PH_E_ONREMOTEPARTYCONNECTED:
                    RaiseOnCallStateInfoEventHandler(null, null, null, null, ParamStr1, null);
                    break;
                case TxKDPhoneEvents.PH_E_ONCALLSTATE:
                    // ParamInt1 holds the new call state, and ParamInt4 holds the call's handle.
                    RaiseOnLog("ControlEvent/CallState : " + ((TxCallState)ParamInt1).ToString());

                    switch ((TxCallState)ParamInt1)
                    {

                        // An outbound call may reach CONNECTED without a handle having been
                        // tracked. The handle is adopted here only if none is tracked, so an
                        // existing tracked call is not replaced.
                        case TxCallState.PH_CLS_CONNECTED:
                            // ALVORIA: Since the call is now connected we can guarantee that this is a regular call
                            // not some render tone call or other funny business so we can remove our call handle attempt to work
                            // around, and set it to the active call
                            if (activeCallHandle == 0)
                            {
                                activeCallHandle = ParamInt4;
                                RaiseOnLog("CallHandle identified as " + ParamInt4.ToString());
                            }

                            RaiseOnCallStateEvent(LineCallState.LINECALLSTATE_CONNECTED);

                            break;

                        // A remote hangup always takes over ParamInt4 as the handle. If the host
                        // never saw the call as active, a CONNECTED state is sent first, so the
                        // host still sees a complete connected-then-disconnected sequence.
                        case TxCallState.PH_CLS_REM_DISC:
                            // The host's own view of whether a call is active decides whether the
                            // synthetic CONNECTED is needed.
                            if (callController.IsCallActive())
                            {
                                // ALVORIA: Since the call is already active can we guarantee that this is a regular call
                                // not some render tone call or other funny business so we can remove our call handle attempt to work
                                // around, and set it to the active call
                                activeCallHandle = ParamInt4;
                                RaiseOnLog("CallHandle reset to " + ParamInt4.ToString());

                                RaiseOnCallStateEvent(LineCallState.LINECALLSTATE_DISCONNECTED);
                            }
                            else
                            {
                                //ALVORIA: some users have seen this lack of event and this has to do with message traiffic between the TAPI services
                                //and the Dial application. This should be rescued by faking some values.
                                activeCallHandle = ParamInt4;
                                // The CONNECTED and DISCONNECTED states are raised back to back
                                // under the same handle.
                                RaiseOnLog("CallHandle identified as " + ParamInt4.ToString());
                                RaiseOnCallStateEvent(LineCallState.LINECALLSTATE_CONNECTED);
                                RaiseOnCallStateEvent(LineCallState.LINECALLSTATE_DISCONNECTED);
                            }

                            break;

                        // IDLE is raised before the handle is cleared, so listeners still receive
                        // the ending call's external handle rather than 0.
                        case TxCallState.PH_CLS_DISC:
                            callOnHold = false;
                            // A local disconnect is reported to listeners as IDLE, not as
                            // DISCONNECTED.
                            RaiseOnCallStateEvent(LineCallState.LINECALLSTATE_IDLE);
                            activeCallHandle = 0;
                            connectedCalledID = string.Empty;
                            connectedCallerID = string.Empty;
                            lastCallerID = string.Empty;
                            break;

                        // Same handling as DISC: the hold flag is cleared, IDLE is raised under
                        // the old handle, then the handle and the caller and called IDs are reset.
                        case TxCallState.PH_CLS_IDLE:
                            callOnHold = false;
                            RaiseOnCallStateEvent(LineCallState.LINECALLSTATE_IDLE);
                            activeCallHandle = 0;
                            connectedCalledID = string.Empty;
                            connectedCallerID = string.Empty;
                            lastCallerID = string.Empty;
                            break;

                        // A new incoming call takes over the handle only when no call is on hold.
                        // During a hold, the offering is ignored so the held call keeps its
                        // handle.
                        case TxCallState.PH_CLS_OFFERING:
                            if (callOnHold == false)
                            {
                                activeCallHandle = ParamInt4;
                                RaiseOnCallStateEvent(LineCallState.LINECALLSTATE_OFFERING);

                                // The new-call notification goes out only if someone subscribes
                                // and the plug-in is enabled. It carries the folded external
                                // handle.
                                if (AppNewCall != null)
                                {
                                    activeCallHandle = ParamInt4;
                                    if (Disabled == false)
                                        AppNewCall(ExternalCallHandle);
                                }
                            }
                            break;

                        // Outbound and connecting calls also announce themselves as new calls, and
                        // the handle is taken over even during a hold. Caller info is re-sent from
                        // lastCallerID unless a call is on hold.
                        case TxCallState.PH_CLS_CONNECTING:
                            if (AppNewCall != null)
                            {
                                activeCallHandle = ParamInt4;
                                if (Disabled == false)
                                    AppNewCall(ExternalCallHandle);
                            }
                            // Sends lastCallerID, the newest caller ID seen, as the caller of this
                            // call.
                            if (callOnHold == false)
                                RaiseOnCallStateInfoEventHandler(lastCallerID, null, null, null, null, null);
                            break;

                        // Only sets the flag. No state event is raised for hold, and there is no
                        // matching unhold case.
                        case TxCallState.PH_CLS_HOLD:
                            callOnHold = true;
                            break;
                        default:
                            break;


                    }
                    break;
                // Completes or cancels the transfer that RedirectCall started, depending on the
                // consult-call outcome in ParamInt1.
                case TxKDPhoneEvents.PH_E_ONCONSULTCALLSTATE:
                    switch ((TxConsultCallState)ParamInt1)
                    {
                        // A successful consult call is completed at once, which ends the transfer.
                        case TxConsultCallState.PH_C_SUCCESS:
                            kdPhone.ConsultCallComplete();
                            break;
                        // An aborted consult call is cancelled on the control.
                        case TxConsultCallState.PH_C_ABORT:
                            kdPhone.ConsultCallCancel();
                            break;
                        // A failure is only reported as an error and does not notify the user.
                        // PH_C_STARTED needs no action.
                        case TxConsultCallState.PH_C_FAILED:
                            RaiseOnError("ConsultCallFailed");
                            break;
                        case TxConsultCallState.PH_C_STARTED:
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// The form is stored in SimulationForm, so MakeCall and AnswerCall drive it from then on.
        /// Each call opens a new form and replaces the stored reference.
        /// </summary>
        public void ShowSimulator()
        {
            SimulatorForm simform = new SimulatorForm(this);
            SimulationForm = simform;
            simform.Show();
        }
        /// <summary>
        /// notify all observer of the change of the call equipment state
        /// </summary>
        /// <param name="state"></param>
        private void RaiseOnCallStateEvent(LineCallState state)
        {
            // Listeners hear nothing while the plug-in is disabled, even though the handle
            // tracking in the event handler goes on.
            if (Disabled)
                return;

            // State events always carry the folded ExternalCallHandle, not the raw handle.
            if (OnCallStateEvent != null)
                OnCallStateEvent(ExternalCallHandle, state);

        }
        /// <summary>
        /// notify all observer of a change in call information
        /// </summary>
        /// <param name="inCallerID"></param>
        /// <param name="inCalledID"></param>
        private void RaiseOnCallStateInfoEventHandler(string inCallerID, string inCallerIDName, string inCalledID,
            string inCalledIDName, string inConnectedID, string inRedirectedID)
        {
            if (Disabled)
                return;

            // Callers pass null for each slot they are not reporting. For example, a dial-tone
            // event fills only the called-ID slot.
            if (OnCallStateInfoEvent != null)
                OnCallStateInfoEvent(ExternalCallHandle, inCallerID, inCallerIDName, inCalledID,
                    inCalledIDName, inConnectedID, inRedirectedID);

        }
        /// <summary>
        ///  show error messages
        /// </summary>
        /// <param name="msg"></param>
        private void RaiseOnError(string msg)
        {
            // Errors are sent both to the host's debug output and to OnError, whether or not the
            // plug-in is disabled. The false passed to OnError is the same for every error.
            if (!callController.IsNull())
                callController.DebugMessage("[KDTeleWrapper_ERROR] " + msg);
            // OnError receives the same prefixed text that the host's debug output gets.
            if (OnError != null)
                OnError(this, false, "[KDTeleWrapper_ERROR] " + msg);
        }
        /// <summary>
        /// notify the user with a translated message
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="isError"></param>
        private void RaiseOnUserNotify(string msg, bool isError)
        {
            if (OnUserNotify != null)
            {
                // The message doubles as the translation key and its default text. Without a
                // translator, the key itself is shown.
                if (!OnTranslationRequest.IsNull())
                    msg = OnTranslationRequest(msg, msg);
                OnUserNotify(this, msg, isError);
            }
        }
        /// <summary>
        /// notify the user with a translated message and additional information
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="isError"></param>
        private void RaiseOnUserNotify(string msg, string concatInformation, bool isError)
        {
            if (OnUserNotify != null)
            {
                // Only the key part is translated. The extra detail, usually a control error
                // message in brackets, is appended untranslated.
                if (!OnTranslationRequest.IsNull())
                    msg = OnTranslationRequest(msg, msg);
                OnUserNotify(this, msg + concatInformation, isError);
            }
        }
        /// <summary>
        /// show log messages
        /// </summary>
        /// <param name="msg"></param>
        private void RaiseOnLog(string msg)
        {
            // Every log line goes to the host's debug output and to OnLog with the same
            // "[KDTeleWrapper]" prefix.
            if (!callController.IsNull())
                callController.DebugMessage("[KDTeleWrapper] " + msg);

            if (OnLog != null)
                OnLog(this, "[KDTeleWrapper] " + msg);
        }

        /// <summary>
        /// this is only debug material ..
        /// </summary>
        public string[] Lines
        {
            get
            {
                string plinelist = string.Empty;
                int ncount = 0;

                // Reads names for indexes 0 to NumberOfLines - 1. Indexes with a non-zero result
                // are logged and skipped, and exceptions are swallowed.
                while (ncount < kdPhone.NumberOfLines)
                {
                    string line = null;
                    try
                    {

                        int Result = kdPhone.GetLineName(ncount, ref line);
                        if (Result == 0)
                            plinelist = plinelist + line + ";";
                        else
                        {
                            if (OnLog != null)
                                OnLog(this, "[KDTeleWrapper] read line failed at index " + ncount + " / Error " + Result);
                        }
                    }
                    catch { }
                    ncount++;
                }
                // The names are joined with ';' and split again, and empty entries are removed.
                return plinelist.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
            }
        }

        /// <summary>
        /// Scans a fixed number of indexes instead of the control's line count, and keeps every
        /// non-empty name. The result codes are ignored, and an exception from the control is not
        /// caught here.
        /// </summary>
        public string[] GetLines(int maxSrcRange)
        {
            string plinelist = string.Empty;
            int ncount = 0;

            while (ncount < maxSrcRange)
            {

                string line = null;
                // line starts as null each round, so an index the control does not fill adds
                // nothing to the list.
                kdPhone.GetLineName(ncount, ref line);

                if (line != null && line != string.Empty)
                    plinelist = plinelist + line + ";";

                ncount++;
            }
            return plinelist.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
        }


        /// <summary>
        /// Passes the plug-in's location, type name and the host's registry root to the line
        /// selector, and routes its text lookups through this plug-in.
        /// </summary>
        public ISetupPlugin GetSetupPlugin()
        {
            var isc = new ucTapiSelector(this.PluginLocation, this.PluginTypeName, this.callController.ApplicationRegistryRoot());
            isc.OnTranslationRequest += new LocalizedStringRequest(isp_OnTranslationRequest);
            return isc;
        }

        /// <summary>
        /// Forwards lookups from the setup and configuration controls to the host. With no host
        /// translator it returns an empty string, not the default text.
        /// </summary>
        private string isp_OnTranslationRequest(string itemName, string defaultValue)
        {
            string returnValue = "";
            if (!OnTranslationRequest.IsNull())
                returnValue = OnTranslationRequest(itemName, defaultValue);
            return returnValue;
        }

    }
}
