/*
 * Keeps the add-in's settings as named string values under a current-user registry key, which is
 * opened fresh on every read or write, and turns them into typed properties. Most getters parse
 * the stored text and fall back to a fixed default when the key or value is missing or unparsable.
 * A few values are cached in fields until ResetRegistryCache clears them. Dialing-location values
 * come from the machine-wide Telephony Locations key instead. LockRegistry and FreeRegistry switch
 * a shared exchgnStatus value between "locked" and "free". When a key can't be opened, the error
 * goes to the OnError event rather than being thrown.
 */
using System;
using Microsoft.Win32;
using System.Windows.Forms;

namespace ALVORIA.TI.TAPI2CallOut.Controller
{
  /// <summary>
  /// A singleton: the constructor is private, so every caller shares the single Instance and its
  /// cached fields.
  /// </summary>
  public sealed class RegistryController
  {
    /// <summary>
    /// Created by the static field initializer when the type is first used, so the object exists
    /// before any caller reads Instance.
    /// </summary>
    static readonly RegistryController instance = new RegistryController();

    public delegate void OutgoingCallDelegate(string itemGuid, string itemType);
    /// <summary>
    /// Registry path under HKEY_CURRENT_USER used by the one-argument ReadRegistryKey and
    /// WriteRegistryKey; it is a public mutable field, so changing it redirects every later read
    /// and write.
    /// </summary>
    public string const_callInfoRegKey = CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRoot;
    /// <summary>
    /// Holds the same root as const_callInfoRegKey and is passed as the explicit path for the line,
    /// extension, path and exchange-status values.
    /// </summary>
    public string const_tapiRegKey = CrmDataProvider.DPController.DPRegistryController.ApplicationRegistryRoot;


    /// <summary>
    /// Each member's ToString() is used verbatim as the registry value name, so renaming a member
    /// changes which value is read or written.
    /// </summary>
    internal enum eRegKeys {
      MSSQL_Server_Name, MSSQL_CRM_DB_Name, CRM_Server_Name, language,
      IC_open,
      IC_activity,
      IC_open_new_acc,
      IC_gen_act,
      OC_activity,
      OC_gen_act,
      debug,
      window_param,
      path,
      Min_Num_Len,
      CallThreshold,
      BalloonX,
      BalloonY,
      BalloonDelay,
      exchgnStatus,
      exchngID, exchngType, line_name, own_number, callOutNumber, numOfLines, tapiLineID
    };

    /// <summary>
    /// The member names themselves ("locked", "free") are the text stored in the exchgnStatus
    /// value.
    /// </summary>
    private enum eRegStates
    {
      locked, free
    };

    public delegate void ErrorOccuredDelegate(Exception ex);

    /// <summary>
    /// Receives every failure to open or create a key; with no subscriber, those failures are
    /// silently dropped.
    /// </summary>
    private event ErrorOccuredDelegate errorOccured = null;
    public event ErrorOccuredDelegate OnError
    {
      add { errorOccured += value; }
      remove { errorOccured -= value; }
    }

    /// <summary>
    /// A null field means "not read yet"; the matching getter fills it on first access.
    /// </summary>
    private string mssqlServer = null;
    private string mssqlDBName = null;
    private string crmServerName = null;

    private string language = null;
    private string installationPath = null;
    /// <summary>
    /// These three location values are cached on first successful read; ResetRegistryCache does not
    /// clear them, so they live for the rest of the process.
    /// </summary>
    private string areaCode = null;
    private string countryCode = null;
    private string outsideAccess = null;

    private RegistryController()
    {
    }

    public static RegistryController Instance
    {
      get { return instance; }
    }

    /// <summary>
    /// Has three outcomes: the value as text, an empty string when the key exists but the value
    /// doesn't, or null after raising OnError when the key can't be opened; it throws only if the
    /// registry call itself does.
    /// </summary>
    private string ReadRegistryKey(string keyName)
    {
      using RegistryKey key = Registry.CurrentUser.OpenSubKey(const_callInfoRegKey);
      if (key != null)
      {
        if (key.GetValue(keyName) != null)
          return key.GetValue(keyName).ToString();
        else
          return string.Empty;
      }
      else
      {
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
        return null;
      }
    }

