using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Drawing.Drawing2D;

namespace ALVORIA.TI.TAPI2CallOut
{
 /// <summary>
 /// Panel that paints a horizontal gradient from GradientStart to GradientEnd over its client area.
 /// </summary>
 public class gradientPanel : System.Windows.Forms.Panel
 {
  #region Members
  private Color gradientStart = Color.White;
  private Color gradientEnd = Color.White;

  private System.ComponentModel.IContainer components = null;
  #endregion
  #region Constructor
  public gradientPanel()
  {
   // This call is required by the Windows.Forms Designer.
   InitializeComponent();
  }

  public gradientPanel(System.ComponentModel.IContainer container)
  {
   container.Add(this);
   InitializeComponent();
  }
  #endregion
  #region Public Properties
  /// <summary>
  /// Setting a color does not invalidate the panel, so the new color appears only on the next
  /// repaint.
  /// </summary>
  public Color GradientEnd
  {
   get
   {
    return gradientEnd;
   }
   set
   {
    gradientEnd = value;
   }
  }
  public Color GradientStart
  {
   get
   {
    return gradientStart;
   }
   set
   {
    gradientStart = value;
   }
  }
  #endregion
  #region Control Overrides
  protected override void OnPaint(PaintEventArgs pe)
  {
   base.OnPaint(pe);

   // if colors the same then just color background
   // instead of gradient
   if(gradientStart.ToArgb() == gradientEnd.ToArgb())
    return;

   // Draw gradient
   using LinearGradientBrush br = new LinearGradientBrush(
    this.ClientRectangle, gradientStart,
    gradientEnd, 0f, false);

   pe.Graphics.FillRectangle(br, this.ClientRectangle);
  }

  protected override void OnResize(EventArgs eventargs)
  {
   base.OnResize (eventargs);
   // A repaint on resize is needed because the gradient is stretched across the whole client
   // rectangle.
   this.Invalidate();
  }
  #endregion
  #region Dispose
  protected override void Dispose( bool disposing )
  {
   if( disposing )
   {
    if (components != null)
    {
     components.Dispose();
    }
   }
   base.Dispose( disposing );
  }
  #region Component Designer generated code
  /// <summary>
  /// Required method for Designer support - do not modify
  /// the contents of this method with the code editor.
  /// </summary>
  private void InitializeComponent()
  {
   components = new System.ComponentModel.Container();
  }
  #endregion
  #endregion
 }
}
