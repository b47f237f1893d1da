/*
 * Drives one outbound test call through a shared telephony control and reports its progress to
 * text boxes. The constructor turns on debug logging in the shared UI controller so that every
 * handler's messages are written out. A caller first runs CreateTapi2Wrapper, which builds the
 * control, stores it both in the controller and in a field, and hooks the five event handlers. The
 * line check, line activation and dial steps all depend on that control existing. LineName and
 * CallNumber must be set before activating a line and dialing, and each step reports success as a
 * bool instead of throwing.
 */
using System;
using System.Windows.Forms;

using ALVORIA.TI.TAPI2CallOut;
using ALVORIA.TI.TAPI2CallOut.Controller;
using ALVORIA.TI.Tapi2Wrapper.Enums;

using ALVORIA.KDTeleWrapper;
using ALVORIA.KDTeleWrapper.Interfaces;

namespace ALVORIA.TI.TAPI2CallOut
{
    /// <summary>
    /// ALVORIA.TI.TAPI2CallOut.KDTeleToolTest
    /// 
    /// An API wrapper around KDTele.NET for callout, for testing purposes
    /// 
    /// </summary>
    public class KDTeleToolTest : TestBase
    {
      /// <summary>
      /// Properties field
      /// </summary> 
      private KDTeleCtrl kdTeleWrapper = null;
      /// <summary>
      /// Name of the line to activate; it stays empty until set through LineName and is passed
      /// as-is to ActivateLine.
      /// </summary>
      private string lineName = String.Empty;
      /// <summary>
      /// Number dialed by RunCallOut, set through CallNumber.
      /// </summary>
      private string callNumber = String.Empty;
      /// <summary>
      /// Optional text box that receives the caller ID from call state info events; while it is
      /// null those IDs are not shown.
      /// </summary>
      private TextBox incomingReport = null;
      /// <summary>
      /// Line names read from the control by CheckTAPI2LinesFound; null until that method runs.
      /// </summary>
      private String[] lineNames = null;


        /// <summary>
        /// Instance creation constructor of KDTeleTool
        /// 
        /// </summary>
      public KDTeleToolTest( TextBox tbLog )
        {
          // Debug mode must be on, because every message in this class is written only when it is
          // true.
          UIController.Instance.DebugMode = true;
          UIController.Instance.LogBox = tbLog;
        } //end KDTeleTool


      #region title Properties
      /// <summary>
      /// Property LineName
      /// </summary>
      public override string LineName
      {
        get { return lineName; }
        set { lineName = value; }
      }

      /// <summary>
      /// Property IncomingReport
      /// </summary>
      public override TextBox IncomingReport
      {
        get { return incomingReport; }
        set { incomingReport = value; }
      }

      /// <summary>
      /// Property CallNumber
      /// </summary>
      public override string CallNumber
      {
        get { return callNumber; }
        set { callNumber = value; }
      }

      #endregion // region title Properties

      /// <summary>
      /// Builds the control with the registry area code, publishes it on the UI controller and
      /// subscribes the handlers. It returns false only if the stored control reads back as null,
      /// and in that case no handlers are attached.
      /// </summary>
      public bool CreateTapi2Wrapper()
      {
        UIController.Instance.CalloutTapi3Ctrl = new KDTeleCtrl(null, RegistryController.Instance.AreaCode);
        kdTeleWrapper = UIController.Instance.CalloutTapi3Ctrl;

        if (kdTeleWrapper != null)
        {
          kdTeleWrapper.AppNewCall += new NewCallEventHandler(kdTeleWrapper_AppNewCall);
          kdTeleWrapper.OnCallStateEvent += new CallStateEventHandler(kdTeleWrapper_OnCallStateEvent);
          kdTeleWrapper.OnCallStateInfoEvent += new CallStateInfoEventHandler(kdTeleWrapper_OnCallStateInfoEvent);
          kdTeleWrapper.OnLog += new LogEventHandler(kdTeleWrapper_OnLog);
          kdTeleWrapper.OnError += new ErrorEventHandler(kdTeleWrapper_OnError); 
       
        } //end if

        return (kdTeleWrapper != null);
      } //end CreateTapi2Wrapper

      /// <summary>
      /// Reads the lines from the control held by the UI controller, so it throws if
      /// CreateTapi2Wrapper has not run. The result is true only for a non-null, non-empty list; an
      /// empty array gives false.
      /// </summary>
      public bool CheckTAPI2LinesFound()
      {
        lineNames = UIController.Instance.CalloutTapi3Ctrl.Lines;
        return (lineNames != null && lineNames.Length > 0);
      }


