/*
 * Reads strings, images and icons from the "ALVORIA.TI.TAPI2CallOut.Type" resource set, or loads
 * an icon straight from the assembly's embedded manifest resources by name.
 */
using System;
using System.Resources;
using System.Reflection;
using System.Drawing;

namespace ALVORIA.TI.TAPI2CallOut.Controller
{
  public class RessourceController
  {
    /// <summary>
    /// Uses the same resource base name as the generated Type class, so both see the same resource
    /// entries.
    /// </summary>
    internal static ResourceManager rm = new ResourceManager("ALVORIA.TI.TAPI2CallOut.Type", Assembly.GetExecutingAssembly());
    public static string GetRessourceString(string strName)
    {
      return rm.GetString(strName);
    }

    public static Image GetRessourceImage(string strName)
    {
      // A resource that is missing comes back as null; one of another type throws
      // InvalidCastException.
      return (Image)rm.GetObject(strName);
    }

    public static Icon GetRessourceIcon(string strName)
    {
      return (Icon)rm.GetObject(strName);
    }

    public static Icon GetEmbeddedIcon(string inName)
    {
      string[] embeddedFiles = Assembly.GetExecutingAssembly().GetManifestResourceNames();
      bool found = false;
      string reqName = inName;
      // Matches ignoring case: inName "phone.ico" finds a manifest entry such as
      // "ALVORIA.TI.TAPI2CallOut.Phone.ico", and the exact stored name is then used to open the
      // stream.
      for (int i = 0; i < embeddedFiles.Length; i++)
        if (embeddedFiles[i].ToUpper() == ("ALVORIA.TI.TAPI2CallOut."+inName).ToUpper())
        {
          found = true;
          reqName = embeddedFiles[i];
          break;
        }
      if (!found) return null;
      // Loads the 16×16 image from the icon resource.
      return new Icon(Assembly.GetExecutingAssembly().GetManifestResourceStream(reqName), 16, 16);
    }
  }
}
