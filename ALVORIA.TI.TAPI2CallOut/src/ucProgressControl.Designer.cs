namespace ALVORIA.TI.TAPI2CallOut
{
  partial class ucProgressControl
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Component Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.pnlSteps = new System.Windows.Forms.Panel();
      this.SuspendLayout();
      // 
      // pnlSteps
      // 
      this.pnlSteps.AutoScroll = true;
      this.pnlSteps.AutoScrollMinSize = new System.Drawing.Size(0, 40);
      this.pnlSteps.Dock = System.Windows.Forms.DockStyle.Top;
      this.pnlSteps.Location = new System.Drawing.Point(0, 0);
      this.pnlSteps.Name = "pnlSteps";
      this.pnlSteps.Size = new System.Drawing.Size(777, 40);
      this.pnlSteps.TabIndex = 0;
      // 
      // ucProgressControl
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.AutoScroll = true;
      this.BackColor = System.Drawing.Color.Transparent;
      this.Controls.Add(this.pnlSteps);
      this.Name = "ucProgressControl";
      this.Size = new System.Drawing.Size(777, 44);
      this.ResumeLayout(false);
    }

    #endregion

    private System.Windows.Forms.Panel pnlSteps;
  }
}
