namespace ALVORIA.KDTeleWrapper.SetupControl
{
    partial class ucTapiSelector
    {
        #region Component Designer generated code

        private void InitializeComponent()
        {
            this.gbOtherSettings = new System.Windows.Forms.GroupBox();
            this.cbEnable = new System.Windows.Forms.CheckBox();
            this.cbDefault = new System.Windows.Forms.CheckBox();
            this.btTest = new System.Windows.Forms.Button();
            this.tbRemoveAreaCode = new System.Windows.Forms.TextBox();
            this.lblAreaCode = new System.Windows.Forms.Label();
            this.tbExtension = new System.Windows.Forms.TextBox();
            this.lblExtension = new System.Windows.Forms.Label();
            this.tbRemoveCountryCode = new System.Windows.Forms.TextBox();
            this.lblCountryCode = new System.Windows.Forms.Label();
            this.tbLocalLoopNbr = new System.Windows.Forms.TextBox();
            this.lblLocalLoop = new System.Windows.Forms.Label();
            this.gbLineList = new System.Windows.Forms.GroupBox();
            this.lvLines = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.gbOtherSettings.SuspendLayout();
            this.gbLineList.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbOtherSettings
            // 
            this.gbOtherSettings.Controls.Add(this.cbEnable);
            this.gbOtherSettings.Controls.Add(this.cbDefault);
            this.gbOtherSettings.Controls.Add(this.btTest);
            this.gbOtherSettings.Controls.Add(this.tbRemoveAreaCode);
            this.gbOtherSettings.Controls.Add(this.lblAreaCode);
            this.gbOtherSettings.Controls.Add(this.tbExtension);
            this.gbOtherSettings.Controls.Add(this.lblExtension);
            this.gbOtherSettings.Controls.Add(this.tbRemoveCountryCode);
            this.gbOtherSettings.Controls.Add(this.lblCountryCode);
            this.gbOtherSettings.Controls.Add(this.tbLocalLoopNbr);
            this.gbOtherSettings.Controls.Add(this.lblLocalLoop);
            this.gbOtherSettings.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gbOtherSettings.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gbOtherSettings.Location = new System.Drawing.Point(175, 3);
            this.gbOtherSettings.Name = "gbOtherSettings";
            this.gbOtherSettings.Size = new System.Drawing.Size(312, 290);
            this.gbOtherSettings.TabIndex = 4;
            this.gbOtherSettings.TabStop = false;
            this.gbOtherSettings.Text = "Other settings";
            // 
            // cbEnable
            // 
            this.cbEnable.AutoSize = true;
            this.cbEnable.Checked = true;
            this.cbEnable.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbEnable.Location = new System.Drawing.Point(22, 172);
            this.cbEnable.Name = "cbEnable";
            this.cbEnable.Size = new System.Drawing.Size(210, 17);
            this.cbEnable.TabIndex = 22;
            this.cbEnable.Text = "Enable the plugin at systemstart";
            this.cbEnable.UseVisualStyleBackColor = true;
            this.cbEnable.CheckedChanged += new System.EventHandler(this.cbEnable_CheckedChanged);
            // 
            // cbDefault
            // 
            this.cbDefault.AutoSize = true;
            this.cbDefault.Checked = true;
            this.cbDefault.CheckState = System.Windows.Forms.CheckState.Checked;
            this.cbDefault.Location = new System.Drawing.Point(22, 206);
            this.cbDefault.Name = "cbDefault";
            this.cbDefault.Size = new System.Drawing.Size(217, 17);
            this.cbDefault.TabIndex = 21;
            this.cbDefault.Text = "Select this plugin as defaultplugin";
            this.cbDefault.UseVisualStyleBackColor = true;
            this.cbDefault.CheckedChanged += new System.EventHandler(this.cbDefault_CheckedChanged);
            // 
            // btTest
            // 
            this.btTest.BackColor = System.Drawing.SystemColors.Control;
            this.btTest.Location = new System.Drawing.Point(191, 254);
            this.btTest.Name = "btTest";
            this.btTest.Size = new System.Drawing.Size(112, 23);
            this.btTest.TabIndex = 20;
            this.btTest.Text = "&Test";
            this.btTest.UseVisualStyleBackColor = false;
            this.btTest.Click += new System.EventHandler(this.btTest_Click);
            // 
            // tbRemoveAreaCode
            // 
            this.tbRemoveAreaCode.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbRemoveAreaCode.Location = new System.Drawing.Point(233, 80);
            this.tbRemoveAreaCode.Name = "tbRemoveAreaCode";
            this.tbRemoveAreaCode.ReadOnly = true;
            this.tbRemoveAreaCode.Size = new System.Drawing.Size(69, 21);
            this.tbRemoveAreaCode.TabIndex = 18;
            // 
            // lblAreaCode
            // 
            this.lblAreaCode.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblAreaCode.Location = new System.Drawing.Point(19, 80);
            this.lblAreaCode.Name = "lblAreaCode";
            this.lblAreaCode.Size = new System.Drawing.Size(205, 16);
            this.lblAreaCode.TabIndex = 17;
            this.lblAreaCode.Text = "Remove this Area-Code:";
            // 
            // tbExtension
            // 
            this.tbExtension.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbExtension.Location = new System.Drawing.Point(233, 104);
            this.tbExtension.Name = "tbExtension";
            this.tbExtension.Size = new System.Drawing.Size(69, 21);
            this.tbExtension.TabIndex = 16;
            // 
            // lblExtension
            // 
            this.lblExtension.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblExtension.Location = new System.Drawing.Point(19, 104);
            this.lblExtension.Name = "lblExtension";
            this.lblExtension.Size = new System.Drawing.Size(196, 16);
            this.lblExtension.TabIndex = 15;
            this.lblExtension.Text = "Extension (your Number):";
            // 
            // tbRemoveCountryCode
            // 
            this.tbRemoveCountryCode.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbRemoveCountryCode.Location = new System.Drawing.Point(233, 56);
            this.tbRemoveCountryCode.Name = "tbRemoveCountryCode";
            this.tbRemoveCountryCode.ReadOnly = true;
            this.tbRemoveCountryCode.Size = new System.Drawing.Size(69, 21);
            this.tbRemoveCountryCode.TabIndex = 14;
            // 
            // lblCountryCode
            // 
            this.lblCountryCode.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblCountryCode.Location = new System.Drawing.Point(19, 56);
            this.lblCountryCode.Name = "lblCountryCode";
            this.lblCountryCode.Size = new System.Drawing.Size(205, 16);
            this.lblCountryCode.TabIndex = 13;
            this.lblCountryCode.Text = "Remove this Country-Code:";
            // 
            // tbLocalLoopNbr
            // 
            this.tbLocalLoopNbr.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tbLocalLoopNbr.Location = new System.Drawing.Point(233, 32);
            this.tbLocalLoopNbr.Name = "tbLocalLoopNbr";
            this.tbLocalLoopNbr.ReadOnly = true;
            this.tbLocalLoopNbr.Size = new System.Drawing.Size(69, 21);
            this.tbLocalLoopNbr.TabIndex = 12;
            // 
            // lblLocalLoop
            // 
            this.lblLocalLoop.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblLocalLoop.Location = new System.Drawing.Point(19, 32);
            this.lblLocalLoop.Name = "lblLocalLoop";
            this.lblLocalLoop.Size = new System.Drawing.Size(168, 16);
            this.lblLocalLoop.TabIndex = 11;
            this.lblLocalLoop.Text = "Local Loop Number:";
            // 
            // gbLineList
            // 
            this.gbLineList.Controls.Add(this.lvLines);
            this.gbLineList.Dock = System.Windows.Forms.DockStyle.Left;
            this.gbLineList.Font = new System.Drawing.Font("Verdana", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.gbLineList.Location = new System.Drawing.Point(3, 3);
            this.gbLineList.Name = "gbLineList";
            this.gbLineList.Padding = new System.Windows.Forms.Padding(8);
            this.gbLineList.Size = new System.Drawing.Size(172, 290);
            this.gbLineList.TabIndex = 3;
            this.gbLineList.TabStop = false;
            this.gbLineList.Text = "Select a Line";
            // 
            // lvLines
            // 
            this.lvLines.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1});
            this.lvLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lvLines.HideSelection = false;
            this.lvLines.Location = new System.Drawing.Point(8, 22);
            this.lvLines.MultiSelect = false;
            this.lvLines.Name = "lvLines";
            this.lvLines.Size = new System.Drawing.Size(156, 260);
            this.lvLines.Sorting = System.Windows.Forms.SortOrder.Ascending;
            this.lvLines.TabIndex = 0;
            this.lvLines.UseCompatibleStateImageBehavior = false;
            this.lvLines.View = System.Windows.Forms.View.Details;
            this.lvLines.SelectedIndexChanged += new System.EventHandler(this.lvLines_SelectedIndexChanged);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Linename";
            this.columnHeader1.Width = 188;
            // 
            // ucTapiSelector
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.Controls.Add(this.gbOtherSettings);
            this.Controls.Add(this.gbLineList);
            this.Font = new System.Drawing.Font("Verdana", 8.25F);
            this.Name = "ucTapiSelector";
            this.Padding = new System.Windows.Forms.Padding(3);
            this.Size = new System.Drawing.Size(490, 296);
            this.gbOtherSettings.ResumeLayout(false);
            this.gbOtherSettings.PerformLayout();
            this.gbLineList.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.GroupBox gbOtherSettings;
        private System.Windows.Forms.CheckBox cbEnable;
        private System.Windows.Forms.CheckBox cbDefault;
        private System.Windows.Forms.Button btTest;
        private System.Windows.Forms.TextBox tbRemoveAreaCode;
        private System.Windows.Forms.Label lblAreaCode;
        private System.Windows.Forms.TextBox tbExtension;
        private System.Windows.Forms.Label lblExtension;
        private System.Windows.Forms.TextBox tbRemoveCountryCode;
        private System.Windows.Forms.Label lblCountryCode;
        private System.Windows.Forms.TextBox tbLocalLoopNbr;
        private System.Windows.Forms.Label lblLocalLoop;
        private System.Windows.Forms.GroupBox gbLineList;
        private System.Windows.Forms.ListView lvLines;
        private System.Windows.Forms.ColumnHeader columnHeader1;
    }
}
