/*
 * A singleton that dials outbound calls through a TAPI2 wrapper and provides shared UI helpers.
 * InitiateOutboundCall decrypts the number, normalises it with PrepareTelephoneNumber and
 * PrepareNumberForCalling using the dialing-location values from RegistryController, picks the
 * line named in the registry, dials, and then shuts the wrapper down. CheckForDebugMode sets the
 * DebugMode flag, which gates DebugMsg; DebugMsg writes to the debug output, an optional LogBox
 * and a debug.log file.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;

namespace ALVORIA.TI.TAPI2CallOut.Controller
{
  public sealed class UIController
  {
    /// <summary>
    /// Created when the type is first used; the private constructor makes this the only instance.
    /// </summary>
    static readonly UIController instance = new UIController();

    /// <summary>
    /// Lazily creates the wrapper; it is shut down after each dial, and the next access makes a new
    /// one.
    /// </summary>
    public ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper Tapi2Wrapper
    {
      get
      {
        if (tapi2Wrapper == null)
          InitializeTapi2("");
        return tapi2Wrapper;
      }
    }
    /// <summary>
    /// Obtained once, when the singleton is constructed, for this product and product type.
    /// </summary>
    public CrmDataProvider.ManagedConnection mc =
      CrmDataProvider.ManagedConnection.GetManagedConnection(
      CrmDataProvider.Titan.Settings.eProduct.TAPI2CallOut,
      CrmDataProvider.Titan.Settings.eProductType.Addon); 
    #region Members

    private ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper tapi2Wrapper = null;
    private bool interruptOutBound = false;
    private ALVORIA.KDTeleWrapper.KDTeleCtrl calloutTapi3Ctrl = null;

    public ALVORIA.KDTeleWrapper.KDTeleCtrl CalloutTapi3Ctrl
    {
      get { return calloutTapi3Ctrl; }
      set { calloutTapi3Ctrl = value; }
    }

    public bool InterruptOutBound
    {
      get { return interruptOutBound; }
      set { interruptOutBound = value; }
    }

    /// <summary>
    /// Creates the whole path including missing parents; on failure it shows the exception text in
    /// a message box and returns false.
    /// </summary>
    public bool CreateDirectory(string directory)
    {
      try
      {
        Directory.CreateDirectory(directory);
        return true;
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message);
        return false;
      }
    }

    /// <summary>
    /// Replaces any existing wrapper reference and routes the new wrapper's errors into DebugMsg.
    /// </summary>
    public void InitializeTapi2(string lineName)
    {
      tapi2Wrapper = new ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper("");
      tapi2Wrapper.OnError += new ALVORIA.TI.Tapi2Wrapper.TAPI2Wrapper.ErrorEvent(tapi2Wrapper_OnError);
    }
    #endregion

    private UIController()
    {
    }

    public static UIController Instance
    {
      get { return instance; }
    }

    public TextBox LogBox
    {
      get { return logBox; }
      set { logBox = value; }
    }

    /// <summary>
    /// Returns defaultValue only when the key is absent from appSettings; a key present with an
    /// empty value returns "".
    /// </summary>
    public string ReadAppSetting(string valueID, string defaultValue)
    {
      string result = System.Configuration.ConfigurationSettings.AppSettings[valueID];
      if (result == null)
        return defaultValue;
      else
        return result;
    }

    public void CheckForDebugMode()
    {
      // The config-file "debug" setting wins; the registry DebugMode value is used only as the
      // fallback, and any text other than "true", ignoring case, turns debug mode off.
      string dm = ReadAppSetting("debug", RegistryController.Instance.DebugMode.ToString());
      dm = dm.ToLower();
      if (dm.ToLower() == "true")
        DebugMode = true;
      else
        DebugMode = false;
    }

    private TextBox logBox = null;

    private bool debugMode = false;

    public bool DebugMode
    {
      get { return debugMode; }
      set { debugMode = value; }
    }

    public void DebugMsg(string as_text)
    {
      DebugMsg(as_text, false);
    }

    /// <summary>
    /// Does nothing unless DebugMode is set; any exception, from the log box or the file, is
    /// swallowed, so logging never interrupts the caller.
    /// </summary>
    public void DebugMsg(string as_text, bool ab_create)
    {
      try
      {
        if (!DebugMode)
          return;

        Debug.WriteLine(as_text);

        if (LogBox != null)
          LogBox.Text = as_text + Environment.NewLine + LogBox.Text;

        // The log folder comes from the "debugFileLocation" app setting, or else the installation
        // path from the registry; an empty result skips file logging.
        string l_ls_log_file = ReadAppSetting("debugFileLocation",
     RegistryController.Instance.InstallationPath);

        if (l_ls_log_file == null || l_ls_log_file == string.Empty)
          return;

        try
        {
          l_ls_log_file = l_ls_log_file + "\\debug.log";

          FileStream l_io = null;

          // With ab_create true the file is truncated and restarted; otherwise the entry is
          // appended.
          if (ab_create)
            l_io = new FileStream(l_ls_log_file, FileMode.Create);
          else
            l_io = new FileStream(l_ls_log_file, FileMode.Append);

          // Example entry text: "2024-01-31 14:05:09:123   [OUTBOUND] …", with a colon before the
          // milliseconds.
          as_text = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss:fff") + "   " + as_text;

          // Each entry starts with CRLF, so entries are separated by line breaks.
          Byte[] l_bt = new System.Text.UTF8Encoding(true).GetBytes("\r\n" + as_text);

          if (l_io != null)
          {
            l_io.Write(l_bt, 0, l_bt.Length);

            l_io.Close();
          }
          else
            throw new System.ArgumentNullException("l_io");
        }
        catch { }
      }
      catch { }
    }

    public void OpenUrlInInternetExplorer(string url)
    {
      try
      {
        // Starts IExplore.exe with the URL as its argument; if that fails, the error text is shown
        // with the URL as the caption.
        Process.Start("IExplore.exe", url);
      }
      catch (Exception ex)
      {
        MessageBox.Show(ex.Message, url);
      }
    }
    /// <summary>
    /// Example with CountryCode "0049", AreaCode "030" and OutsideAccess "0": "+49 30 1234567" is
    /// cleaned to "0049301234567", the country prefix is replaced by "0" giving "0301234567", the
    /// local area prefix is dropped giving "1234567", and "01234567" is returned.
    /// </summary>
    public string PrepareNumberForCalling(string number)
    {
      number = PrepareTelephoneNumber(number);

      string AreaCode = RegistryController.Instance.AreaCode;
      string OutsideAccess = RegistryController.Instance.OutsideAccess;
      string CountryCode = RegistryController.Instance.CountryCode;

      string finalNumber = number;

      if (CountryCode.Length > 0)
      {
        if (!(finalNumber.Length < CountryCode.Length))
        {
          if (finalNumber.Substring(0, CountryCode.Length) == CountryCode)
          {
            finalNumber = finalNumber.Substring(CountryCode.Length);
            finalNumber = "0" + finalNumber;
          }
        }
      }

      if (AreaCode.Length > 0)
      {
        // Adds the leading zero again, in case the registry value lacks it.
        if (AreaCode.Substring(0, 1) != "0")
        {
          AreaCode = "0" + AreaCode;
        }
        if (!(finalNumber.Length < AreaCode.Length))
        {
          if (finalNumber.Substring(0, AreaCode.Length) == AreaCode)
          {
            finalNumber = finalNumber.Substring(AreaCode.Length);
          }
        }
      }

      // The outside-line prefix is always prepended, even when no prefix was stripped.
      return OutsideAccess + finalNumber;
    }

    /// <summary>
    /// Removes spaces, dashes, slashes, parentheses and dots, then turns a leading "+" into "00".
    /// The cleaned text must keep at least one character, since Substring(0, 1) throws on an empty
    /// string.
    /// </summary>
    private string PrepareTelephoneNumber(string inNumber)
    {
      string outNumber = "";
      outNumber = inNumber.Replace(" ", "");
      outNumber = outNumber.Replace("-", "");
      outNumber = outNumber.Replace("/", "");
      outNumber = outNumber.Replace("(", "");
      outNumber = outNumber.Replace(")", "");
      outNumber = outNumber.Replace(".", "");

      if (outNumber.Substring(0, 1) == "+")
      {
        outNumber = "00" + outNumber.Substring(1);
      }

      return outNumber;
    }
    public bool InitiateOutboundCall(string nbr, bool processNumber)
    {
      string key = "YOUR_ENCRYPTION_KEY";
      // Decryption runs outside the try, so an exception thrown by Decrypt reaches the caller
      // instead of being logged.
      string decryptedNumber = Cryptographie.CryptoService.Decrypt(nbr, key);

      // If anything in this block throws, the shutdown below is skipped and the existing wrapper
      // stays in place for the next call.
      try
      {
        if (decryptedNumber.Length > 0)
        {
          if (processNumber)
          {
            decryptedNumber = PrepareTelephoneNumber(decryptedNumber);
            // Location processing only runs on numbers longer than the minimum, so with the
            // default of 4 a 4-digit internal extension is dialed as cleaned.
            if (RegistryController.Instance.MinimumNumberLength < decryptedNumber.Length)
              decryptedNumber = PrepareNumberForCalling(decryptedNumber);
          }
          if (Instance.DebugMode)
            Instance.DebugMsg("[OUTBOUND] " + nbr + " >>> " + decryptedNumber);

          string lineName = RegistryController.Instance.RegisteredLineName;
          // The Tapi2Wrapper property creates a wrapper if none exists; the line is selected by
          // the name stored in the registry.
          ALVORIA.TI.Tapi2Wrapper.TAPI2Line tapiLine = this.Tapi2Wrapper.GetLineByFilter(lineName);
          IntPtr callID = IntPtr.Zero;
          ALVORIA.TI.Tapi2Wrapper.TAPI2Call call = null;
          if (tapiLine != null)
          {
            call = this.Tapi2Wrapper.DialNumber(tapiLine, decryptedNumber, out callID);
          }
          // GetLineByFilter throws when no line matches; a call that was not placed gives false.
          tapi2Wrapper.ShutDown();
          // Clearing the field makes the next call go through the Tapi2Wrapper getter, which
          // builds a fresh wrapper.
          tapi2Wrapper = null;
          return call != null;
        }
      }
      catch (Exception ex)
      {
        DebugMsg("[ERROR] " + ex.Message);
      }
      return false;
    }
    /// <summary>
    /// Logs the message (only in debug mode), then always shows it in a modal box titled "ERROR".
    /// </summary>
    public void ReportUserrelevantError(string msg)
    {
      DebugMsg(msg);
      MessageBox.Show(msg, "ERROR");
    }
    public void StartDelegateInThread(System.Threading.ThreadStart threadDelegate)
    {
      System.Threading.Thread childThread;
      childThread = new System.Threading.Thread(threadDelegate);
      // The name includes the delegate's ToString() text. The thread is started as a foreground
      // thread, so it keeps the process running until the delegate returns.
      childThread.Name = "childThread " + threadDelegate.ToString();
      childThread.Start();
    }
    #region IcaseTAPI2Wrapper

    private void tapi2Wrapper_OnError(Exception ex)
    {
      DebugMsg(ex.Message);
    }
    #endregion
  }
}
