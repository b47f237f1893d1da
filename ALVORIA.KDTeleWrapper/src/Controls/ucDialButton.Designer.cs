namespace ALVORIA.KDTeleWrapper.Controls
{
    partial class ucDialButton
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// Required method for Designer support.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ucDialButton));
            this.cboDialer = new System.Windows.Forms.ComboBox();
            this.pnlButtonBackground = new System.Windows.Forms.Panel();
            this.pnlDisplayIcon = new System.Windows.Forms.Panel();
            this.lblCaption = new System.Windows.Forms.Label();
            this.pnlIcon = new System.Windows.Forms.Panel();
            this.pnlRegisteredPlugins = new System.Windows.Forms.Panel();
            this.pnlButtonBackground.SuspendLayout();
            this.pnlDisplayIcon.SuspendLayout();
            this.SuspendLayout();
            // 
            // cboDialer
            // 
            this.cboDialer.BackColor = System.Drawing.Color.FromArgb(207, 221, 244);
            this.cboDialer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cboDialer.DropDownWidth = 19;
            this.cboDialer.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.cboDialer.FormattingEnabled = true;
            this.cboDialer.Items.AddRange(new object[] {
            "Test",
            "Tes2"});
            this.cboDialer.Location = new System.Drawing.Point(0, 0);
            this.cboDialer.Margin = new System.Windows.Forms.Padding(0);
            this.cboDialer.Name = "cboDialer";
            this.cboDialer.Size = new System.Drawing.Size(102, 21);
            this.cboDialer.TabIndex = 1;
            this.cboDialer.Visible = false;
            this.cboDialer.SelectedIndexChanged += new System.EventHandler(this.cboDialer_SelectedIndexChanged);
            // 
            // pnlButtonBackground
            // 
            this.pnlButtonBackground.BackColor = System.Drawing.Color.Transparent;
            this.pnlButtonBackground.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlButtonBackground.BackgroundImage")));
            this.pnlButtonBackground.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pnlButtonBackground.Controls.Add(this.pnlDisplayIcon);
            this.pnlButtonBackground.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlButtonBackground.Location = new System.Drawing.Point(0, 0);
            this.pnlButtonBackground.Name = "pnlButtonBackground";
            this.pnlButtonBackground.Size = new System.Drawing.Size(102, 22);
            this.pnlButtonBackground.TabIndex = 2;
            // 
            // pnlDisplayIcon
            // 
            this.pnlDisplayIcon.Controls.Add(this.lblCaption);
            this.pnlDisplayIcon.Controls.Add(this.pnlIcon);
            this.pnlDisplayIcon.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pnlDisplayIcon.Location = new System.Drawing.Point(0, 0);
            this.pnlDisplayIcon.Name = "pnlDisplayIcon";
            this.pnlDisplayIcon.Size = new System.Drawing.Size(102, 22);
            this.pnlDisplayIcon.TabIndex = 0;
            // 
            // lblCaption
            // 
            this.lblCaption.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lblCaption.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCaption.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblCaption.Location = new System.Drawing.Point(32, 0);
            this.lblCaption.Name = "lblCaption";
            this.lblCaption.Size = new System.Drawing.Size(70, 22);
            this.lblCaption.TabIndex = 1;
            this.lblCaption.Text = "Dial";
            this.lblCaption.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.lblCaption.MouseLeave += new System.EventHandler(this.ctrlTileMouseLeave);
            this.lblCaption.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ctrlTileMouseMove);
            this.lblCaption.Click += new System.EventHandler(this.lblCaption_Click);
            // 
            // pnlIcon
            // 
            this.pnlIcon.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pnlIcon.BackgroundImage")));
            this.pnlIcon.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.pnlIcon.Dock = System.Windows.Forms.DockStyle.Left;
            this.pnlIcon.Location = new System.Drawing.Point(0, 0);
            this.pnlIcon.Name = "pnlIcon";
            this.pnlIcon.Size = new System.Drawing.Size(32, 22);
            this.pnlIcon.TabIndex = 0;
            this.pnlIcon.MouseLeave += new System.EventHandler(this.ctrlTileMouseLeave);
            this.pnlIcon.MouseMove += new System.Windows.Forms.MouseEventHandler(this.ctrlTileMouseMove);
            this.pnlIcon.Click += new System.EventHandler(this.pnlIcon_Click);
            // 
            // pnlRegisteredPlugins
            // 
            this.pnlRegisteredPlugins.BackColor = System.Drawing.Color.FromArgb(64, 119, 188);
            this.pnlRegisteredPlugins.Dock = System.Windows.Forms.DockStyle.Right;
            this.pnlRegisteredPlugins.Location = new System.Drawing.Point(102, 0);
            this.pnlRegisteredPlugins.Name = "pnlRegisteredPlugins";
            this.pnlRegisteredPlugins.Size = new System.Drawing.Size(0, 22);
            this.pnlRegisteredPlugins.TabIndex = 3;
            this.pnlRegisteredPlugins.Visible = false;
            // 
            // ucDialButton
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.FromArgb(64, 119, 188);
            this.Controls.Add(this.pnlRegisteredPlugins);
            this.Controls.Add(this.pnlButtonBackground);
            this.Controls.Add(this.cboDialer);
            this.Name = "ucDialButton";
            this.Size = new System.Drawing.Size(102, 22);
            this.Click += new System.EventHandler(this.ucDialButton_Click);
            this.pnlButtonBackground.ResumeLayout(false);
            this.pnlDisplayIcon.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.ComboBox cboDialer;
        private System.Windows.Forms.Panel pnlButtonBackground;
        private System.Windows.Forms.Panel pnlDisplayIcon;
        private System.Windows.Forms.Label lblCaption;
        private System.Windows.Forms.Panel pnlIcon;
        private System.Windows.Forms.Panel pnlRegisteredPlugins;
    }
}