    /// <summary>
    /// CreateSubKey opens the key or creates it if missing, so the first write also creates the
    /// application root; the value is stored as a string.
    /// </summary>
    internal void WriteRegistryKey(string keyName, string inValue)
    {
      using RegistryKey key = Registry.CurrentUser.CreateSubKey(const_callInfoRegKey);
      if (key != null)
      {
        key.SetValue(keyName, inValue);
      }
      else
      {
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
      }
    }

    /// <summary>
    /// Same as the two-argument overload, but the key path is relative to HKEY_CURRENT_USER and
    /// given by the caller.
    /// </summary>
    internal void WriteRegistryKey(string keyName, string inValue, string path)
    {
      using RegistryKey key = Registry.CurrentUser.CreateSubKey(path);
      if (key != null)
      {
        key.SetValue(keyName, inValue);
      }
      else
      {
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
      }
    }

    /// <summary>
    /// Same contract as the private overload, with the key path relative to HKEY_CURRENT_USER
    /// supplied by the caller.
    /// </summary>
    public string ReadRegistryKey(string keyName, string path)
    {
      using RegistryKey key = Registry.CurrentUser.OpenSubKey(path);
      if (key != null)
      {
        if (key.GetValue(keyName) != null)
          return key.GetValue(keyName).ToString();
        else
          return string.Empty;
      }
      else
      {
        RaiseOnError(new ArgumentOutOfRangeException(keyName));
        return null;
      }
    }

    /// <summary>
    /// Raises errorOccured synchronously on the calling thread; when no handler is attached nothing
    /// happens and the caller sees only its null result.
    /// </summary>
    private void RaiseOnError(Exception ex)
    {
      if (errorOccured!=null) errorOccured(ex);
    }

    /// <summary>
    /// Set Registry Cache to Null
    /// </summary>
    public void ResetRegistryCache()
    {
      // Only these four fields are cleared; installationPath and the three telephony-location
      // fields keep their cached values.
      mssqlServer = null;
      mssqlDBName = null;
      crmServerName = null;
      language = null;
    }
#region ReadKeys

    public string CallOutNumber
    {
      get
      {
        try
        {
          // Unlike the other getters, this passes an explicit path argument rather than using
          // const_callInfoRegKey; any exception yields "".
          string result = ReadRegistryKey(eRegKeys.callOutNumber.ToString(), "");
          return result;
        }
        catch
        {
          return "";
        }
      }
    }

    /// <summary>
    /// MS SQL ServerName read from Registry
    /// </summary>
    public string MsSQLServerName
    {
      get
      {
        // A null result (key missing) is not cached, so the registry is read again on the next
        // access; an empty string is cached.
        if (mssqlServer == null)
          mssqlServer = ReadRegistryKey(eRegKeys.MSSQL_Server_Name.ToString());
        return mssqlServer;
      }
    }

    /// <summary>
    /// MS SQL Database Name read from Registry
    /// </summary>
    public string MsSQLCrmDbName
    {
      get
      {
        if (mssqlDBName == null)
          mssqlDBName = ReadRegistryKey(eRegKeys.MSSQL_CRM_DB_Name.ToString());
        return mssqlDBName;
      }
    }

    /// <summary>
    /// Servername read from Registry
    /// </summary>
    public string CrmServerName
    {
      get
      {
        if (crmServerName == null)
          crmServerName = ReadRegistryKey(eRegKeys.CRM_Server_Name.ToString());
        return crmServerName;
      }
    }

    public string Language
    {
      get
      {
        if (language == null)
          language = ReadRegistryKey(eRegKeys.language.ToString());
        return language;
      }
    }

    public int BalloonX
    {
      get
      {
        try
        {
          string x = this.ReadRegistryKey(eRegKeys.BalloonX.ToString());
          // Enforces a lower bound: stored "100" gives 258, "300" gives 300, and a missing or
          // non-numeric value makes int.Parse throw, so the catch returns 258.
          if (int.Parse(x) < 258)
            return 258;
          else
            return int.Parse(x);
        }
        catch
        {
          return 258;
        }
      }
    }

    public string WindowParameter
    {
      get
      {
        try
        {
          // Returns the stored text, which can be "" or null; the hard-coded window string below
          // is used only if the read throws.
          string x = this.ReadRegistryKey(eRegKeys.window_param.ToString());
          return x;
        }
        catch
        {
          return "status=no, toolbar_no, scrollbars=no, resizable=yes, width=800, height=600"; ;
        }
      }
    }

