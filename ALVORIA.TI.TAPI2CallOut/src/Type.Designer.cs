namespace ALVORIA.TI.TAPI2CallOut
{
  /// <summary>
  /// A strongly-typed resource class, for looking up localized strings, etc.
  /// </summary>
  [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "2.0.0.0")]
  [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
  internal class Type
  {
    private static global::System.Resources.ResourceManager resourceMan;

    private static global::System.Globalization.CultureInfo resourceCulture;

    internal Type()
    {
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Resources.ResourceManager ResourceManager
    {
      get
      {
        if (object.ReferenceEquals(resourceMan, null))
        {
          global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("ALVORIA.TI.TAPI2CallOut.Type", typeof(Type).Assembly);
          resourceMan = temp;
        }
        return resourceMan;
      }
    }

    [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
    internal static global::System.Globalization.CultureInfo Culture
    {
      get { return resourceCulture; }
      set { resourceCulture = value; }
    }

    internal static string link
    {
      get { return ResourceManager.GetString("link", resourceCulture); }
    }

    internal static global::System.Drawing.Bitmap logo
    {
      get
      {
        object obj = ResourceManager.GetObject("logo", resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
      }
    }

    internal static string registryroot
    {
      get { return ResourceManager.GetString("registryroot", resourceCulture); }
    }

    internal static string toolbar
    {
      get { return ResourceManager.GetString("toolbar", resourceCulture); }
    }

    internal static global::System.Drawing.Bitmap trialpicture
    {
      get
      {
        object obj = ResourceManager.GetObject("trialpicture", resourceCulture);
        return ((global::System.Drawing.Bitmap)(obj));
      }
    }

    internal static string VersionInfo
    {
      get { return ResourceManager.GetString("VersionInfo", resourceCulture); }
    }
  }
}
