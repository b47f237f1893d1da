/*
 * Keeps the add-on's settings in the Windows registry behind one process-wide instance. String,
 * integer and boolean properties read named values from HKEY_CURRENT_USER under the path set
 * through RegistryRoot, parse them, and fall back to fixed defaults when a read or parse throws.
 * Dialing codes come instead from the active Windows telephony location in HKEY_LOCAL_MACHINE.
 * Several values are cached in fields after the first non-null read, and ResetRegistryCache clears
 * only part of that cache. A missing settings key is reported through the OnError event rather
 * than thrown, and LockRegistry and FreeRegistry toggle a shared status value under the TAPI path.
 */
using Microsoft.Win32;
using System;
using ALVORIA.KDTeleWrapper.SetupControl.Controller;

namespace ALVORIA.KDTeleWrapper.SetupControl.Controller
{
    public sealed class RegistryController
    {
        /// <summary>
        /// ToString() on each member gives the registry value name it reads or writes, so
        /// eRegKeys.BalloonX maps to the value "BalloonX". Renaming a member changes which registry
        /// value is used.
        /// </summary>
        internal enum eRegKeys
        {
            MSSQL_Server_Name,
            MSSQL_CRM_DB_Name,
            CRM_Server_Name,
            language,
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
            exchngID,
            exchngType,
            line_name,
            own_number,
            callOutNumber,
            numOfLines,
            tapiLineID
        }
        /// <summary>
        /// These names are the literal text stored in exchgnStatus: "locked" or "free".
        /// </summary>
        private enum eRegStates { locked, free };

        /// <summary>
        /// Both fields start as null, and RegistryRoot sets them together. Reads and writes that
        /// give no explicit path use const_callInfoRegKey. The TAPI-related reads and the lock flag
        /// use const_tapiRegKey.
        /// </summary>
        public string const_callInfoRegKey = null;
        public string const_tapiRegKey = null;

        /// <summary>
        /// Clears only the server, database, CRM and language fields. The installation path and the
        /// three dialing values stay cached.
        /// </summary>
        public void ResetRegistryCache()
        {
            mssqlServer = null;
            mssqlDBName = null;
            crmServerName = null;
            language = null;
        }

        /// <summary>
        /// Cache fields, where null means not read yet. A read that returns null because the
        /// settings key is missing leaves the field null, so the lookup repeats on the next access.
        /// An empty string is cached.
        /// </summary>
        private string mssqlServer = null;
        private string mssqlDBName = null;
        private string crmServerName = null;
        private string language = null;
        private string installationPath = null;
        private string areaCode = null;
        private string countryCode = null;
        private string outsideAccess = null;
        /// <summary>
        /// Backing value for RegistryRoot; writing the property also overwrites both public
        /// key-path fields.
        /// </summary>
        private string registryRoot = null;

        public string CallOutNumber
        {
            get
            {
                try
                {
                    // The empty path is relative to the HKEY_CURRENT_USER root, so callOutNumber
                    // is read there and not from the application key.
                    string getStr = ReadRegistryKey(eRegKeys.callOutNumber.ToString(), "");
                    return getStr;
                }
                catch
                {
                    return "";
                }
            }
        } //end callOutNumber

        public string MsSQLServerName
        {
            get
            {
                // This getter has no try, so anything thrown during the read reaches the caller;
                // the same holds for the next three properties.
                if (mssqlServer == null)
                    mssqlServer = ReadRegistryKey(eRegKeys.MSSQL_Server_Name.ToString());
                return mssqlServer;
            }
        } //end prop MsSQLServerName

        public string MsSQLCrmDbName
        {
            get
            {
                if (mssqlDBName == null)
                    mssqlDBName = ReadRegistryKey(eRegKeys.MSSQL_CRM_DB_Name.ToString());
                return mssqlDBName;
            }
        } //end prop MsSQLCrmDbName

        public string CrmServerName
        {
            get
            {
                if (crmServerName == null)
                    crmServerName = ReadRegistryKey(eRegKeys.CRM_Server_Name.ToString());
                return crmServerName;
            }
        } //end prop CrmServerName

        public string Language
        {
            get
            {
                if (language == null)
                    language = ReadRegistryKey(eRegKeys.language.ToString());
                return language;
            }
        } //end prop Language

