namespace NetworkManager
{
    partial class NetworkPage
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_kMainPanel = new DevExpress.XtraEditors.PanelControl();
            this.m_kInfoPanel = new DevExpress.XtraEditors.PanelControl();
            this.m_kAPListButton = new DevExpress.XtraEditors.SimpleButton();
            this.m_kBwcEnabled = new DevExpress.XtraEditors.CheckEdit();
            this.m_kApplyButton = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.m_kTestAp = new DevExpress.XtraEditors.SimpleButton();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.m_kDownloadSpeed = new DevExpress.XtraEditors.TextEdit();
            this.m_kUploadSpeed = new DevExpress.XtraEditors.TextEdit();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.m_kTimer = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.m_kMainPanel)).BeginInit();
            this.m_kMainPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_kInfoPanel)).BeginInit();
            this.m_kInfoPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_kBwcEnabled.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_kDownloadSpeed.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_kUploadSpeed.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // m_kMainPanel
            // 
            this.m_kMainPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_kMainPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_kMainPanel.Controls.Add(this.m_kInfoPanel);
            this.m_kMainPanel.Location = new System.Drawing.Point(12, 12);
            this.m_kMainPanel.Name = "m_kMainPanel";
            this.m_kMainPanel.Size = new System.Drawing.Size(960, 537);
            this.m_kMainPanel.TabIndex = 2;
            this.m_kMainPanel.Resize += new System.EventHandler(this.OnPanelResize);
            // 
            // m_kInfoPanel
            // 
            this.m_kInfoPanel.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.m_kInfoPanel.Controls.Add(this.m_kAPListButton);
            this.m_kInfoPanel.Controls.Add(this.m_kBwcEnabled);
            this.m_kInfoPanel.Controls.Add(this.m_kApplyButton);
            this.m_kInfoPanel.Controls.Add(this.labelControl7);
            this.m_kInfoPanel.Controls.Add(this.labelControl5);
            this.m_kInfoPanel.Controls.Add(this.m_kTestAp);
            this.m_kInfoPanel.Controls.Add(this.labelControl4);
            this.m_kInfoPanel.Controls.Add(this.m_kDownloadSpeed);
            this.m_kInfoPanel.Controls.Add(this.m_kUploadSpeed);
            this.m_kInfoPanel.Controls.Add(this.labelControl3);
            this.m_kInfoPanel.Controls.Add(this.labelControl2);
            this.m_kInfoPanel.Location = new System.Drawing.Point(162, 114);
            this.m_kInfoPanel.Name = "m_kInfoPanel";
            this.m_kInfoPanel.Size = new System.Drawing.Size(636, 309);
            this.m_kInfoPanel.TabIndex = 13;
            // 
            // m_kAPListButton
            // 
            this.m_kAPListButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_kAPListButton.Appearance.Font = new System.Drawing.Font("Century Gothic", 11F);
            this.m_kAPListButton.Appearance.Options.UseFont = true;
            this.m_kAPListButton.Location = new System.Drawing.Point(212, 257);
            this.m_kAPListButton.Name = "m_kAPListButton";
            this.m_kAPListButton.Size = new System.Drawing.Size(209, 28);
            this.m_kAPListButton.TabIndex = 17;
            this.m_kAPListButton.Text = "Access Point List";
            this.m_kAPListButton.Click += new System.EventHandler(this.OnShowAPs);
            // 
            // m_kBwcEnabled
            // 
            this.m_kBwcEnabled.Location = new System.Drawing.Point(182, 148);
            this.m_kBwcEnabled.Name = "m_kBwcEnabled";
            this.m_kBwcEnabled.Properties.Appearance.Font = new System.Drawing.Font("Century Gothic", 12F);
            this.m_kBwcEnabled.Properties.Appearance.Options.UseFont = true;
            this.m_kBwcEnabled.Properties.Caption = "Enable Bandwidth Control";
            this.m_kBwcEnabled.Size = new System.Drawing.Size(336, 26);
            this.m_kBwcEnabled.TabIndex = 14;
            this.m_kBwcEnabled.Click += new System.EventHandler(this.OnEnableBWC);
            // 
            // m_kApplyButton
            // 
            this.m_kApplyButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_kApplyButton.Appearance.Font = new System.Drawing.Font("Century Gothic", 11F);
            this.m_kApplyButton.Appearance.Options.UseFont = true;
            this.m_kApplyButton.Location = new System.Drawing.Point(180, 189);
            this.m_kApplyButton.Name = "m_kApplyButton";
            this.m_kApplyButton.Size = new System.Drawing.Size(277, 28);
            this.m_kApplyButton.TabIndex = 13;
            this.m_kApplyButton.Text = "Apply Changes";
            this.m_kApplyButton.Click += new System.EventHandler(this.OnApplyChanges);
            // 
            // labelControl7
            // 
            this.labelControl7.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl7.Appearance.Font = new System.Drawing.Font("Century Gothic", 20F);
            this.labelControl7.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.labelControl7.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl7.Location = new System.Drawing.Point(3, 14);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(626, 33);
            this.labelControl7.TabIndex = 6;
            this.labelControl7.Text = "Internet Provider Speed:";
            // 
            // labelControl5
            // 
            this.labelControl5.Appearance.Font = new System.Drawing.Font("Century Gothic", 12F);
            this.labelControl5.Appearance.ForeColor = System.Drawing.Color.White;
            this.labelControl5.Location = new System.Drawing.Point(362, 117);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(122, 21);
            this.labelControl5.TabIndex = 12;
            this.labelControl5.Text = "Megabits (Mbs)";
            // 
            // m_kTestAp
            // 
            this.m_kTestAp.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_kTestAp.Appearance.Font = new System.Drawing.Font("Century Gothic", 11F);
            this.m_kTestAp.Appearance.Options.UseFont = true;
            this.m_kTestAp.Location = new System.Drawing.Point(180, 223);
            this.m_kTestAp.Name = "m_kTestAp";
            this.m_kTestAp.Size = new System.Drawing.Size(277, 28);
            this.m_kTestAp.TabIndex = 2;
            this.m_kTestAp.Text = "TEST NETWORK SPEED";
            this.m_kTestAp.Click += new System.EventHandler(this.OnSpeedTest);
            // 
            // labelControl4
            // 
            this.labelControl4.Appearance.Font = new System.Drawing.Font("Century Gothic", 12F);
            this.labelControl4.Appearance.ForeColor = System.Drawing.Color.White;
            this.labelControl4.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.labelControl4.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl4.Location = new System.Drawing.Point(0, 71);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(261, 21);
            this.labelControl4.TabIndex = 7;
            this.labelControl4.Text = "Upload Speed:";
            // 
            // m_kDownloadSpeed
            // 
            this.m_kDownloadSpeed.EditValue = "10.00";
            this.m_kDownloadSpeed.Location = new System.Drawing.Point(267, 114);
            this.m_kDownloadSpeed.Name = "m_kDownloadSpeed";
            this.m_kDownloadSpeed.Properties.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(61)))), ((int)(((byte)(61)))), ((int)(((byte)(61)))));
            this.m_kDownloadSpeed.Properties.Appearance.Font = new System.Drawing.Font("Century Gothic", 12F);
            this.m_kDownloadSpeed.Properties.Appearance.ForeColor = System.Drawing.Color.White;
            this.m_kDownloadSpeed.Properties.Appearance.Options.UseBackColor = true;
            this.m_kDownloadSpeed.Properties.Appearance.Options.UseFont = true;
            this.m_kDownloadSpeed.Properties.Appearance.Options.UseForeColor = true;
            this.m_kDownloadSpeed.Properties.Mask.BeepOnError = true;
            this.m_kDownloadSpeed.Properties.Mask.EditMask = "n";
            this.m_kDownloadSpeed.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.m_kDownloadSpeed.Properties.MaxLength = 7;
            this.m_kDownloadSpeed.Size = new System.Drawing.Size(88, 28);
            this.m_kDownloadSpeed.TabIndex = 11;
            this.m_kDownloadSpeed.ToolTip = "Enter the Download Limit value in Megabits";
            this.m_kDownloadSpeed.ToolTipIconType = DevExpress.Utils.ToolTipIconType.Hand;
            this.m_kDownloadSpeed.Modified += new System.EventHandler(this.OnDownloadChange);
            // 
            // m_kUploadSpeed
            // 
            this.m_kUploadSpeed.EditValue = "5.00";
            this.m_kUploadSpeed.Location = new System.Drawing.Point(267, 68);
            this.m_kUploadSpeed.Name = "m_kUploadSpeed";
            this.m_kUploadSpeed.Properties.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(61)))), ((int)(((byte)(61)))), ((int)(((byte)(61)))));
            this.m_kUploadSpeed.Properties.Appearance.Font = new System.Drawing.Font("Century Gothic", 12F);
            this.m_kUploadSpeed.Properties.Appearance.ForeColor = System.Drawing.Color.White;
            this.m_kUploadSpeed.Properties.Appearance.Options.UseBackColor = true;
            this.m_kUploadSpeed.Properties.Appearance.Options.UseFont = true;
            this.m_kUploadSpeed.Properties.Appearance.Options.UseForeColor = true;
            this.m_kUploadSpeed.Properties.Mask.BeepOnError = true;
            this.m_kUploadSpeed.Properties.Mask.EditMask = "n";
            this.m_kUploadSpeed.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.m_kUploadSpeed.Properties.MaxLength = 7;
            this.m_kUploadSpeed.Size = new System.Drawing.Size(88, 28);
            this.m_kUploadSpeed.TabIndex = 8;
            this.m_kUploadSpeed.ToolTip = "Enter the Upload Limit value in Megabits";
            this.m_kUploadSpeed.ToolTipIconType = DevExpress.Utils.ToolTipIconType.Hand;
            this.m_kUploadSpeed.Modified += new System.EventHandler(this.OnUploadChange);
            // 
            // labelControl3
            // 
            this.labelControl3.Appearance.Font = new System.Drawing.Font("Century Gothic", 12F);
            this.labelControl3.Appearance.ForeColor = System.Drawing.Color.White;
            this.labelControl3.Location = new System.Drawing.Point(362, 71);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(122, 21);
            this.labelControl3.TabIndex = 10;
            this.labelControl3.Text = "Megabits (Mbs)";
            // 
            // labelControl2
            // 
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Century Gothic", 12F);
            this.labelControl2.Appearance.ForeColor = System.Drawing.Color.White;
            this.labelControl2.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Far;
            this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl2.Location = new System.Drawing.Point(0, 117);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(261, 21);
            this.labelControl2.TabIndex = 9;
            this.labelControl2.Text = "Download Speed:";
            // 
            // m_kTimer
            // 
            this.m_kTimer.Enabled = true;
            this.m_kTimer.Interval = 1000;
            this.m_kTimer.Tick += new System.EventHandler(this.OnTick);
            // 
            // NetworkPage
            // 
            this.Appearance.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(51)))), ((int)(((byte)(51)))), ((int)(((byte)(51)))));
            this.Appearance.Font = new System.Drawing.Font("Century Gothic", 11F);
            this.Appearance.Options.UseBackColor = true;
            this.Appearance.Options.UseFont = true;
            this.AutoScaleDimensions = new System.Drawing.SizeF(9F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 562);
            this.Controls.Add(this.m_kMainPanel);
            this.LookAndFeel.SkinName = "Metropolis Dark";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "NetworkPage";
            this.Text = "Network Page";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnClosing);
            ((System.ComponentModel.ISupportInitialize)(this.m_kMainPanel)).EndInit();
            this.m_kMainPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.m_kInfoPanel)).EndInit();
            this.m_kInfoPanel.ResumeLayout(false);
            this.m_kInfoPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_kBwcEnabled.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_kDownloadSpeed.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_kUploadSpeed.Properties)).EndInit();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraEditors.PanelControl m_kMainPanel;
        private DevExpress.XtraEditors.SimpleButton m_kTestAp;
        private DevExpress.XtraEditors.LabelControl labelControl7;
        private DevExpress.XtraEditors.PanelControl m_kInfoPanel;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.TextEdit m_kDownloadSpeed;
        private DevExpress.XtraEditors.TextEdit m_kUploadSpeed;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.LabelControl labelControl2;
        private DevExpress.XtraEditors.SimpleButton m_kApplyButton;
        private DevExpress.XtraEditors.CheckEdit m_kBwcEnabled;
        private DevExpress.XtraEditors.SimpleButton m_kAPListButton;
        private System.Windows.Forms.Timer m_kTimer;
    }
}