    public int BalloonDelay
    {
      get
      {
        try
        {
          string x = this.ReadRegistryKey(eRegKeys.BalloonDelay.ToString());
          // Enforces an upper bound only: "250" gives 100, "5" gives 5, a negative number passes
          // through unchanged, and unparsable text gives 10.
          if (int.Parse(x) > 100)
            return 100;
          else
            return int.Parse(x);
        }
        catch
        {
          return 10;
        }
      }
    }

    public int BalloonY
    {
      get
      {
        try
        {
          string x = this.ReadRegistryKey(eRegKeys.BalloonY.ToString());
          // Lower bound like BalloonX: "200" gives 280, and missing or non-numeric text gives 280.
          if (int.Parse(x) < 280)
            return 280;
          else
            return int.Parse(x);
        }
        catch
        {
          return 280;
        }
      }
    }

    public int NumberOfLines
    {
      get
      {
        try
        {
          string x = this.ReadRegistryKey(eRegKeys.numOfLines.ToString());
          // int.Parse throws on null or "", so a missing or empty value reads as 0 lines.
          return int.Parse(x);
        }
        catch
        {
          return 0;
        }
      }
      // Stored as decimal text, which the getter parses back.
      set { WriteRegistryKey(eRegKeys.numOfLines.ToString(), value.ToString()); }
    }

    public int TapiLineID
    {
      get
      {
        try
        {
          string x = this.ReadRegistryKey(eRegKeys.tapiLineID.ToString());
          return int.Parse(x);
        }
        catch
        {
          return 0;
        }
      }
      set { WriteRegistryKey(eRegKeys.tapiLineID.ToString(), value.ToString()); }
    }

    public string InstallationPath
    {
      get
      {
        try
        {
          // Cached once read with a non-null result; ResetRegistryCache does not clear it.
          if (installationPath == null)
            installationPath = ReadRegistryKey(eRegKeys.path.ToString());
          return installationPath;
        }
        catch
        {
          return "";
        }
      }
    }

    public string TapiInstallationPath
    {
      get
      {
        try
        {
          // A missing key returns null rather than falling back, because ReadRegistryKey reports
          // that through OnError instead of throwing; InstallationPath is used only when the read
          // throws.
          return ReadRegistryKey(eRegKeys.path.ToString(), const_tapiRegKey);
        }
        catch
        {
          return InstallationPath;
        }
      }
    }

    public string RegisteredLineName
    {
      get
      {
        try
        {
          return ReadRegistryKey(eRegKeys.line_name.ToString(), const_tapiRegKey);
        }
        catch
        {
          return "";
        }
      }
    }

    public string RegisteredExtension
    {
      get
      {
        try
        {
          return ReadRegistryKey(eRegKeys.own_number.ToString(), const_tapiRegKey);
        }
        catch
        {
          return "";
        }
      }
    }

    public bool IncomingCallOpen
    {
      get
      {
        try
        {
          string result = this.ReadRegistryKey(eRegKeys.IC_open.ToString());
          // bool.Parse accepts only "True" or "False", ignoring case and surrounding white space;
          // "1", "yes", "" or null throw, so the default true is returned.
          return bool.Parse(result);
        }
        catch
        {
          return true;
        }
      }
    }

    public bool IncomingCallActivity
    {
      get
      {
        try
        {
          string result = this.ReadRegistryKey(eRegKeys.IC_activity.ToString());
          return bool.Parse(result);
        }
        catch
        {
          return true;
        }
      }
    }

    public int CallThreshold
    {
      get
      {
        try
        {
          string result = this.ReadRegistryKey(eRegKeys.CallThreshold.ToString());
          // Any unparsable or missing value gives a threshold of 20.
          return int.Parse(result);
        }
        catch
        {
          return 20;
        }
      }
    }

    public bool IncomingCallOpenNewAccount
    {
      get
      {
        try
        {
          string result = this.ReadRegistryKey(eRegKeys.IC_open_new_acc.ToString());
          return bool.Parse(result);
        }
        catch
        {
          return false;
        }
      }
    }

    public bool IncomingCallGenerateActivity
    {
      get
      {
        try
        {
          string result = this.ReadRegistryKey(eRegKeys.IC_gen_act.ToString());
          return bool.Parse(result);
        }
        catch
        {
          return false;
        }
      }
    }

