/*
 * Runs the check form as the application's main window.
 */
using System;
using System.Windows.Forms;

namespace ALVORIA.TI.TAPI2CallOut
{
  static class Program
  {
    [STAThread]
    static void Main()
    {
      Application.Run(new FrmTAPICheck());
    }
  }
}
