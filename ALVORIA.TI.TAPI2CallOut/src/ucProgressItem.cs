using System.Windows.Forms;

namespace ALVORIA.TI.TAPI2CallOut
{
  /// <summary>
  /// One step of a ucProgressControl: its index and the text it is given.
  /// </summary>
  public class ucProgressItem : Label
  {
    public int Index { get; set; }
  }
}
