/*
 * Exposes the TAPI line selector through the plug-in configuration interface. Save stores the
 * current selection under the registry root, Validate and Changed report the selector's own state,
 * and DefaultPlugin reads or sets the cbDefault checkbox.
 */
using System.Windows.Forms;
using ALVORIA.KDTeleWrapper.Interfaces;

namespace ALVORIA.KDTeleWrapper.SetupControl
{
    /// <summary>
    /// The line selector is also the plug-in's configuration panel.
    /// </summary>
    public partial class ucTapiSelector : IPluginConfiguration
    {
        public event PluginUpdateEvent PluginUpdated;
        public event PluginDefaultEvent PluginDefault;
        public event PluginChangedEvent OnConfigurationChanged;

        public void Save() { StoreSelection(RegistryRoot); }
        public bool Changed { get { return PluginEnabledChanged; } }
        public bool DefaultPlugin { get { return cbDefault.Checked; } set { cbDefault.Checked = value; } }
        public CheckBox DefaultPluginCheckbox { get { return cbDefault; } }
        public bool Validate() { return IsValid; }
    }

    public class ucConfiguration : ucTapiSelector
    {
        /// <summary>
        /// Passes the plug-in's location and type name, plus the registry root, to the selector's
        /// constructor.
        /// </summary>
        public ucConfiguration(KDTeleCtrl plugin, string regRoot)
            : base(plugin.PluginLocation, plugin.PluginTypeName, regRoot)
        {
        }
    }
}
