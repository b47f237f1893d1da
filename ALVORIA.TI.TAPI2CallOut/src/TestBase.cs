/*
 * Base type whose virtual members do nothing: the getters return empty text or null, and the
 * setters and UpdateCallInfo ignore their input until a subclass overrides them.
 */
using System.Windows.Forms;

namespace ALVORIA.TI.TAPI2CallOut
{
  public class TestBase
  {
    public TestBase()
    {
    }
    public virtual string CallNumber
    {
      get { return string.Empty; }
      set { }
    }

    public virtual string LineName
    {
      get { return string.Empty; }
      set { }
    }

    public virtual TextBox IncomingReport
    {
      get { return null; }
      set { }
    }

    public virtual void UpdateCallInfo()
    {
    }
  }
}
