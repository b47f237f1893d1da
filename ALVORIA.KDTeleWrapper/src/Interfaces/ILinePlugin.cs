/*
 * Declares the callback delegates and the ILinePlugin contract for a telephony line plugin. A
 * plugin reports calls through events keyed by an int call identifier, and it reports logging,
 * errors and notices through events that pass the plugin itself. It exposes its state, icon and
 * settings as properties. It places, answers and drops calls, and it hands out its configuration
 * and setup objects. Call-state events carry the LineCallState enum from the TAPI2 wrapper.
 */
#region usings
using System.Windows.Forms;
using System.Drawing;
#endregion
namespace ALVORIA.KDTeleWrapper.Interfaces
{
    #region Delegates
    public delegate string LocalizedStringRequest(string itemName, string defaultValue);
    /// <summary>
    /// Returns a string, so a BeforeDial subscriber hands back a number value in place of the one
    /// passed in.
    /// </summary>
    public delegate string PluginNumberProcessing(ILinePlugin plugin, string number);
    public delegate void NewCallEventHandler(int uniqueCallIdentifier);
    public delegate void CallStateEventHandler(int uniqueCallIdentifier, ALVORIA.TI.Tapi2Wrapper.Enums.TAPI2Enums.LineCallState e);
    /// <summary>
    /// Caller, called, connected and redirected identifiers arrive as separate strings for a single
    /// call identifier.
    /// </summary>
    public delegate void CallStateInfoEventHandler(int uniqueCallIdentifier, string inCallerID, string inCallerIDName, string inCalledID, string inCalledIDName, string inConnectedID, string inRedirectedID);
    public delegate void LogEventHandler(ILinePlugin plugin, string msg);
    public delegate void ErrorEventHandler(ILinePlugin plugin, bool isCritical, string msg);
    public delegate void NotifyEventHandler(ILinePlugin plugin, string msg, bool isError);
    public delegate void PluginStateChangedEventHandler();
    public delegate void DefaultPluginChangedEventHandler(ILinePlugin defaultPlugin);
    #endregion
    public interface ILinePlugin
    {
        #region events
        event PluginNumberProcessing BeforeDial;
        event LocalizedStringRequest OnTranslationRequest;

        event NewCallEventHandler AppNewCall;
        event CallStateEventHandler OnCallStateEvent;
        event CallStateInfoEventHandler OnCallStateInfoEvent;
        event ErrorEventHandler OnError;
        event LogEventHandler OnLog;
        event NotifyEventHandler OnUserNotify;
        event PluginStateChangedEventHandler OnPluginStateChanged;
        event DefaultPluginChangedEventHandler OnDefaultPluginChanged;
        #endregion
        #region Properties
        bool IsDefaultInterface { get; set; }
        bool PluginReady { get;  }
        string PluginFailedReason { get; }
        string PluginName { get; }
        string PluginActionName { get; }
        bool Disabled { get; set; }
        string LogFileLocation { get; set; }

        Icon Icon { get; }
        Image Image { get; }

        string CurrentState { get;  }
        string PluginSettings { get; set; }

        string PluginLocation { get; set; }
        string PluginTypeName { get; set; }
        int ImageListOffset { get; set; }
        #endregion
        #region Interface functions
        /// <summary>
        /// Parameters arrive as an untyped object array, so implementations must agree on its order
        /// and types with the caller.
        /// </summary>
        bool Initialize(object[] param);
        void ShutDown();
        bool MakeCall(string targetIdentifier);
        bool AnswerCall();
        bool DropCall();
        bool CallHandleIsValid(int handle);
        bool LineBusy();
        /// <summary>
        /// Ties the plugin to IPluginConfiguration for its configuration UI and to ISetupPlugin for
        /// its setup page.
        /// </summary>
        IPluginConfiguration GetConfigControl();
        ISetupPlugin GetSetupPlugin();
        #endregion
        #region Plugin informations
        bool CallActive { get; }
        bool IsCallActive { get; }
        int CallHandle { get; }
        /// <summary>
        /// Both bounds are settable and are declared next to CallHandle and CallHandleIsValid.
        /// </summary>
        int MinimumCallHandleValue { get; set; }
        int MaximumCallHandleValue { get; set; }
        #endregion
    }

}
