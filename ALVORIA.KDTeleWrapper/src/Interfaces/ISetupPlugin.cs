/*
 * Declares the setup-page contract that ucTapiSelector implements: its UserControl, its enabled,
 * default and valid flags, and storing the selection under a given root.
 */
using System.Windows.Forms;

namespace ALVORIA.KDTeleWrapper.Interfaces
{
    public interface ISetupPlugin
    {
        event LocalizedStringRequest OnTranslationRequest;

        string RegistryRoot { get;set; }
        void StoreSelection(string regRoot);
        string GetConfigString();
        bool IsDefault { get; }
        bool IsEnabled { get; }
        bool IsValid { get; }
        void SetUnregistered();
        UserControl UserCtrl();
        void SetMaintainanceMode();
        bool PluginEnabledChanged { get; set; }
    }
}