      /// <summary>
      /// Any exception from ActivateLine is caught, logged as a failure and turned into a false
      /// result. Calling this before CreateTapi2Wrapper also lands in the catch, because the field
      /// is still null.
      /// </summary>
      public bool CreateTapi2Line()
      {
        try
        {
          kdTeleWrapper.ActivateLine(LineName);
          if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg( "[LINEINFO] LineRegister Succeeded", false );

          return true;
        } //end try
        catch
        {
          if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg( "[LINEINFO] LineRegister Failed!", false );
        } //end catch

        return false;
      } //end CreateTapi2Line


      /// <summary>
      /// The check fails only on a null area code or a null country code; empty strings pass.
      /// </summary>
      public bool CheckTelephonieSettings()
      {

        string open = null;
        open = RegistryController.Instance.OutsideAccess;

        string areacode = null;
        areacode = RegistryController.Instance.AreaCode;

        if (areacode == null)
          return false;

        string countrycode = null;
        countrycode = RegistryController.Instance.CountryCode;

        if (countrycode == null)
          return false;

        return true;
      } // end CheckTelephonieSettings

      public bool RunCallOut()
      {
        try
        {
            // With the interrupt-outbound flag set, the registry outside-access prefix is passed
            // along with the number; otherwise the number is dialed alone. Any exception is logged
            // and gives false.
            if (UIController.Instance.InterruptOutBound)
                kdTeleWrapper.MakeCall(callNumber, RegistryController.Instance.OutsideAccess);
            else
                kdTeleWrapper.MakeCall(callNumber);
            return true;
        } //end try
        catch (Exception ex)
        {
            UIController.Instance.DebugMsg("[ERROR] " + ex.Message);
        } //end catch

        return false;
      } //end RunCallOut


      /// <summary>
      /// Function UpdateCallInfo
      /// 
      /// Does nothing in the test tool
      /// 
      /// </summary>
      public override void UpdateCallInfo()
      {
      } //end UpdateCallInfo


      public bool DummyTest()
      {
        return true;
      } //end DummyTest

      #region title Events handling
      /// <summary>
      /// Event kdTeleWrapper_AppNewCall
      /// 
      /// Handling new call event from KDTele tool
      /// 
      /// </summary>
      private void kdTeleWrapper_AppNewCall(int uniqueCallIdentifier)
      {

        // The call identifier is not used here; both messages are written for every new call.
        if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg( "[TAPI] New Call request" );
        if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg( "[TAPI] New Call info retrieve" );

      
      } //end 	kdTeleWrapper_AppNewCall

      /// <summary>
      /// Event kdTeleWrapper_OnCallStateEvent
      /// 
      /// Handling line state event from KDTele tool
      /// 
      /// </summary>
      private void kdTeleWrapper_OnCallStateEvent(int uniqueCallIdentifier, TAPI2Enums.LineCallState e)
      {

        // The state is logged by its enum name through ToString.
        if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg( "[CALLSTATE] " + e.ToString(), false );

      } //end kdTeleWrapper_OnCallStateEvent

      /// <summary>
      /// Event kdTeleWrapper_OnCallStateInfoEvent
      /// 
      /// Handling line state info event from KDTele tool
      /// 
      /// </summary>
      private void kdTeleWrapper_OnCallStateInfoEvent(int uniqueCallIdentifier, string inCallerID, string inCallerIDName, string inCalledID, string inCalledIDName, string inConnectedID, string inRedirectionID)
      {

        // The caller ID replaces the report box text only when both the ID and the box are
        // non-null, so a later event without an ID leaves the last number on screen.
        if (inCallerID != null) if (incomingReport != null) incomingReport.Text = inCallerID;

        // Log message how TAPI defines the incoming caller
        if (inCallerIDName != null) if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg( "[TAPI] Event CallerIDName " + inCallerIDName );

        // Log message how TAPI defines the dialled number
        if (inCalledID != null) if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg( "[TAPI] Event CalledID "    + inCalledID   );

        // Log message how TAPI defines the connected caller
        if (inConnectedID != null) if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg( "[TAPI] Event Connected "   + inConnectedID );

      } //end kdTeleWrapper_OnCallStateInfoEvent
      
      private void kdTeleWrapper_OnLog(ILinePlugin ilp, string msg)
      {
        // The sending plugin is ignored; only the message text is logged.
        if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg( "[LOG] " + msg );
      } //end kdTeleWrapper_OnLog

      private void kdTeleWrapper_OnError(ILinePlugin ilp, bool isCritical, string msg)
      {
        // Errors are logged the same way whether or not isCritical is set, and the call is not
        // stopped.
        if (UIController.Instance.DebugMode) UIController.Instance.DebugMsg( "[ERROR] " + msg);
      } //end kdTeleWrapper_OnError

      #endregion // region title Events handling
    }
}
