/*
 * Setup page that lists the TAPI lines reported by the shared UIController wrapper, preselects a
 * stored line, and writes the chosen line and extension back. The constructor sets the registry
 * root on this control and on the RegistryController singleton before filling the list and reading
 * settings, because both steps read through that singleton. Callers query IsValid, IsEnabled,
 * IsDefault and GetConfigString. StoreSelection writes the values and then shuts the wrapper down.
 * SetMaintainanceMode switches writes to the LM methods, and SetUnregistered locks the page and
 * makes it always valid.
 */
using ALVORIA.TI.Tapi2Wrapper;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using ALVORIA.KDTeleWrapper.Interfaces;
using ALVORIA.KDTeleWrapper.SetupControl.Controller;

namespace ALVORIA.KDTeleWrapper.SetupControl
{
    public partial class ucTapiSelector : UserControl, ISetupPlugin
    {
        #region class members
        public event LocalizedStringRequest OnTranslationRequest = null;
        private IContainer components = null;
        string dllLocation = string.Empty;
        string typeName = string.Empty;
        /// <summary>
        /// Set only by SetUnregistered, and it makes IsValid return true unconditionally.
        /// </summary>
        bool isUnavailable = false;
        /// <summary>
        /// Set only by SetMaintainanceMode, and it selects the LM write path in StoreSelection.
        /// </summary>
        bool isMaintainance = false;
        bool pluginEnabledChanged = false;

        string registryRoot = null;
        #endregion

