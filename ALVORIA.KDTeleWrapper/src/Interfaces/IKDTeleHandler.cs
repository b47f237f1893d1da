/*
 * Declares, without implementation, what an implementing class must supply. It covers call-state
 * queries, event-drop and popup settings, debug output, the registry root, extension handling, a
 * minimum number length, and a password-based Encrypt/Decrypt pair.
 */
namespace ALVORIA.KDTeleWrapper.Interfaces
{
    public interface IKDTeleHandler
    {
        bool IsCallActive();
        bool IsCallConnected();
        bool DoForceEventDrops();
        bool UseIDF();
        void DebugMessage(string msg);
        bool PreventEventDrops();
        void SetPopupPrevent();
        string GetPreventPopupTelephoneNumber();
        string ApplicationRegistryRoot();
        string ExtensionSeperator();
        /// <summary>
        /// ExtensionSequence is the only member here that is a property, and it is both readable
        /// and settable.
        /// </summary>
        string ExtensionSequence{get;set;}
        int GetMinimumNumberLength();
        string Decrypt(string cypherText, string password);
        string Encrypt(string clearText, string password);
        bool IsDebugActive();
        bool CopyRawNumberToClipboardIfCallingRuleFails();
    }

}