        public int BalloonX
        {
            get
            {
                try
                {
                    // A null or empty read makes int.Parse throw and lands in the catch. For
                    // example, a stored "100" gives 258, "300" gives 300 and "abc" gives 258.
                    string getStr = ReadRegistryKey(eRegKeys.BalloonX.ToString());
                    if (int.Parse(getStr) < 258)
                        return 258;
                    return int.Parse(getStr);
                }
                catch
                {
                    return 258;
                }
            }
        } //end prop BalloonX


        public string WindowParameter
        {
            get
            {
                try
                {
                    // A missing value returns an empty string and a missing key returns null. The
                    // default window string is used only when something throws.
                    string getStr = ReadRegistryKey(eRegKeys.window_param.ToString());
                    return getStr;
                }
                catch
                {
                    return "status=no, toolbar_no, scrollbars=no, resizable=yes, width=800, height=600";
                }
            }
        }

        public int BalloonDelay
        {
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.BalloonDelay.ToString());
                    // There is an upper bound only: "500" gives 100, "-5" passes through as -5,
                    // and an empty or non-numeric value gives 10.
                    if (int.Parse(getStr) > 100)
                        return 100;
                    return int.Parse(getStr);
                }
                catch
                {
                    return 10;
                }
            }
        } //end prop BalloonDelay
        public int BalloonY
        {
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.BalloonY.ToString());
                    // Follows the same pattern as BalloonX with a floor of 280: "200" gives 280
                    // and "400" gives 400.
                    if (int.Parse(getStr) < 280)
                        return 280;
                    return int.Parse(getStr);
                }
                catch
                {
                    return 280;
                }
            }
        } //end prop BalloonY

        public int NumberOfLines
        {
            set
            {
                // Stored as decimal text under const_callInfoRegKey, with the key created if
                // needed, so the getter's int.Parse reads it back.
                WriteRegistryKey(eRegKeys.numOfLines.ToString(), value.ToString());
            }
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.numOfLines.ToString());
                    // An absent value and a stored 0 both return 0, so callers cannot tell them
                    // apart.
                    return int.Parse(getStr);
                }
                catch
                {
                    return 0;
                }
            }
        }

        public int TapiLineID
        {
            set
            {
                WriteRegistryKey(eRegKeys.tapiLineID.ToString(), value.ToString());
            }
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.tapiLineID.ToString());
                    return int.Parse(getStr);
                }
                catch
                {
                    return 0;
                }
            }
        }


        public string InstallationPath
        {
            get
            {
                try
                {
                    // Cached on the first non-null read, and ResetRegistryCache does not clear
                    // this field. A null read leaves it null, so the next access reads again.
                    if (installationPath == null)
                        installationPath = ReadRegistryKey(eRegKeys.path.ToString());
                    return installationPath;
                }
                catch
                {
                    return "";
                }
            }
        } //end prop InstallationPath

        public string TapiInstallationPath
        {
            get
            {
                try
                {
                    // RegistryRoot gives const_tapiRegKey the same path as const_callInfoRegKey,
                    // so this normally reads the same value as InstallationPath but uncached.
                    // InstallationPath is used only when this read throws.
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
                    // Returns an empty string when the value is absent and null when the TAPI key
                    // is absent.
                    return ReadRegistryKey(eRegKeys.line_name.ToString(), const_tapiRegKey);
                }
                catch
                {
                    return "";
                }
            }
        } //end prop RegisteredLineName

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
        } //end prop RegisteredExtension

        public bool IncomingCallOpen
        {
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.IC_open.ToString());
                    // bool.Parse accepts "True" or "False" in any letter case. Anything else,
                    // including an empty string, falls to the catch, whose default differs per
                    // property (true here).
                    return bool.Parse(getStr);
                }
                catch
                {
                    return true;
                }
            }
        }//end prop IncomingCallOpen

        public bool IncomingCallActivity
        {
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.IC_activity.ToString());
                    return bool.Parse(getStr);
                }
                catch
                {
                    return true;
                }
            }
        } // end prop IncomingCallActivity

        public int CallThreshold
        {
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.CallThreshold.ToString());
                    // A missing or non-numeric value gives 20.
                    return int.Parse(getStr);
                }
                catch
                {
                    return 20;
                }
            }
        } // end prop CallThreshold

        public bool IncomingCallOpenNewAccount
        {
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.IC_open_new_acc.ToString());
                    return bool.Parse(getStr);
                }
                catch
                {
                    return false;
                }
            }
        }//end prop IncomingCallOpenNewAccount

        public bool IncomingCallGenerateActivity
        {
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.IC_gen_act.ToString());
                    return bool.Parse(getStr);
                }
                catch
                {
                    return false;
                }
            }
        }//end prop IncomingCallGenerateActivity

        public bool OutgoingCallActivity
        {
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.OC_activity.ToString());
                    return bool.Parse(getStr);
                }
                catch
                {
                    return true;
                }
            }
        } //end prop OutgoingCallActivity

        public bool OutgoingCallGenerateActivity
        {
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.OC_gen_act.ToString());
                    return bool.Parse(getStr);
                }
                catch
                {
                    return false;
                }
            }
        } //end prop OutgoingCallGenerateActivity

        public bool DebugMode
        {
            get
            {
                try
                {
                    string getStr = ReadRegistryKey(eRegKeys.debug.ToString());
                    return bool.Parse(getStr);
                }
                catch
                {
                    return false;
                }
            }
        } //end prop DebugMode
        public string CountryCode
        {
            get
            {
                if (countryCode == null)
                {
                    RegistryKey regHKLM = null;
                    // CurrentID under this key names the active dialing location, whose settings
                    // sit in the subkey "Location" followed by that ID.
                    regHKLM = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations");

                    if (regHKLM != null)
                    {
                        try
                        {
                            string currID = "";
                            // A missing CurrentID makes GetValue return null, so ToString throws.
                            // The catch swallows it and countryCode stays null, so the lookup runs
                            // again on the next access.
                            currID = regHKLM.GetValue("CurrentID").ToString();
                            regHKLM = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations\Location" + currID);

                            if (regHKLM != null)
                                countryCode = "00" + regHKLM.GetValue("Country").ToString();

                        }
                        catch (Exception)
                        {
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
                    RegistryKey regHKLM = null;
                    regHKLM = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations");

                    if (regHKLM != null)
                    {
                        try
                        {
                            string currID = "";
                            currID = regHKLM.GetValue("CurrentID").ToString();
                            regHKLM = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations\Location" + currID);

                            if (regHKLM != null)
                            {
                                areaCode = regHKLM.GetValue("AreaCode").ToString();
                                // Ensures a leading zero, so "30" becomes "030" and "089" stays as
                                // it is. An empty stored value makes Substring throw after
                                // areaCode is already "", so "" is cached and returned.
                                if (areaCode.Substring(0, 1) != "0")
                                    areaCode = "0" + areaCode;
                            }
                        }
                        catch (Exception)
                        {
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
                    RegistryKey regHKLM = null;
                    regHKLM = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations");
                    if (regHKLM != null)
                    {
                        try
                        {
                            string currID = "";
                            currID = regHKLM.GetValue("CurrentID").ToString();
                            regHKLM = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Telephony\Locations\Location" + currID);

                            if (regHKLM != null)
                                outsideAccess = regHKLM.GetValue("OutsideAccess").ToString();
                        }
                        catch (Exception)
                        {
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
                    string getStr = ReadRegistryKey(eRegKeys.Min_Num_Len.ToString());
                    return int.Parse(getStr);
                }
                catch
                {
                    // Default when the setting is absent or not a number.
                    return 4;
                }
            }
        }//end prop MinimumNumberLength

        /// <summary>
        /// Created once per process, and the constructor is private, so cached fields and OnError
        /// subscribers are shared by every caller of Instance.
        /// </summary>
        private static readonly RegistryController instance = new RegistryController();


        /// <summary>
        /// Receives the exception built for a missing registry key. Handlers run synchronously
        /// inside the failing read or write.
        /// </summary>
        public delegate void ErrorOccuredDelegate(Exception ex);
        public delegate void OutgoingCallDelegate(string itemGuid, string itemType);
        /// <summary>
        /// Raised only through RaiseOnError; with no subscriber the error is dropped.
        /// </summary>
        public event ErrorOccuredDelegate OnError;

        private RegistryController()
        {

        }

        public static RegistryController Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Setting this points both key-path fields at the same path. Set it before any read or
        /// write, because both paths start as null. Setting it does not clear cached values.
        /// </summary>
        public string RegistryRoot
        {
            get
            {
                return registryRoot;
            }
            set
            {
                registryRoot = value;
                const_callInfoRegKey = registryRoot;
                const_tapiRegKey = registryRoot;
            }
        }

        /// <summary>
        /// Reads from const_callInfoRegKey in HKEY_CURRENT_USER. Returns the value as text, an
        /// empty string when only the value is absent, or null after raising OnError when the key
        /// itself is absent.
        /// </summary>
        private string ReadRegistryKey(string keyName)
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(const_callInfoRegKey);
            if (key != null)
            {
                if (key.GetValue(keyName) != null)
                    return key.GetValue(keyName).ToString();
                else return string.Empty;
            }
            else
            {
                RaiseOnError(new ArgumentOutOfRangeException(keyName));
                return null;
            }
        }

        /// <summary>
        /// Same contract as ReadRegistryKey, but reads from HKEY_LOCAL_MACHINE.
        /// </summary>
        private string ReadRegistryKeyLM(string keyName)
        {
            using RegistryKey key = Registry.LocalMachine.OpenSubKey(const_callInfoRegKey);
            if (key != null)
            {
                if (key.GetValue(keyName) != null)
                    return key.GetValue(keyName).ToString();
                else return string.Empty;
            }
            else
            {
                RaiseOnError(new ArgumentOutOfRangeException(keyName));
                return null;
            }
        }

        /// <summary>
        /// CreateSubKey opens the key or creates it when absent, so a write succeeds before any
        /// settings exist. The value is stored as a string.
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
        /// Writes under an explicit HKEY_CURRENT_USER path instead of the call-info path;
        /// LockRegistry and FreeRegistry use this overload.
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
        /// HKEY_LOCAL_MACHINE counterparts of the two writers above, with the same create-if-absent
        /// behaviour.
        /// </summary>
        internal void WriteRegistryKeyLM(string keyName, string inValue)
        {
            using RegistryKey key = Registry.LocalMachine.CreateSubKey(const_callInfoRegKey);
            if (key != null)
            {
                key.SetValue(keyName, inValue);
            }
            else
            {
                RaiseOnError(new ArgumentOutOfRangeException(keyName));
            }
        }

        internal void WriteRegistryKeyLM(string keyName, string inValue, string path)
        {
            using RegistryKey key = Registry.LocalMachine.CreateSubKey(path);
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
        /// Public read from any HKEY_CURRENT_USER subpath, returning text, an empty string or null
        /// in the same cases as the private overload.
        /// </summary>
        public string ReadRegistryKey(string keyName, string path)
        {
            using RegistryKey key = Registry.CurrentUser.OpenSubKey(path);
            if (key != null)
            {
                if (key.GetValue(keyName) != null)
                    return key.GetValue(keyName).ToString();
                else return string.Empty;
            }
            else
            {
                RaiseOnError(new ArgumentOutOfRangeException(keyName));
                return null;
            }
        }
        /// <summary>
        /// HKEY_LOCAL_MACHINE version of the path-taking read, with the same results.
        /// </summary>
        public string ReadRegistryKeyLM(string keyName, string path)
        {
            using RegistryKey key = Registry.LocalMachine.OpenSubKey(path);
            if (key != null)
            {
                if (key.GetValue(keyName) != null)
                    return key.GetValue(keyName).ToString();
                else return string.Empty;
            }
            else
            {
                RaiseOnError(new ArgumentOutOfRangeException(keyName));
                return null;
            }
        }

        private void RaiseOnError(Exception ex)
        {
            if (OnError != null)
                OnError(ex);

        }
        /// <summary>
        /// Writes "locked" unless the flag already reads "locked"; an absent key (null) or absent
        /// value (empty string) counts as not locked. Returns true only when this call wrote the
        /// flag. The read and the write are two separate registry calls.
        /// </summary>
        internal bool LockRegistry()
        {
            if (ReadRegistryKey(eRegKeys.exchgnStatus.ToString(), const_tapiRegKey) != eRegStates.locked.ToString())
            {
                WriteRegistryKey(eRegKeys.exchgnStatus.ToString(), eRegStates.locked.ToString(), const_tapiRegKey);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the flag read "locked" and was set to "free"; otherwise nothing
        /// is written.
        /// </summary>
        internal bool FreeRegistry()
        {
            if (ReadRegistryKey(eRegKeys.exchgnStatus.ToString(), const_tapiRegKey) == eRegStates.locked.ToString())
            {
                WriteRegistryKey(eRegKeys.exchgnStatus.ToString(), eRegStates.free.ToString(), const_tapiRegKey);
                return true;
            }
            return false;
        }
    }
}