        public ucTapiSelector(string inDllLocation, string inTypeName, string regRoot)
        {
            InitializeComponent();
            RegistryRoot = regRoot;
            // Must precede the two calls below, since both read settings through the singleton.
            RegistryController.Instance.RegistryRoot = regRoot;
            InitializeListBox();
            GetRegistrySettings();

            dllLocation = inDllLocation;
            typeName = inTypeName;
            // Cleared after the list is filled and preselected, so the flag starts false once
            // construction finishes.
            PluginEnabledChanged = false;
        }
        public string RegistryRoot
        {
            get { return registryRoot; }
            set { registryRoot = value; }
        }
        public void SetMaintainanceMode()
        {
            isMaintainance = true;
            cbEnable.Visible = false;
            cbDefault.Visible = false;
        }
        private void InitializeListBox()
        {
            // Preselects a line whose name exactly equals RegisteredLineName. GetRegistrySettings
            // may override that selection afterwards with its own prefix match.
            string selectedLine = RegistryController.Instance.RegisteredLineName;
            ListViewItem foundLine = null;
            TAPI2Line[] tLines = UIController.Instance.Tapi2Wrapper.Lines;
            foreach (TAPI2Line tLine in tLines)
            {
                // Device caps are fetched before LineName is read, and lines whose name stays null
                // are not listed.
                tLine.GetDeviceCaps();
                if (tLine.LineName != null)
                {
                    ListViewItem lvi = lvLines.Items.Add(tLine.LineName, 0);
                    if (selectedLine == tLine.LineName)
                        foundLine = lvi;
                }
            }
            if (foundLine != null)
                foundLine.Selected = true;


        }
        private void GetRegistrySettings()
        {
            tbLocalLoopNbr.Text = RegistryController.Instance.OutsideAccess;
            tbRemoveAreaCode.Text = RegistryController.Instance.AreaCode;
            tbRemoveCountryCode.Text = RegistryController.Instance.CountryCode;
            tbExtension.Text = RegistryController.Instance.RegisteredExtension;
            // The user read comes first, and ReadRegistryKeyLM is used only when it gives null or
            // empty.
            string lineName = RegistryController.Instance.ReadRegistryKey(RegistryController.eRegKeys.line_name.ToString(), registryRoot);
            if (string.IsNullOrEmpty(lineName))
                lineName = RegistryController.Instance.ReadRegistryKeyLM(RegistryController.eRegKeys.line_name.ToString(), registryRoot);
            SetSelectedLineItem(lineName);
        }
        private void SetSelectedLineItem(string lineName)
        {
            // A missing stored name leaves the selection made by InitializeListBox untouched.
            if (string.IsNullOrEmpty(lineName)) return;
            for (int i = 0; i < lvLines.Items.Count; ++i)
            {
                if ((lvLines.Items[i].Text.IndexOf(lineName) == 0))
                    lvLines.Items[i].Selected = true;
                else
                    lvLines.Items[i].Selected = false;
            }
        }
        /// <summary>
        /// Returns the first selected item's text, or string.Empty when nothing is selected.
        /// Callers test against string.Empty.
        /// </summary>
        private string GetSelectedLineItem()
        {
            string name = string.Empty;
            for (int i = 0; i < lvLines.Items.Count; ++i)
            {
                if (lvLines.Items[i].Selected)
                {
                    name = lvLines.Items[i].Text;
                    break;

                }
            }
            return name;
        }
        private bool RegisterLineTest(bool showDialog)
        {
            string line = GetSelectedLineItem();
            if (line != string.Empty)
            {
                // A non-null line from GetLineByFilter counts as success. With no selection the
                // method returns false and shows no dialog.
                TAPI2Line testLine = UIController.Instance.Tapi2Wrapper.GetLineByFilter(line);
                if (testLine != null)
                {
                    if (showDialog)
                        MessageBox.Show(testLine.GetLineInfoString(), "Line capabilities checked successfull");
                    return true;
                }
                else if (showDialog)
                    MessageBox.Show("Line could not be registered! Select different line", "Register failed");
            }
            return false;
        }
        /// <summary>
        /// part disposenot generated by designer
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The outcome is reported only through the dialogs shown by RegisterLineTest.
        /// </summary>
        private void btTest_Click(object sender, EventArgs e)
        {
            if (!RegisterLineTest(true))
            {
            }

        }
        public void StoreSelection(string regRoot)
        {
            // Both branches write the same keys: own_number always, even when empty, and line_name
            // and numOfLines only when a line is selected.
            if (!isMaintainance)
            {
                RegistryController.Instance.WriteRegistryKey(RegistryController.eRegKeys.own_number.ToString(), tbExtension.Text, regRoot);
                string selectedLine = GetSelectedLineItem();
                if (selectedLine != string.Empty)
                {
                    RegistryController.Instance.WriteRegistryKey(RegistryController.eRegKeys.line_name.ToString(), selectedLine, regRoot);
                    RegistryController.Instance.WriteRegistryKey(RegistryController.eRegKeys.numOfLines.ToString(), UIController.Instance.Tapi2Wrapper.NumberOfDevices.ToString());

                }
            }
            else
            {
                RegistryController.Instance.WriteRegistryKeyLM(RegistryController.eRegKeys.own_number.ToString(), tbExtension.Text, regRoot);
                string selectedLine = GetSelectedLineItem();
                if (selectedLine != string.Empty)
                {
                    RegistryController.Instance.WriteRegistryKeyLM(RegistryController.eRegKeys.line_name.ToString(), selectedLine, regRoot);
                    RegistryController.Instance.WriteRegistryKeyLM(RegistryController.eRegKeys.numOfLines.ToString(), UIController.Instance.Tapi2Wrapper.NumberOfDevices.ToString());

                }
            }
            // Runs on both paths, even with no selection, so storing also shuts down the shared
            // wrapper that the line list and Test button use.
            UIController.Instance.Tapi2Wrapper.ShutDown();
        }
        public string GetConfigString()
        {
            // Four pipe-separated fields, the third inverted: for example
            // "a.dll|T.Name|False|True" means enabled and default.
            return dllLocation + "|" + typeName + "|" + (!cbEnable.Checked).ToString() + "|" + cbDefault.Checked.ToString();
        }
        #region ISetupPlugin Members
        public System.Windows.Forms.UserControl UserCtrl()
        {
            return this;
        }
        public bool IsEnabled
        {
            get { return cbEnable.Checked; }
        }
        public bool IsDefault
        {
            get { return cbDefault.Checked; }
        }
        public bool PluginEnabledChanged
        {
            get { return pluginEnabledChanged; }
            set { pluginEnabledChanged = value; }
        }
        /// <summary>
        /// Reading this property can show a message box when no line is selected. With MultiSelect
        /// off, the counter is 0 or 1.
        /// </summary>
        public bool IsValid
        {
            get
            {
                if (isUnavailable)
                    return true;
                else
                {
                    // A disabled plugin needs no line, so it passes without checking the list.
                    if (!cbEnable.Checked)
                    {
                        return true;
                    }
                    int counter = 0;
                    for (int i = 0; i < lvLines.Items.Count; ++i)
                    {
                        if (lvLines.Items[i].Selected)
                            counter++;
                    }
                    if (counter == 0)
                    {
                        MessageBox.Show("You need to select a line for the TAPI Setup");
                    }
                    return counter > 0;
                }
            }
        }
        /// <summary>
        /// Default is cleared before enable, so the cbEnable handler finds default already false.
        /// </summary>
        public void SetUnregistered()
        {
            cbDefault.Checked = false;
            cbDefault.Enabled = false;
            cbEnable.Checked = false;
            cbEnable.Enabled = false;
            lvLines.Enabled = false;
            btTest.Enabled = false;
            tbExtension.Enabled = false;
            isUnavailable = true;
        }
        #endregion

        /// <summary>
        /// Any selection change, including ones made in code, marks the flag.
        /// </summary>
        private void lvLines_SelectedIndexChanged(object sender, EventArgs e)
        {
            PluginEnabledChanged = true;
        }

        /// <summary>
        /// Keeps the rule that a default plugin is always enabled. Unchecking enable clears
        /// default, and clearing default does not re-trigger this handler's path.
        /// </summary>
        private void cbEnable_CheckedChanged(object sender, EventArgs e)
        {
            if (!cbEnable.Checked)
                cbDefault.Checked = false;
        }

        /// <summary>
        /// Checking default forces enable on. This cannot loop, because checking enable leaves
        /// default alone.
        /// </summary>
        private void cbDefault_CheckedChanged(object sender, EventArgs e)
        {
            if (cbDefault.Checked)
                cbEnable.Checked = true;
        }

    }
}
