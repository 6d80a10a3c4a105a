namespace MatInstaller;

partial class MainForm
{
    /// <summary>
    ///  Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    ///  Clean up any resources being used.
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
    ///  Required method for Designer support - do not modify
    ///  the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
        System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MainForm));
        tsBtnMin = new ThreeStateButton();
        tsBtnClose = new ThreeStateButton();
        btnSelInstallDir = new System.Windows.Forms.Button();
        tsBtnHome = new ThreeStateButton();
        tsBtnWeibo = new ThreeStateButton();
        tsBtnService = new ThreeStateButton();
        pictureBox1 = new System.Windows.Forms.PictureBox();
        pictureBox2 = new System.Windows.Forms.PictureBox();
        pictureBox3 = new System.Windows.Forms.PictureBox();
        picInstallProgress = new System.Windows.Forms.PictureBox();
        tlbInstallDir = new TransparentLabel();
        tlbInstallState = new TransparentLabel();
        picBtnBBS = new System.Windows.Forms.PictureBox();
        picBtnStartOrPause = new System.Windows.Forms.PictureBox();
        tlbInstallProgress = new TransparentLabel();
        tlbInstallSpeed = new TransparentLabel();
        tlbVersion = new TransparentLabel();
        ((System.ComponentModel.ISupportInitialize)pictureBox1).BeginInit();
        ((System.ComponentModel.ISupportInitialize)pictureBox2).BeginInit();
        ((System.ComponentModel.ISupportInitialize)pictureBox3).BeginInit();
        ((System.ComponentModel.ISupportInitialize)picInstallProgress).BeginInit();
        ((System.ComponentModel.ISupportInitialize)picBtnBBS).BeginInit();
        ((System.ComponentModel.ISupportInitialize)picBtnStartOrPause).BeginInit();
        SuspendLayout();
        // 
        // tsBtnMin
        // 
        tsBtnMin.BackColor = System.Drawing.Color.Transparent;
        tsBtnMin.BackgroundImage = Properties.Resources.act_minimize_button;
        tsBtnMin.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        tsBtnMin.ButtonImage = Properties.Resources.act_minimize_button;
        tsBtnMin.Location = new System.Drawing.Point(1069, 165);
        tsBtnMin.Name = "tsBtnMin";
        tsBtnMin.Size = new System.Drawing.Size(29, 29);
        tsBtnMin.TabIndex = 2;
        tsBtnMin.TextColor = System.Drawing.Color.Black;
        tsBtnMin.Click += OnTsBtnMinClick;
        // 
        // tsBtnClose
        // 
        tsBtnClose.BackColor = System.Drawing.Color.Transparent;
        tsBtnClose.BackgroundImage = Properties.Resources.act_closure_button;
        tsBtnClose.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        tsBtnClose.ButtonImage = Properties.Resources.act_closure_button;
        tsBtnClose.Location = new System.Drawing.Point(1109, 165);
        tsBtnClose.Name = "tsBtnClose";
        tsBtnClose.Size = new System.Drawing.Size(29, 29);
        tsBtnClose.TabIndex = 3;
        tsBtnClose.TextColor = System.Drawing.Color.Black;
        tsBtnClose.Click += OnTsBtnCloseClick;
        // 
        // btnSelInstallDir
        // 
        btnSelInstallDir.BackColor = System.Drawing.Color.Transparent;
        btnSelInstallDir.BackgroundImage = Properties.Resources.act_choose_button;
        btnSelInstallDir.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        btnSelInstallDir.FlatAppearance.BorderSize = 0;
        btnSelInstallDir.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
        btnSelInstallDir.Location = new System.Drawing.Point(1113, 640);
        btnSelInstallDir.Name = "btnSelInstallDir";
        btnSelInstallDir.Size = new System.Drawing.Size(24, 20);
        btnSelInstallDir.TabIndex = 4;
        btnSelInstallDir.UseVisualStyleBackColor = false;
        btnSelInstallDir.Click += OnBtnSelInstallDirClick;
        // 
        // tsBtnHome
        // 
        tsBtnHome.BackColor = System.Drawing.Color.Transparent;
        tsBtnHome.BackgroundImage = Properties.Resources.act_official_button;
        tsBtnHome.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        tsBtnHome.ButtonImage = Properties.Resources.act_official_button;
        tsBtnHome.Location = new System.Drawing.Point(875, 738);
        tsBtnHome.Name = "tsBtnHome";
        tsBtnHome.Size = new System.Drawing.Size(90, 29);
        tsBtnHome.TabIndex = 6;
        tsBtnHome.TextColor = System.Drawing.Color.Black;
        tsBtnHome.Click += OnTsBtnHomeClick;
        // 
        // tsBtnWeibo
        // 
        tsBtnWeibo.BackColor = System.Drawing.Color.Transparent;
        tsBtnWeibo.BackgroundImage = Properties.Resources.act_Weibo_button;
        tsBtnWeibo.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        tsBtnWeibo.ButtonImage = Properties.Resources.act_Weibo_button;
        tsBtnWeibo.Location = new System.Drawing.Point(965, 738);
        tsBtnWeibo.Name = "tsBtnWeibo";
        tsBtnWeibo.Size = new System.Drawing.Size(90, 29);
        tsBtnWeibo.TabIndex = 7;
        tsBtnWeibo.TextColor = System.Drawing.Color.Black;
        tsBtnWeibo.Click += OnTsBtnWeiboClick;
        // 
        // tsBtnService
        // 
        tsBtnService.BackColor = System.Drawing.Color.Transparent;
        tsBtnService.BackgroundImage = Properties.Resources.act_customer_button;
        tsBtnService.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        tsBtnService.ButtonImage = Properties.Resources.act_customer_button;
        tsBtnService.Location = new System.Drawing.Point(1055, 738);
        tsBtnService.Name = "tsBtnService";
        tsBtnService.Size = new System.Drawing.Size(90, 29);
        tsBtnService.TabIndex = 8;
        tsBtnService.TextColor = System.Drawing.Color.Black;
        tsBtnService.Click += OnTsBtnServiceClick;
        // 
        // pictureBox1
        // 
        pictureBox1.BackColor = System.Drawing.Color.Transparent;
        pictureBox1.BackgroundImage = Properties.Resources.act_official_ui;
        pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        pictureBox1.Location = new System.Drawing.Point(926, 532);
        pictureBox1.Name = "pictureBox1";
        pictureBox1.Size = new System.Drawing.Size(215, 26);
        pictureBox1.TabIndex = 9;
        pictureBox1.TabStop = false;
        // 
        // pictureBox2
        // 
        pictureBox2.BackColor = System.Drawing.Color.Transparent;
        pictureBox2.BackgroundImage = Properties.Resources.act_choose_lujing;
        pictureBox2.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        pictureBox2.Location = new System.Drawing.Point(452, 638);
        pictureBox2.Name = "pictureBox2";
        pictureBox2.Size = new System.Drawing.Size(686, 24);
        pictureBox2.TabIndex = 10;
        pictureBox2.TabStop = false;
        // 
        // pictureBox3
        // 
        pictureBox3.BackColor = System.Drawing.Color.Transparent;
        pictureBox3.BackgroundImage = Properties.Resources.act_download_progressbar;
        pictureBox3.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        pictureBox3.Location = new System.Drawing.Point(452, 672);
        pictureBox3.Name = "pictureBox3";
        pictureBox3.Size = new System.Drawing.Size(691, 24);
        pictureBox3.TabIndex = 11;
        pictureBox3.TabStop = false;
        // 
        // picInstallProgress
        // 
        picInstallProgress.BackColor = System.Drawing.Color.Transparent;
        picInstallProgress.BackgroundImage = Properties.Resources.act_download_progressbar_1;
        picInstallProgress.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        picInstallProgress.Location = new System.Drawing.Point(454, 673);
        picInstallProgress.Name = "picInstallProgress";
        picInstallProgress.Size = new System.Drawing.Size(686, 19);
        picInstallProgress.TabIndex = 12;
        picInstallProgress.TabStop = false;
        // 
        // tlbInstallDir
        // 
        tlbInstallDir.BackColor = System.Drawing.Color.Transparent;
        tlbInstallDir.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        tlbInstallDir.ForeColor = System.Drawing.Color.Transparent;
        tlbInstallDir.Location = new System.Drawing.Point(535, 639);
        tlbInstallDir.Name = "tlbInstallDir";
        tlbInstallDir.Size = new System.Drawing.Size(573, 21);
        tlbInstallDir.TabIndex = 13;
        tlbInstallDir.Text = "Đường dẫn cài đặt";
        tlbInstallDir.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        tlbInstallDir.Click += OnTlbInstallDirClick;
        // 
        // tlbInstallState
        // 
        tlbInstallState.BackColor = System.Drawing.Color.Transparent;
        tlbInstallState.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        tlbInstallState.ForeColor = System.Drawing.Color.Transparent;
        tlbInstallState.Location = new System.Drawing.Point(456, 700);
        tlbInstallState.Name = "tlbInstallState";
        tlbInstallState.Size = new System.Drawing.Size(682, 21);
        tlbInstallState.TabIndex = 14;
        tlbInstallState.Text = "Thông tin trạng thái";
        tlbInstallState.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // picBtnBBS
        // 
        picBtnBBS.BackgroundImage = Properties.Resources.act_download_banner;
        picBtnBBS.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
        picBtnBBS.Location = new System.Drawing.Point(450, 264);
        picBtnBBS.Name = "picBtnBBS";
        picBtnBBS.Size = new System.Drawing.Size(690, 263);
        picBtnBBS.TabIndex = 15;
        picBtnBBS.TabStop = false;
        picBtnBBS.Click += OnPicBtnBBSClick;
        // 
        // picBtnStartOrPause
        // 
        picBtnStartOrPause.BackColor = System.Drawing.Color.Transparent;
        picBtnStartOrPause.BackgroundImage = Properties.Resources.act_imdownload_button;
        picBtnStartOrPause.Location = new System.Drawing.Point(672, 545);
        picBtnStartOrPause.Name = "picBtnStartOrPause";
        picBtnStartOrPause.Size = new System.Drawing.Size(223, 67);
        picBtnStartOrPause.TabIndex = 16;
        picBtnStartOrPause.TabStop = false;
        picBtnStartOrPause.Click += OnPicBtnStartOrPauseClick;
        // 
        // tlbInstallProgress
        // 
        tlbInstallProgress.BackColor = System.Drawing.Color.Transparent;
        tlbInstallProgress.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        tlbInstallProgress.ForeColor = System.Drawing.Color.Transparent;
        tlbInstallProgress.Location = new System.Drawing.Point(457, 672);
        tlbInstallProgress.Name = "tlbInstallProgress";
        tlbInstallProgress.Size = new System.Drawing.Size(107, 21);
        tlbInstallProgress.TabIndex = 17;
        tlbInstallProgress.Text = "Thông tin tiến độ";
        tlbInstallProgress.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
        // 
        // tlbInstallSpeed
        // 
        tlbInstallSpeed.BackColor = System.Drawing.Color.Transparent;
        tlbInstallSpeed.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        tlbInstallSpeed.ForeColor = System.Drawing.Color.Transparent;
        tlbInstallSpeed.Location = new System.Drawing.Point(1026, 672);
        tlbInstallSpeed.Name = "tlbInstallSpeed";
        tlbInstallSpeed.Size = new System.Drawing.Size(110, 21);
        tlbInstallSpeed.TabIndex = 18;
        tlbInstallSpeed.Text = "Thông tin tốc độ";
        tlbInstallSpeed.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // tlbVersion
        // 
        tlbVersion.BackColor = System.Drawing.Color.Transparent;
        tlbVersion.Font = new System.Drawing.Font("Microsoft YaHei UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
        tlbVersion.ForeColor = System.Drawing.Color.Transparent;
        tlbVersion.Location = new System.Drawing.Point(1022, 561);
        tlbVersion.Name = "tlbVersion";
        tlbVersion.Size = new System.Drawing.Size(119, 21);
        tlbVersion.TabIndex = 19;
        tlbVersion.Text = "Thông tin trạng thái";
        tlbVersion.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
        // 
        // MainForm
        // 
        AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
        BackColor = System.Drawing.Color.DimGray;
        BackgroundImage = Properties.Resources.act_download_bg;
        BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
        ClientSize = new System.Drawing.Size(1156, 772);
        ControlBox = false;
        Controls.Add(tlbVersion);
        Controls.Add(tlbInstallSpeed);
        Controls.Add(tlbInstallProgress);
        Controls.Add(picBtnStartOrPause);
        Controls.Add(picBtnBBS);
        Controls.Add(tlbInstallState);
        Controls.Add(tlbInstallDir);
        Controls.Add(picInstallProgress);
        Controls.Add(pictureBox3);
        Controls.Add(pictureBox1);
        Controls.Add(tsBtnService);
        Controls.Add(tsBtnWeibo);
        Controls.Add(tsBtnHome);
        Controls.Add(btnSelInstallDir);
        Controls.Add(tsBtnClose);
        Controls.Add(tsBtnMin);
        Controls.Add(pictureBox2);
        DoubleBuffered = true;
        FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
        MaximizeBox = false;
        MinimizeBox = false;
        Text = "MainForm";
        TransparencyKey = System.Drawing.Color.Lime;
        FormClosing += OnMainFormClosing;
        MouseDown += OnMainFormMouseDown;
        MouseMove += OnMainFormMouseMove;
        MouseUp += OnMainFormMouseUp;
        ((System.ComponentModel.ISupportInitialize)pictureBox1).EndInit();
        ((System.ComponentModel.ISupportInitialize)pictureBox2).EndInit();
        ((System.ComponentModel.ISupportInitialize)pictureBox3).EndInit();
        ((System.ComponentModel.ISupportInitialize)picInstallProgress).EndInit();
        ((System.ComponentModel.ISupportInitialize)picBtnBBS).EndInit();
        ((System.ComponentModel.ISupportInitialize)picBtnStartOrPause).EndInit();
        ResumeLayout(false);
    }

    #endregion

    private ThreeStateButton tsBtnMin;
    private ThreeStateButton tsBtnClose;
    private System.Windows.Forms.Button btnSelInstallDir;
    private ThreeStateButton tsBtnHome;
    private ThreeStateButton tsBtnWeibo;
    private ThreeStateButton tsBtnService;
    private System.Windows.Forms.PictureBox pictureBox1;
    private System.Windows.Forms.PictureBox pictureBox2;
    private System.Windows.Forms.PictureBox pictureBox3;
    private System.Windows.Forms.PictureBox picInstallProgress;
    private TransparentLabel tlbInstallDir;
    private TransparentLabel tlbInstallState;
    private System.Windows.Forms.PictureBox picBtnBBS;
    private System.Windows.Forms.PictureBox picBtnStartOrPause;
    private TransparentLabel tlbInstallProgress;
    private TransparentLabel tlbInstallSpeed;
    private TransparentLabel tlbVersion;
}
