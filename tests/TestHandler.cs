/*
 * Implements the host handler the plug-in calls back into. It answers from public fields where a
 * test may change the answer, and from constants elsewhere, such as a connected call and a minimum
 * number length of four.
 */
using ALVORIA.KDTeleWrapper.Interfaces;

/// <summary>A host's handler for the plug-in, with settings that each test may change.</summary>
class TestHandler : IKDTeleHandler
{
	public bool CallActive, ForceDrops, PreventDrops, IDF = true, CopyRaw = true, PopupPrevented;
	public string PreventPopupNumber = "", Separator = "#";

	public bool IsCallActive() { return CallActive; }
	public bool IsCallConnected() { return true; }
	public bool DoForceEventDrops() { return ForceDrops; }
	public bool UseIDF() { return IDF; }
	public void DebugMessage(string msg) { }
	public bool PreventEventDrops() { return PreventDrops; }
	public void SetPopupPrevent() { PopupPrevented = true; }
	public string GetPreventPopupTelephoneNumber() { return PreventPopupNumber; }
	/// <summary>
	/// Matches PluginScreensTests.Root, the key those tests seed and read.
	/// </summary>
	public string ApplicationRegistryRoot() { return "Software\\TelephonyTests"; }
	public string ExtensionSeperator() { return Separator; }
	public string ExtensionSequence { get; set; }
	public int GetMinimumNumberLength() { return 4; }
	/// <summary>
	/// Both return their input unchanged, so stored values read back exactly as written.
	/// </summary>
	public string Decrypt(string cypherText, string password) { return cypherText; }
	public string Encrypt(string clearText, string password) { return clearText; }
	public bool IsDebugActive() { return false; }
	public bool CopyRawNumberToClipboardIfCallingRuleFails() { return CopyRaw; }
}
