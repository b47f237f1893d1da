using System.Windows.Forms;

namespace ALVORIA.KDTeleWrapper.Interfaces
{
    public delegate void PluginUpdateEvent(ILinePlugin plugin);
    public delegate void PluginDefaultEvent(ILinePlugin plugin);
    public delegate void PluginChangedEvent();
    /// <summary>
    /// Settings panel of a loaded plugin. The host checks Validate before it calls Save, and uses
    /// Changed to decide whether saving is needed.
    /// </summary>
    public interface IPluginConfiguration
    {
        event PluginUpdateEvent PluginUpdated;
        event PluginDefaultEvent PluginDefault;
        event PluginChangedEvent OnConfigurationChanged;
        event LocalizedStringRequest OnTranslationRequest;
        /// <summary>
        /// stores changes made to UI
        /// </summary>
        void Save();
        /// <summary>
        /// indicates changed values
        /// </summary>
        bool Changed { get; }
        bool DefaultPlugin { get; set; }
        bool PluginEnabledChanged { get; }

        /// <summary>
        /// Exposed so the host can keep the default choice exclusive across plugins.
        /// </summary>
        CheckBox DefaultPluginCheckbox { get;}

        /// <summary>
        /// indicates corret values
        /// </summary>
        /// <returns>true if values are in allowed range</returns>
        bool Validate();
    }
}