    public bool OutgoingCallActivity
    {
      get
      {
        try
        {
          string result = this.ReadRegistryKey(eRegKeys.OC_activity.ToString());
          return bool.Parse(result);
        }
        catch
        {
          return true;
        }
      }
    }

    public bool OutgoingCallGenerateActivity
    {
      get
      {
        try
        {
          string result = this.ReadRegistryKey(eRegKeys.OC_gen_act.ToString());
          return bool.Parse(result);
        }
        catch
        {
          return false;
        }
      }
    }

    public bool DebugMode
    {
      get
      {
        try
        {
          string result = this.ReadRegistryKey(eRegKeys.debug.ToString());
          return bool.Parse(result);
        }
        catch
        {
          return false;
        }
      }
    }

    /// <summary>
    /// The machine's current dialing location is chosen by CurrentID, e.g. CurrentID 1 selects the
    /// subkey "Location1", and a Country value of 49 becomes "0049". A missing value makes ToString
    /// throw; the catch leaves the field null, so the lookup runs again on the next access, and the
    /// getter may return null.
    /// </summary>
    public string CountryCode
    {
      get
      {
        if (countryCode == null)
        {
          RegistryKey key = null;
          key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations");

          if (key != null)
          {
            try
            {
              string locationID = "";
              locationID = key.GetValue("CurrentID").ToString();
              key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations\Location" + locationID);
              if (key != null)
                countryCode = "00" + key.GetValue("Country").ToString();
            }
            catch (Exception)
            {
              // Do nothing
            }
          }
        }
        return countryCode;
      }
    }

    public string AreaCode
    {
      get
      {
        if (areaCode == null)
        {
          RegistryKey key = null;
          key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations");

          if (key != null)
          {
            try
            {
              string locationID = "";
              locationID = key.GetValue("CurrentID").ToString();
              key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations\Location" + locationID);
              if (key != null)
              {
                areaCode = key.GetValue("AreaCode").ToString();
                // Guarantees a leading zero: "30" becomes "030", "030" stays as is. An empty
                // AreaCode value is assigned before Substring throws, so "" is cached.
                if (areaCode.Substring(0, 1) != "0")
                  areaCode = "0" + areaCode;
              }
            }
            catch (Exception)
            {
              // Do Nothing
            }
          }
        }
        return areaCode;
      }
    }

    public string OutsideAccess
    {
      get
      {
        if (outsideAccess == null)
        {
          RegistryKey key = null;
          key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations");

          if (key != null)
          {
            try
            {
              string locationID = "";
              locationID = key.GetValue("CurrentID").ToString();
              key = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations\Location" + locationID);
              if (key != null)
                outsideAccess = key.GetValue("OutsideAccess").ToString();
            }
            catch (Exception)
            {
              // do Nothing
            }
          }
        }
        return outsideAccess;
      }
    }

    public int MinimumNumberLength
    {
      get
      {
        try
        {
          string result = this.ReadRegistryKey(eRegKeys.Min_Num_Len.ToString());
          // Numbers of this length or shorter skip location processing in InitiateOutboundCall;
          // the default is 4.
          return int.Parse(result);
        }
        catch
        {
          return 4;
        }
      }
    }
    #endregion
    /// <summary>
    /// Succeeds and writes "locked" whenever the current value is anything other than "locked",
    /// including missing or empty; returns false when it is already locked.
    /// </summary>
    internal bool LockRegistry()
    {
      if (ReadRegistryKey(eRegKeys.exchgnStatus.ToString(), const_tapiRegKey) != eRegStates.locked.ToString())
      {
        WriteRegistryKey(eRegKeys.exchgnStatus.ToString(), eRegStates.locked.ToString(), const_tapiRegKey);
        return true;
      }
      else
        return false;
    }

    /// <summary>
    /// Writes "free" and returns true only if the value currently reads "locked"; otherwise it
    /// changes nothing and returns false.
    /// </summary>
    internal bool FreeRegistry()
    {
      if (ReadRegistryKey(eRegKeys.exchgnStatus.ToString(), const_tapiRegKey) == eRegStates.locked.ToString())
      {
        WriteRegistryKey(eRegKeys.exchgnStatus.ToString(), eRegStates.free.ToString(), const_tapiRegKey);
        return true;
      }
      else
        return false;
    }
  }
}
