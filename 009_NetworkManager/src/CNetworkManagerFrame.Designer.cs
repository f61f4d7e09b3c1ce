namespace NetworkManager
{
    partial class CNetworkManagerFrame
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

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            DevExpress.XtraEditors.TileItemElement tileItemElement5 = new DevExpress.XtraEditors.TileItemElement();
            DevExpress.XtraEditors.TileItemElement tileItemElement6 = new DevExpress.XtraEditors.TileItemElement();
            DevExpress.XtraEditors.TileItemElement tileItemElement7 = new DevExpress.XtraEditors.TileItemElement();
            DevExpress.XtraEditors.TileItemElement tileItemElement8 = new DevExpress.XtraEditors.TileItemElement();
            DevExpress.XtraEditors.TileItemFrame tileItemFrame1 = new DevExpress.XtraEditors.TileItemFrame();
            DevExpress.XtraEditors.TileItemElement tileItemElement9 = new DevExpress.XtraEditors.TileItemElement();
            DevExpress.XtraEditors.TileItemFrame tileItemFrame2 = new DevExpress.XtraEditors.TileItemFrame();
            DevExpress.XtraEditors.TileItemElement tileItemElement12 = new DevExpress.XtraEditors.TileItemElement();
            DevExpress.XtraEditors.TileItemElement tileItemElement11 = new DevExpress.XtraEditors.TileItemElement();
            DevExpress.XtraEditors.TileItemElement tileItemElement13 = new DevExpress.XtraEditors.TileItemElement();
            DevExpress.XtraEditors.TileItemFrame tileItemFrame3 = new DevExpress.XtraEditors.TileItemFrame();
            DevExpress.XtraEditors.TileItemElement tileItemElement10 = new DevExpress.XtraEditors.TileItemElement();
            DevExpress.XtraEditors.TileItemElement tileItemElement14 = new DevExpress.XtraEditors.TileItemElement();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(CNetworkManagerFrame));
            this.m_kDeviceGroup = new DevExpress.XtraEditors.TileGroup();
            this.m_kNetworkPageTile = new DevExpress.XtraEditors.TileItem();
            this.m_kWifiDisplayTile = new DevExpress.XtraEditors.TileItem();
            this.m_kPageGroup = new DevExpress.XtraEditors.TileGroup();
            this.m_kApplicationsTile = new DevExpress.XtraEditors.TileItem();
            this.m_kPerformanceTile = new DevExpress.XtraEditors.TileItem();
            this.m_kMainTilePanel = new DevExpress.XtraEditors.TileControl();
            this.m_kSystemPollTimer = new System.Windows.Forms.Timer(this.components);
            this.panelControl1 = new DevExpress.XtraEditors.PanelControl();
            this.m_kStreamBoostLogo = new System.Windows.Forms.PictureBox();
            this.m_kVersion = new System.Windows.Forms.Label();
            this.m_kServiceDisconnected = new System.Windows.Forms.PictureBox();
            this.m_kLogo = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).BeginInit();
            this.panelControl1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_kStreamBoostLogo)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_kServiceDisconnected)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_kLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // m_kDeviceGroup
            // 
            this.m_kDeviceGroup.Items.Add(this.m_kNetworkPageTile);
            this.m_kDeviceGroup.Items.Add(this.m_kWifiDisplayTile);
            this.m_kDeviceGroup.Name = "m_kDeviceGroup";
            this.m_kDeviceGroup.Text = null;
            // 
            // m_kNetworkPageTile
            // 
            this.m_kNetworkPageTile.AppearanceItem.Hovered.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(138)))), ((int)(((byte)(0)))));
            this.m_kNetworkPageTile.AppearanceItem.Hovered.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(0)))));
            this.m_kNetworkPageTile.AppearanceItem.Hovered.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(163)))), ((int)(((byte)(26)))));
            this.m_kNetworkPageTile.AppearanceItem.Hovered.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kNetworkPageTile.AppearanceItem.Hovered.Options.UseBackColor = true;
            this.m_kNetworkPageTile.AppearanceItem.Hovered.Options.UseBorderColor = true;
            this.m_kNetworkPageTile.AppearanceItem.Hovered.Options.UseFont = true;
            this.m_kNetworkPageTile.AppearanceItem.Normal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(138)))), ((int)(((byte)(0)))));
            this.m_kNetworkPageTile.AppearanceItem.Normal.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(0)))));
            this.m_kNetworkPageTile.AppearanceItem.Normal.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(163)))), ((int)(((byte)(26)))));
            this.m_kNetworkPageTile.AppearanceItem.Normal.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kNetworkPageTile.AppearanceItem.Normal.Options.UseBackColor = true;
            this.m_kNetworkPageTile.AppearanceItem.Normal.Options.UseBorderColor = true;
            this.m_kNetworkPageTile.AppearanceItem.Normal.Options.UseFont = true;
            this.m_kNetworkPageTile.AppearanceItem.Selected.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(138)))), ((int)(((byte)(0)))));
            this.m_kNetworkPageTile.AppearanceItem.Selected.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(0)))), ((int)(((byte)(166)))), ((int)(((byte)(0)))));
            this.m_kNetworkPageTile.AppearanceItem.Selected.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(26)))), ((int)(((byte)(163)))), ((int)(((byte)(26)))));
            this.m_kNetworkPageTile.AppearanceItem.Selected.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kNetworkPageTile.AppearanceItem.Selected.Options.UseBackColor = true;
            this.m_kNetworkPageTile.AppearanceItem.Selected.Options.UseBorderColor = true;
            this.m_kNetworkPageTile.AppearanceItem.Selected.Options.UseFont = true;
            tileItemElement5.Image = global::NetworkManager.Properties.Resources.Network_Small;
            tileItemElement5.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleCenter;
            tileItemElement5.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.NoScale;
            tileItemElement5.Text = "Network";
            this.m_kNetworkPageTile.Elements.Add(tileItemElement5);
            this.m_kNetworkPageTile.Id = 8;
            this.m_kNetworkPageTile.IsLarge = true;
            this.m_kNetworkPageTile.Name = "m_kNetworkPageTile";
            this.m_kNetworkPageTile.TextShowMode = DevExpress.XtraEditors.TileItemContentShowMode.Always;
            this.m_kNetworkPageTile.ItemClick += new DevExpress.XtraEditors.TileItemClickEventHandler(this.OnNetworkPage);
            // 
            // m_kWifiDisplayTile
            // 
            this.m_kWifiDisplayTile.AppearanceItem.Hovered.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kWifiDisplayTile.AppearanceItem.Hovered.Options.UseFont = true;
            this.m_kWifiDisplayTile.AppearanceItem.Normal.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kWifiDisplayTile.AppearanceItem.Normal.Options.UseFont = true;
            this.m_kWifiDisplayTile.AppearanceItem.Selected.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kWifiDisplayTile.AppearanceItem.Selected.Options.UseFont = true;
            tileItemElement6.Image = global::NetworkManager.Properties.Resources.Wireless_Device_copy;
            tileItemElement6.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleCenter;
            tileItemElement6.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.ZoomInside;
            tileItemElement6.Text = "WIFI DISPLAY";
            this.m_kWifiDisplayTile.Elements.Add(tileItemElement6);
            this.m_kWifiDisplayTile.Id = 9;
            this.m_kWifiDisplayTile.Name = "m_kWifiDisplayTile";
            this.m_kWifiDisplayTile.TextShowMode = DevExpress.XtraEditors.TileItemContentShowMode.Always;
            // 
            // m_kPageGroup
            // 
            this.m_kPageGroup.Items.Add(this.m_kApplicationsTile);
            this.m_kPageGroup.Items.Add(this.m_kPerformanceTile);
            this.m_kPageGroup.Name = "m_kPageGroup";
            this.m_kPageGroup.Text = null;
            // 
            // m_kApplicationsTile
            // 
            this.m_kApplicationsTile.AppearanceItem.Hovered.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(114)))), ((int)(((byte)(236)))));
            this.m_kApplicationsTile.AppearanceItem.Hovered.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(46)))), ((int)(((byte)(141)))), ((int)(((byte)(239)))));
            this.m_kApplicationsTile.AppearanceItem.Hovered.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(65)))), ((int)(((byte)(143)))), ((int)(((byte)(240)))));
            this.m_kApplicationsTile.AppearanceItem.Hovered.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kApplicationsTile.AppearanceItem.Hovered.Options.UseBackColor = true;
            this.m_kApplicationsTile.AppearanceItem.Hovered.Options.UseBorderColor = true;
            this.m_kApplicationsTile.AppearanceItem.Hovered.Options.UseFont = true;
            this.m_kApplicationsTile.AppearanceItem.Normal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(114)))), ((int)(((byte)(236)))));
            this.m_kApplicationsTile.AppearanceItem.Normal.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(46)))), ((int)(((byte)(141)))), ((int)(((byte)(239)))));
            this.m_kApplicationsTile.AppearanceItem.Normal.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(65)))), ((int)(((byte)(143)))), ((int)(((byte)(240)))));
            this.m_kApplicationsTile.AppearanceItem.Normal.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kApplicationsTile.AppearanceItem.Normal.Options.UseBackColor = true;
            this.m_kApplicationsTile.AppearanceItem.Normal.Options.UseBorderColor = true;
            this.m_kApplicationsTile.AppearanceItem.Normal.Options.UseFont = true;
            this.m_kApplicationsTile.AppearanceItem.Selected.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(38)))), ((int)(((byte)(114)))), ((int)(((byte)(236)))));
            this.m_kApplicationsTile.AppearanceItem.Selected.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(46)))), ((int)(((byte)(141)))), ((int)(((byte)(239)))));
            this.m_kApplicationsTile.AppearanceItem.Selected.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(65)))), ((int)(((byte)(143)))), ((int)(((byte)(240)))));
            this.m_kApplicationsTile.AppearanceItem.Selected.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kApplicationsTile.AppearanceItem.Selected.Options.UseBackColor = true;
            this.m_kApplicationsTile.AppearanceItem.Selected.Options.UseBorderColor = true;
            this.m_kApplicationsTile.AppearanceItem.Selected.Options.UseFont = true;
            this.m_kApplicationsTile.BackgroundImage = global::NetworkManager.Properties.Resources.NoConnection_Small;
            this.m_kApplicationsTile.BackgroundImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleCenter;
            tileItemElement7.Image = global::NetworkManager.Properties.Resources.Applications_Small;
            tileItemElement7.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.BottomRight;
            tileItemElement7.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.ZoomInside;
            tileItemElement7.Text = "Applications";
            this.m_kApplicationsTile.Elements.Add(tileItemElement7);
            this.m_kApplicationsTile.Id = 4;
            this.m_kApplicationsTile.IsLarge = true;
            this.m_kApplicationsTile.Name = "m_kApplicationsTile";
            this.m_kApplicationsTile.TextShowMode = DevExpress.XtraEditors.TileItemContentShowMode.Always;
            this.m_kApplicationsTile.ItemClick += new DevExpress.XtraEditors.TileItemClickEventHandler(this.OnApplications);
            // 
            // m_kPerformanceTile
            // 
            this.m_kPerformanceTile.AppearanceItem.Hovered.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(51)))), ((int)(((byte)(171)))));
            this.m_kPerformanceTile.AppearanceItem.Hovered.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(62)))), ((int)(((byte)(191)))));
            this.m_kPerformanceTile.AppearanceItem.Hovered.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(108)))), ((int)(((byte)(77)))), ((int)(((byte)(189)))));
            this.m_kPerformanceTile.AppearanceItem.Hovered.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kPerformanceTile.AppearanceItem.Hovered.Options.UseBackColor = true;
            this.m_kPerformanceTile.AppearanceItem.Hovered.Options.UseBorderColor = true;
            this.m_kPerformanceTile.AppearanceItem.Hovered.Options.UseFont = true;
            this.m_kPerformanceTile.AppearanceItem.Normal.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(51)))), ((int)(((byte)(171)))));
            this.m_kPerformanceTile.AppearanceItem.Normal.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(62)))), ((int)(((byte)(191)))));
            this.m_kPerformanceTile.AppearanceItem.Normal.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(108)))), ((int)(((byte)(77)))), ((int)(((byte)(189)))));
            this.m_kPerformanceTile.AppearanceItem.Normal.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kPerformanceTile.AppearanceItem.Normal.Options.UseBackColor = true;
            this.m_kPerformanceTile.AppearanceItem.Normal.Options.UseBorderColor = true;
            this.m_kPerformanceTile.AppearanceItem.Normal.Options.UseFont = true;
            this.m_kPerformanceTile.AppearanceItem.Selected.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(81)))), ((int)(((byte)(51)))), ((int)(((byte)(171)))));
            this.m_kPerformanceTile.AppearanceItem.Selected.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(100)))), ((int)(((byte)(62)))), ((int)(((byte)(191)))));
            this.m_kPerformanceTile.AppearanceItem.Selected.BorderColor = System.Drawing.Color.FromArgb(((int)(((byte)(108)))), ((int)(((byte)(77)))), ((int)(((byte)(189)))));
            this.m_kPerformanceTile.AppearanceItem.Selected.Font = new System.Drawing.Font("Century Gothic", 10F);
            this.m_kPerformanceTile.AppearanceItem.Selected.Options.UseBackColor = true;
            this.m_kPerformanceTile.AppearanceItem.Selected.Options.UseBorderColor = true;
            this.m_kPerformanceTile.AppearanceItem.Selected.Options.UseFont = true;
            this.m_kPerformanceTile.ContentAnimation = DevExpress.XtraEditors.TileItemContentAnimationType.Fade;
            tileItemElement8.Image = global::NetworkManager.Properties.Resources.Performance_Small;
            tileItemElement8.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.BottomRight;
            tileItemElement8.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.ZoomInside;
            tileItemElement8.Text = "Performance";
            this.m_kPerformanceTile.Elements.Add(tileItemElement8);
            tileItemFrame1.AnimateBackgroundImage = false;
            tileItemFrame1.AnimateImage = false;
            tileItemElement9.AnimateTransition = DevExpress.Utils.DefaultBoolean.False;
            tileItemElement9.Image = global::NetworkManager.Properties.Resources.Performance_Small;
            tileItemElement9.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.BottomRight;
            tileItemElement9.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.ZoomInside;
            tileItemElement9.Text = "Performance";
            tileItemElement9.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopLeft;
            tileItemFrame1.Elements.Add(tileItemElement9);
            tileItemFrame1.Image = global::NetworkManager.Properties.Resources.Performance_Small;
            tileItemFrame2.AnimateBackgroundImage = false;
            tileItemFrame2.AnimateImage = false;
            tileItemElement12.AnimateTransition = DevExpress.Utils.DefaultBoolean.False;
            tileItemElement12.Image = global::NetworkManager.Properties.Resources.Performance_Small;
            tileItemElement12.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.BottomRight;
            tileItemElement12.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.ZoomInside;
            tileItemElement12.Text = "Performance";
            tileItemElement12.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopLeft;
            tileItemElement11.AnimateTransition = DevExpress.Utils.DefaultBoolean.True;
            tileItemElement11.Text = "1. Chrome\n2. Explorer\n3. Bit Torrent\n4. World of Warcraft\n5. Cute FTP";
            tileItemElement11.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.BottomLeft;
            tileItemElement13.AnimateTransition = DevExpress.Utils.DefaultBoolean.True;
            tileItemElement13.Text = " (Top 5 Apps)";
            tileItemElement13.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopRight;
            tileItemFrame2.Elements.Add(tileItemElement12);
            tileItemFrame2.Elements.Add(tileItemElement11);
            tileItemFrame2.Elements.Add(tileItemElement13);
            tileItemFrame2.Image = global::NetworkManager.Properties.Resources.Performance_Small;
            tileItemFrame3.AnimateBackgroundImage = false;
            tileItemFrame3.AnimateImage = false;
            tileItemElement10.AnimateTransition = DevExpress.Utils.DefaultBoolean.False;
            tileItemElement10.Image = global::NetworkManager.Properties.Resources.Performance_Small;
            tileItemElement10.ImageAlignment = DevExpress.XtraEditors.TileItemContentAlignment.BottomRight;
            tileItemElement10.ImageScaleMode = DevExpress.XtraEditors.TileItemImageScaleMode.ZoomInside;
            tileItemElement10.Text = "Performance";
            tileItemElement10.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.TopLeft;
            tileItemElement14.Text = "Total Download: 5.0 MB\nTotal Upload: 1.0 MB";
            tileItemElement14.TextAlignment = DevExpress.XtraEditors.TileItemContentAlignment.MiddleLeft;
            tileItemFrame3.Elements.Add(tileItemElement10);
            tileItemFrame3.Elements.Add(tileItemElement14);
            tileItemFrame3.Image = global::NetworkManager.Properties.Resources.Performance_Small;
            this.m_kPerformanceTile.Frames.AddRange(new DevExpress.XtraEditors.TileItemFrame[] {
            tileItemFrame1,
            tileItemFrame2,
            tileItemFrame3});
            this.m_kPerformanceTile.Id = 5;
            this.m_kPerformanceTile.IsLarge = true;
            this.m_kPerformanceTile.Name = "m_kPerformanceTile";
            this.m_kPerformanceTile.TextShowMode = DevExpress.XtraEditors.TileItemContentShowMode.Always;
            this.m_kPerformanceTile.ItemClick += new DevExpress.XtraEditors.TileItemClickEventHandler(this.OnPerformance);
            // 
            // m_kMainTilePanel
            // 
            this.m_kMainTilePanel.AllowDrag = false;
            this.m_kMainTilePanel.AllowItemHover = true;
            this.m_kMainTilePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.m_kMainTilePanel.AppearanceText.Font = new System.Drawing.Font("Century Gothic", 8.25F);
            this.m_kMainTilePanel.AppearanceText.Options.UseFont = true;
            this.m_kMainTilePanel.Groups.Add(this.m_kPageGroup);
            this.m_kMainTilePanel.Groups.Add(this.m_kDeviceGroup);
            this.m_kMainTilePanel.Location = new System.Drawing.Point(39, 31);
            this.m_kMainTilePanel.MaxId = 10;
            this.m_kMainTilePanel.Name = "m_kMainTilePanel";
            this.m_kMainTilePanel.ScrollMode = DevExpress.XtraEditors.TileControlScrollMode.ScrollButtons;
            this.m_kMainTilePanel.Size = new System.Drawing.Size(903, 420);
            this.m_kMainTilePanel.TabIndex = 0;
            this.m_kMainTilePanel.Text = "Killer Network Manager";
            // 
            // m_kSystemPollTimer
            // 
            this.m_kSystemPollTimer.Enabled = true;
            this.m_kSystemPollTimer.Interval = 250;
            this.m_kSystemPollTimer.Tick += new System.EventHandler(this.OnTick);
            // 
            // panelControl1
            // 
            this.panelControl1.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.panelControl1.Controls.Add(this.m_kStreamBoostLogo);
            this.panelControl1.Controls.Add(this.m_kVersion);
            this.panelControl1.Controls.Add(this.m_kServiceDisconnected);
            this.panelControl1.Controls.Add(this.m_kLogo);
            this.panelControl1.Controls.Add(this.m_kMainTilePanel);
            this.panelControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panelControl1.Location = new System.Drawing.Point(0, 0);
            this.panelControl1.Name = "panelControl1";
            this.panelControl1.Size = new System.Drawing.Size(984, 562);
            this.panelControl1.TabIndex = 1;
            // 
            // m_kStreamBoostLogo
            // 
            this.m_kStreamBoostLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_kStreamBoostLogo.Image = global::NetworkManager.Properties.Resources.StreamboostLogo;
            this.m_kStreamBoostLogo.InitialImage = null;
            this.m_kStreamBoostLogo.Location = new System.Drawing.Point(245, 534);
            this.m_kStreamBoostLogo.Name = "m_kStreamBoostLogo";
            this.m_kStreamBoostLogo.Size = new System.Drawing.Size(239, 16);
            this.m_kStreamBoostLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.m_kStreamBoostLogo.TabIndex = 5;
            this.m_kStreamBoostLogo.TabStop = false;
            this.m_kStreamBoostLogo.Visible = false;
            // 
            // m_kVersion
            // 
            this.m_kVersion.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_kVersion.AutoSize = true;
            this.m_kVersion.Font = new System.Drawing.Font("Tahoma", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.m_kVersion.ForeColor = System.Drawing.Color.Gray;
            this.m_kVersion.Location = new System.Drawing.Point(758, 534);
            this.m_kVersion.Name = "m_kVersion";
            this.m_kVersion.Size = new System.Drawing.Size(100, 16);
            this.m_kVersion.TabIndex = 4;
            this.m_kVersion.Text = "Version: 1.0.0.0";
            // 
            // m_kServiceDisconnected
            // 
            this.m_kServiceDisconnected.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.m_kServiceDisconnected.Image = global::NetworkManager.Properties.Resources.Disconnected;
            this.m_kServiceDisconnected.InitialImage = null;
            this.m_kServiceDisconnected.Location = new System.Drawing.Point(878, 486);
            this.m_kServiceDisconnected.Name = "m_kServiceDisconnected";
            this.m_kServiceDisconnected.Size = new System.Drawing.Size(64, 64);
            this.m_kServiceDisconnected.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.m_kServiceDisconnected.TabIndex = 3;
            this.m_kServiceDisconnected.TabStop = false;
            // 
            // m_kLogo
            // 
            this.m_kLogo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.m_kLogo.Location = new System.Drawing.Point(39, 500);
            this.m_kLogo.Name = "m_kLogo";
            this.m_kLogo.Size = new System.Drawing.Size(200, 50);
            this.m_kLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.m_kLogo.TabIndex = 2;
            this.m_kLogo.TabStop = false;
            // 
            // CNetworkManagerFrame
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 562);
            this.Controls.Add(this.panelControl1);
            this.DoubleBuffered = true;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.LookAndFeel.SkinName = "Metropolis Dark";
            this.LookAndFeel.UseDefaultLookAndFeel = false;
            this.MinimumSize = new System.Drawing.Size(800, 596);
            this.Name = "CNetworkManagerFrame";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Killer Network Manager";
            this.Activated += new System.EventHandler(this.OnActivated);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.CNetworkManagerFrame_FormClosing);
            this.Load += new System.EventHandler(this.OnFormLoad);
            this.SizeChanged += new System.EventHandler(this.OnSizeChanged);
            this.Resize += new System.EventHandler(this.OnResize);
            ((System.ComponentModel.ISupportInitialize)(this.panelControl1)).EndInit();
            this.panelControl1.ResumeLayout(false);
            this.panelControl1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.m_kStreamBoostLogo)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_kServiceDisconnected)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.m_kLogo)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraEditors.TileGroup m_kDeviceGroup;
        private DevExpress.XtraEditors.TileGroup m_kPageGroup;
        
        private DevExpress.XtraEditors.TileItem  m_kApplicationsTile;
        private DevExpress.XtraEditors.TileItem  m_kPerformanceTile;
  
        private DevExpress.XtraEditors.TileControl m_kMainTilePanel;
        private System.Windows.Forms.Timer m_kSystemPollTimer;
        private DevExpress.XtraEditors.TileItem m_kNetworkPageTile;
        private DevExpress.XtraEditors.PanelControl panelControl1;
        private System.Windows.Forms.PictureBox m_kLogo;
        private System.Windows.Forms.PictureBox m_kStreamBoostLogo;
        private System.Windows.Forms.Label m_kVersion;
        private DevExpress.XtraEditors.TileItem m_kWifiDisplayTile;
        private System.Windows.Forms.PictureBox m_kServiceDisconnected;
    }
}
