namespace LORDELIX.HospitalLib.Forms
{
    partial class FrmKSKHopDong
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            Janus.Windows.GridEX.GridEXLayout dgBenhNhan_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            Janus.Windows.GridEX.GridEXLayout dgNhanVienThamGia_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmKSKHopDong));
            Janus.Windows.GridEX.GridEXLayout dgNhanVien_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            Janus.Windows.GridEX.GridEXLayout dgHopDong_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            Janus.Windows.GridEX.GridEXLayout dgHopDongThanhLy_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.panel7 = new System.Windows.Forms.Panel();
            this.tabThongTin = new Janus.Windows.UI.Tab.UITab();
            this.pagBenhNhan = new Janus.Windows.UI.Tab.UITabPage();
            this.panel10 = new System.Windows.Forms.Panel();
            this.dgBenhNhan = new Janus.Windows.GridEX.GridEX();
            this.imageList = new System.Windows.Forms.ImageList(this.components);
            this.pagNhanVien = new Janus.Windows.UI.Tab.UITabPage();
            this.panel6 = new System.Windows.Forms.Panel();
            this.dgNhanVienThamGia = new Janus.Windows.GridEX.GridEX();
            this.uiGroupBox2 = new Janus.Windows.EditControls.UIGroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtTenDv = new Janus.Windows.GridEX.EditControls.EditBox();
            this.txtMaHd = new Janus.Windows.GridEX.EditControls.EditBox();
            this.panel9 = new System.Windows.Forms.Panel();
            this.btnCapNhat = new Janus.Windows.EditControls.UIButton();
            this.btnLuu = new Janus.Windows.EditControls.UIButton();
            this.btnDong = new Janus.Windows.EditControls.UIButton();
            this.btnBoQua = new Janus.Windows.EditControls.UIButton();
            this.panel8 = new System.Windows.Forms.Panel();
            this.btnLeftAll = new Janus.Windows.EditControls.UIButton();
            this.btnLeft = new Janus.Windows.EditControls.UIButton();
            this.btnRightAll = new Janus.Windows.EditControls.UIButton();
            this.btnRight = new Janus.Windows.EditControls.UIButton();
            this.panel2 = new System.Windows.Forms.Panel();
            this.uiGroupBox1 = new Janus.Windows.EditControls.UIGroupBox();
            this.dgNhanVien = new Janus.Windows.GridEX.GridEX();
            this.tabHopDong = new Janus.Windows.UI.Tab.UITab();
            this.pagHopDong = new Janus.Windows.UI.Tab.UITabPage();
            this.panel4 = new System.Windows.Forms.Panel();
            this.dgHopDong = new Janus.Windows.GridEX.GridEX();
            this.pagHopDongThanhLy = new Janus.Windows.UI.Tab.UITabPage();
            this.panel5 = new System.Windows.Forms.Panel();
            this.dgHopDongThanhLy = new Janus.Windows.GridEX.GridEX();
            this.panel1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel7.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabThongTin)).BeginInit();
            this.tabThongTin.SuspendLayout();
            this.pagBenhNhan.SuspendLayout();
            this.panel10.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgBenhNhan)).BeginInit();
            this.pagNhanVien.SuspendLayout();
            this.panel6.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgNhanVienThamGia)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiGroupBox2)).BeginInit();
            this.uiGroupBox2.SuspendLayout();
            this.panel9.SuspendLayout();
            this.panel8.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uiGroupBox1)).BeginInit();
            this.uiGroupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgNhanVien)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabHopDong)).BeginInit();
            this.tabHopDong.SuspendLayout();
            this.pagHopDong.SuspendLayout();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgHopDong)).BeginInit();
            this.pagHopDongThanhLy.SuspendLayout();
            this.panel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgHopDongThanhLy)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(892, 666);
            this.panel1.TabIndex = 0;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.panel7);
            this.panel3.Controls.Add(this.panel8);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(408, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(484, 666);
            this.panel3.TabIndex = 1;
            // 
            // panel7
            // 
            this.panel7.Controls.Add(this.tabThongTin);
            this.panel7.Controls.Add(this.uiGroupBox2);
            this.panel7.Controls.Add(this.panel9);
            this.panel7.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel7.Location = new System.Drawing.Point(52, 0);
            this.panel7.Name = "panel7";
            this.panel7.Size = new System.Drawing.Size(432, 666);
            this.panel7.TabIndex = 2;
            // 
            // tabThongTin
            // 
            this.tabThongTin.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabThongTin.InputFocusTab = this.pagNhanVien;
            this.tabThongTin.Location = new System.Drawing.Point(0, 65);
            this.tabThongTin.Name = "tabThongTin";
            this.tabThongTin.Size = new System.Drawing.Size(432, 545);
            this.tabThongTin.TabIndex = 1;
            this.tabThongTin.TabPages.AddRange(new Janus.Windows.UI.Tab.UITabPage[] {
            this.pagNhanVien,
            this.pagBenhNhan});
            this.tabThongTin.SelectedTabChanged += new Janus.Windows.UI.Tab.TabEventHandler(this.tabThongTin_SelectedTabChanged);
            // 
            // pagBenhNhan
            // 
            this.pagBenhNhan.Controls.Add(this.panel10);
            this.pagBenhNhan.Key = "benhnhan";
            this.pagBenhNhan.Location = new System.Drawing.Point(1, 21);
            this.pagBenhNhan.Name = "pagBenhNhan";
            this.pagBenhNhan.Size = new System.Drawing.Size(428, 521);
            this.pagBenhNhan.TabStop = true;
            this.pagBenhNhan.Text = "Bệnh nhân";
            // 
            // panel10
            // 
            this.panel10.Controls.Add(this.dgBenhNhan);
            this.panel10.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel10.Location = new System.Drawing.Point(0, 0);
            this.panel10.Name = "panel10";
            this.panel10.Size = new System.Drawing.Size(428, 521);
            this.panel10.TabIndex = 2;
            // 
            // dgBenhNhan
            // 
            this.dgBenhNhan.BuiltInTextsData = "<LocalizableData ID=\"LocalizableStrings\" Collection=\"true\"><RecordNavigator>Dòng:|/</RecordNavigator></LocalizableData>";
            this.dgBenhNhan.ColumnAutoResize = true;
            dgBenhNhan_DesignTimeLayout.LayoutString = resources.GetString("dgBenhNhan_DesignTimeLayout.LayoutString");
            this.dgBenhNhan.DesignTimeLayout = dgBenhNhan_DesignTimeLayout;
            this.dgBenhNhan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgBenhNhan.FilterMode = Janus.Windows.GridEX.FilterMode.Automatic;
            this.dgBenhNhan.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.dgBenhNhan.GroupByBoxVisible = false;
            this.dgBenhNhan.HeaderFormatStyle.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.dgBenhNhan.HideSelection = Janus.Windows.GridEX.HideSelection.HighlightInactive;
            this.dgBenhNhan.ImageList = this.imageList;
            this.dgBenhNhan.Location = new System.Drawing.Point(0, 0);
            this.dgBenhNhan.Name = "dgBenhNhan";
            this.dgBenhNhan.RecordNavigator = true;
            this.dgBenhNhan.SelectionMode = Janus.Windows.GridEX.SelectionMode.MultipleSelection;
            this.dgBenhNhan.Size = new System.Drawing.Size(428, 521);
            this.dgBenhNhan.TabIndex = 0;
            // 
            // imageList
            // 
            // Three blank images stand for lock.ico, lock_open.ico and delete.ico (no image stream in the .resx).
            this.imageList.Images.AddRange(new System.Drawing.Image[] { new System.Drawing.Bitmap(16, 16), new System.Drawing.Bitmap(16, 16), new System.Drawing.Bitmap(16, 16) });
            this.imageList.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList.Images.SetKeyName(0, "lock.ico");
            this.imageList.Images.SetKeyName(1, "lock_open.ico");
            this.imageList.Images.SetKeyName(2, "delete.ico");
            // 
            // pagNhanVien
            // 
            this.pagNhanVien.Controls.Add(this.panel6);
            this.pagNhanVien.Key = "nhanvien";
            this.pagNhanVien.Location = new System.Drawing.Point(1, 21);
            this.pagNhanVien.Name = "pagNhanVien";
            this.pagNhanVien.Size = new System.Drawing.Size(428, 521);
            this.pagNhanVien.TabStop = true;
            this.pagNhanVien.Text = "Nhân viên tham gia";
            // 
            // panel6
            // 
            this.panel6.Controls.Add(this.dgNhanVienThamGia);
            this.panel6.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel6.Location = new System.Drawing.Point(0, 0);
            this.panel6.Name = "panel6";
            this.panel6.Size = new System.Drawing.Size(428, 521);
            this.panel6.TabIndex = 1;
            // 
            // dgNhanVienThamGia
            // 
            this.dgNhanVienThamGia.BuiltInTextsData = "<LocalizableData ID=\"LocalizableStrings\" Collection=\"true\"><RecordNavigator>Dòng:|/</RecordNavigator></LocalizableData>";
            this.dgNhanVienThamGia.ColumnAutoResize = true;
            dgNhanVienThamGia_DesignTimeLayout.LayoutString = resources.GetString("dgNhanVienThamGia_DesignTimeLayout.LayoutString");
            this.dgNhanVienThamGia.DesignTimeLayout = dgNhanVienThamGia_DesignTimeLayout;
            this.dgNhanVienThamGia.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgNhanVienThamGia.FilterMode = Janus.Windows.GridEX.FilterMode.Automatic;
            this.dgNhanVienThamGia.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.dgNhanVienThamGia.GroupByBoxVisible = false;
            this.dgNhanVienThamGia.HeaderFormatStyle.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.dgNhanVienThamGia.HideSelection = Janus.Windows.GridEX.HideSelection.HighlightInactive;
            this.dgNhanVienThamGia.ImageList = this.imageList;
            this.dgNhanVienThamGia.Location = new System.Drawing.Point(0, 0);
            this.dgNhanVienThamGia.Name = "dgNhanVienThamGia";
            this.dgNhanVienThamGia.RecordNavigator = true;
            this.dgNhanVienThamGia.SelectionMode = Janus.Windows.GridEX.SelectionMode.MultipleSelection;
            this.dgNhanVienThamGia.Size = new System.Drawing.Size(428, 521);
            this.dgNhanVienThamGia.TabIndex = 0;
            this.dgNhanVienThamGia.RowCountChanged += new System.EventHandler(this.dgNhanVienThamGia_RowCountChanged);
            this.dgNhanVienThamGia.DoubleClick += new System.EventHandler(this.dgNhanVienThamGia_DoubleClick);
            // 
            // uiGroupBox2
            // 
            this.uiGroupBox2.Controls.Add(this.label1);
            this.uiGroupBox2.Controls.Add(this.txtTenDv);
            this.uiGroupBox2.Controls.Add(this.txtMaHd);
            this.uiGroupBox2.Dock = System.Windows.Forms.DockStyle.Top;
            this.uiGroupBox2.Location = new System.Drawing.Point(0, 0);
            this.uiGroupBox2.Name = "uiGroupBox2";
            this.uiGroupBox2.Size = new System.Drawing.Size(432, 65);
            this.uiGroupBox2.TabIndex = 3;
            this.uiGroupBox2.Text = "Hợp đồng chọn";
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(47, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Mã HĐ :";
            // 
            // txtTenDv
            // 
            this.txtTenDv.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.txtTenDv.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtTenDv.Location = new System.Drawing.Point(128, 18);
            this.txtTenDv.Multiline = true;
            this.txtTenDv.Name = "txtTenDv";
            this.txtTenDv.ReadOnly = true;
            this.txtTenDv.Size = new System.Drawing.Size(292, 36);
            this.txtTenDv.TabIndex = 1;
            // 
            // txtMaHd
            // 
            this.txtMaHd.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.txtMaHd.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtMaHd.Location = new System.Drawing.Point(64, 18);
            this.txtMaHd.Name = "txtMaHd";
            this.txtMaHd.ReadOnly = true;
            this.txtMaHd.Size = new System.Drawing.Size(63, 20);
            this.txtMaHd.TabIndex = 0;
            this.txtMaHd.TextChanged += new System.EventHandler(this.txtMaHd_TextChanged);
            // 
            // panel9
            // 
            this.panel9.Controls.Add(this.btnCapNhat);
            this.panel9.Controls.Add(this.btnLuu);
            this.panel9.Controls.Add(this.btnDong);
            this.panel9.Controls.Add(this.btnBoQua);
            this.panel9.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel9.Location = new System.Drawing.Point(0, 610);
            this.panel9.Name = "panel9";
            this.panel9.Size = new System.Drawing.Size(432, 56);
            this.panel9.TabIndex = 2;
            // 
            // btnCapNhat
            // 
            this.btnCapNhat.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnCapNhat.Icon = ((System.Drawing.Icon)(resources.GetObject("btnCapNhat.Icon")));
            this.btnCapNhat.Location = new System.Drawing.Point(118, 13);
            this.btnCapNhat.Name = "btnCapNhat";
            this.btnCapNhat.Size = new System.Drawing.Size(98, 30);
            this.btnCapNhat.TabIndex = 0;
            this.btnCapNhat.Text = "&Cập nhật";
            this.btnCapNhat.Click += new System.EventHandler(this.btnClick);
            // 
            // btnLuu
            // 
            this.btnLuu.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnLuu.Icon = ((System.Drawing.Icon)(resources.GetObject("btnLuu.Icon")));
            this.btnLuu.Location = new System.Drawing.Point(118, 14);
            this.btnLuu.Name = "btnLuu";
            this.btnLuu.Size = new System.Drawing.Size(98, 30);
            this.btnLuu.TabIndex = 2;
            this.btnLuu.Text = "&Lưu";
            this.btnLuu.Click += new System.EventHandler(this.btnClick);
            // 
            // btnDong
            // 
            this.btnDong.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnDong.Icon = ((System.Drawing.Icon)(resources.GetObject("btnDong.Icon")));
            this.btnDong.Location = new System.Drawing.Point(216, 13);
            this.btnDong.Name = "btnDong";
            this.btnDong.Size = new System.Drawing.Size(98, 30);
            this.btnDong.TabIndex = 1;
            this.btnDong.Text = "Đó&ng";
            this.btnDong.Click += new System.EventHandler(this.btnClick);
            // 
            // btnBoQua
            // 
            this.btnBoQua.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnBoQua.Icon = ((System.Drawing.Icon)(resources.GetObject("btnBoQua.Icon")));
            this.btnBoQua.Location = new System.Drawing.Point(216, 13);
            this.btnBoQua.Name = "btnBoQua";
            this.btnBoQua.Size = new System.Drawing.Size(98, 30);
            this.btnBoQua.TabIndex = 3;
            this.btnBoQua.Text = "Bỏ qua";
            this.btnBoQua.Click += new System.EventHandler(this.btnClick);
            // 
            // panel8
            // 
            this.panel8.Controls.Add(this.btnLeftAll);
            this.panel8.Controls.Add(this.btnLeft);
            this.panel8.Controls.Add(this.btnRightAll);
            this.panel8.Controls.Add(this.btnRight);
            this.panel8.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel8.Location = new System.Drawing.Point(0, 0);
            this.panel8.Name = "panel8";
            this.panel8.Size = new System.Drawing.Size(52, 666);
            this.panel8.TabIndex = 2;
            // 
            // btnLeftAll
            // 
            this.btnLeftAll.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnLeftAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnLeftAll.Location = new System.Drawing.Point(4, 376);
            this.btnLeftAll.Name = "btnLeftAll";
            this.btnLeftAll.Size = new System.Drawing.Size(43, 30);
            this.btnLeftAll.TabIndex = 3;
            this.btnLeftAll.Text = "<<";
            this.btnLeftAll.Click += new System.EventHandler(this.btnClick);
            // 
            // btnLeft
            // 
            this.btnLeft.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnLeft.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnLeft.Location = new System.Drawing.Point(4, 346);
            this.btnLeft.Name = "btnLeft";
            this.btnLeft.Size = new System.Drawing.Size(43, 30);
            this.btnLeft.TabIndex = 2;
            this.btnLeft.Text = "<";
            this.btnLeft.Click += new System.EventHandler(this.btnClick);
            // 
            // btnRightAll
            // 
            this.btnRightAll.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRightAll.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRightAll.Location = new System.Drawing.Point(4, 290);
            this.btnRightAll.Name = "btnRightAll";
            this.btnRightAll.Size = new System.Drawing.Size(43, 30);
            this.btnRightAll.TabIndex = 1;
            this.btnRightAll.Text = ">>";
            this.btnRightAll.Click += new System.EventHandler(this.btnClick);
            // 
            // btnRight
            // 
            this.btnRight.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnRight.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnRight.Location = new System.Drawing.Point(4, 260);
            this.btnRight.Name = "btnRight";
            this.btnRight.Size = new System.Drawing.Size(43, 30);
            this.btnRight.TabIndex = 0;
            this.btnRight.Text = ">";
            this.btnRight.Click += new System.EventHandler(this.btnClick);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.uiGroupBox1);
            this.panel2.Controls.Add(this.tabHopDong);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(408, 666);
            this.panel2.TabIndex = 0;
            // 
            // uiGroupBox1
            // 
            this.uiGroupBox1.Controls.Add(this.dgNhanVien);
            this.uiGroupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiGroupBox1.Location = new System.Drawing.Point(0, 192);
            this.uiGroupBox1.Name = "uiGroupBox1";
            this.uiGroupBox1.Size = new System.Drawing.Size(408, 474);
            this.uiGroupBox1.TabIndex = 1;
            this.uiGroupBox1.Text = "Danh sách nhân viên";
            // 
            // dgNhanVien
            // 
            this.dgNhanVien.BuiltInTextsData = "<LocalizableData ID=\"LocalizableStrings\" Collection=\"true\"><RecordNavigator>Dòng:|/</RecordNavigator></LocalizableData>";
            this.dgNhanVien.ColumnAutoResize = true;
            dgNhanVien_DesignTimeLayout.LayoutString = resources.GetString("dgNhanVien_DesignTimeLayout.LayoutString");
            this.dgNhanVien.DesignTimeLayout = dgNhanVien_DesignTimeLayout;
            this.dgNhanVien.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgNhanVien.FilterMode = Janus.Windows.GridEX.FilterMode.Automatic;
            this.dgNhanVien.GroupByBoxVisible = false;
            this.dgNhanVien.HeaderFormatStyle.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.dgNhanVien.HideSelection = Janus.Windows.GridEX.HideSelection.HighlightInactive;
            this.dgNhanVien.ImageList = this.imageList;
            this.dgNhanVien.Location = new System.Drawing.Point(3, 16);
            this.dgNhanVien.Name = "dgNhanVien";
            this.dgNhanVien.RecordNavigator = true;
            this.dgNhanVien.SelectionMode = Janus.Windows.GridEX.SelectionMode.MultipleSelection;
            this.dgNhanVien.Size = new System.Drawing.Size(402, 455);
            this.dgNhanVien.TabIndex = 1;
            this.dgNhanVien.DoubleClick += new System.EventHandler(this.dgNhanVien_DoubleClick);
            this.dgNhanVien.MouseClick += new System.Windows.Forms.MouseEventHandler(this.dgNhanVien_MouseClick);
            // 
            // tabHopDong
            // 
            this.tabHopDong.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabHopDong.InputFocusTab = this.pagHopDong;
            this.tabHopDong.Location = new System.Drawing.Point(0, 0);
            this.tabHopDong.Name = "tabHopDong";
            this.tabHopDong.Size = new System.Drawing.Size(408, 192);
            this.tabHopDong.TabIndex = 0;
            this.tabHopDong.TabPages.AddRange(new Janus.Windows.UI.Tab.UITabPage[] {
            this.pagHopDong,
            this.pagHopDongThanhLy});
            this.tabHopDong.SelectedTabChanged += new Janus.Windows.UI.Tab.TabEventHandler(this.tabHopDong_SelectedTabChanged);
            // 
            // pagHopDong
            // 
            this.pagHopDong.Controls.Add(this.panel4);
            this.pagHopDong.Key = "hopdong";
            this.pagHopDong.Location = new System.Drawing.Point(1, 21);
            this.pagHopDong.Name = "pagHopDong";
            this.pagHopDong.Size = new System.Drawing.Size(404, 168);
            this.pagHopDong.TabStop = true;
            this.pagHopDong.Text = "Hợp đồng";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.dgHopDong);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(0, 0);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(404, 168);
            this.panel4.TabIndex = 0;
            // 
            // dgHopDong
            // 
            this.dgHopDong.BuiltInTextsData = "<LocalizableData ID=\"LocalizableStrings\" Collection=\"true\"><RecordNavigator>Dòng:|/</RecordNavigator></LocalizableData>";
            this.dgHopDong.ColumnAutoResize = true;
            dgHopDong_DesignTimeLayout.LayoutString = resources.GetString("dgHopDong_DesignTimeLayout.LayoutString");
            this.dgHopDong.DesignTimeLayout = dgHopDong_DesignTimeLayout;
            this.dgHopDong.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgHopDong.FilterMode = Janus.Windows.GridEX.FilterMode.Automatic;
            this.dgHopDong.GroupByBoxVisible = false;
            this.dgHopDong.HeaderFormatStyle.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.dgHopDong.HideSelection = Janus.Windows.GridEX.HideSelection.HighlightInactive;
            this.dgHopDong.ImageList = this.imageList;
            this.dgHopDong.Location = new System.Drawing.Point(0, 0);
            this.dgHopDong.Name = "dgHopDong";
            this.dgHopDong.RecordNavigator = true;
            this.dgHopDong.Size = new System.Drawing.Size(404, 168);
            this.dgHopDong.TabIndex = 0;
            this.dgHopDong.RowCountChanged += new System.EventHandler(this.dgHopDong_RowCountChanged);
            this.dgHopDong.SelectionChanged += new System.EventHandler(this.dgSelectionChanged);
            this.dgHopDong.LinkClicked += new Janus.Windows.GridEX.ColumnActionEventHandler(this.dgHopDong_LinkClicked);
            // 
            // pagHopDongThanhLy
            // 
            this.pagHopDongThanhLy.Controls.Add(this.panel5);
            this.pagHopDongThanhLy.Key = "hopdongthanhly";
            this.pagHopDongThanhLy.Location = new System.Drawing.Point(1, 21);
            this.pagHopDongThanhLy.Name = "pagHopDongThanhLy";
            this.pagHopDongThanhLy.Size = new System.Drawing.Size(404, 168);
            this.pagHopDongThanhLy.TabStop = true;
            this.pagHopDongThanhLy.Text = "Hợp đồng thanh lý";
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.dgHopDongThanhLy);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel5.Location = new System.Drawing.Point(0, 0);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(404, 168);
            this.panel5.TabIndex = 1;
            // 
            // dgHopDongThanhLy
            // 
            this.dgHopDongThanhLy.ColumnAutoResize = true;
            dgHopDongThanhLy_DesignTimeLayout.LayoutString = resources.GetString("dgHopDongThanhLy_DesignTimeLayout.LayoutString");
            this.dgHopDongThanhLy.DesignTimeLayout = dgHopDongThanhLy_DesignTimeLayout;
            this.dgHopDongThanhLy.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgHopDongThanhLy.FilterMode = Janus.Windows.GridEX.FilterMode.Automatic;
            this.dgHopDongThanhLy.GroupByBoxVisible = false;
            this.dgHopDongThanhLy.HeaderFormatStyle.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.dgHopDongThanhLy.ImageList = this.imageList;
            this.dgHopDongThanhLy.Location = new System.Drawing.Point(0, 0);
            this.dgHopDongThanhLy.Name = "dgHopDongThanhLy";
            this.dgHopDongThanhLy.Size = new System.Drawing.Size(404, 168);
            this.dgHopDongThanhLy.TabIndex = 0;
            this.dgHopDongThanhLy.RowCountChanged += new System.EventHandler(this.dgHopDongThanhLy_RowCountChanged);
            this.dgHopDongThanhLy.SelectionChanged += new System.EventHandler(this.dgSelectionChanged);
            this.dgHopDongThanhLy.LinkClicked += new Janus.Windows.GridEX.ColumnActionEventHandler(this.dgHopDongThanhLy_LinkClicked);
            // 
            // FrmKSKHopDong
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(892, 666);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FrmKSKHopDong";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Khám sức khỏe hợp đồng";
            this.Load += new System.EventHandler(this.FrmKSKHopDong_Load);
            this.panel1.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel7.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabThongTin)).EndInit();
            this.tabThongTin.ResumeLayout(false);
            this.pagBenhNhan.ResumeLayout(false);
            this.panel10.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgBenhNhan)).EndInit();
            this.pagNhanVien.ResumeLayout(false);
            this.panel6.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgNhanVienThamGia)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.uiGroupBox2)).EndInit();
            this.uiGroupBox2.ResumeLayout(false);
            this.uiGroupBox2.PerformLayout();
            this.panel9.ResumeLayout(false);
            this.panel8.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uiGroupBox1)).EndInit();
            this.uiGroupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgNhanVien)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tabHopDong)).EndInit();
            this.tabHopDong.ResumeLayout(false);
            this.pagHopDong.ResumeLayout(false);
            this.panel4.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgHopDong)).EndInit();
            this.pagHopDongThanhLy.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgHopDongThanhLy)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Panel panel2;
        private Janus.Windows.UI.Tab.UITab tabHopDong;
        private Janus.Windows.UI.Tab.UITabPage pagHopDong;
        private Janus.Windows.UI.Tab.UITabPage pagHopDongThanhLy;
        private Janus.Windows.UI.Tab.UITab tabThongTin;
        private Janus.Windows.UI.Tab.UITabPage pagNhanVien;
        private System.Windows.Forms.Panel panel4;
        private Janus.Windows.GridEX.GridEX dgHopDong;
        private System.Windows.Forms.ImageList imageList;
        private System.Windows.Forms.Panel panel7;
        private System.Windows.Forms.Panel panel6;
        private Janus.Windows.GridEX.GridEX dgNhanVienThamGia;
        private Janus.Windows.EditControls.UIGroupBox uiGroupBox2;
        private System.Windows.Forms.Panel panel9;
        private System.Windows.Forms.Panel panel8;
        private Janus.Windows.EditControls.UIGroupBox uiGroupBox1;
        private Janus.Windows.GridEX.GridEX dgNhanVien;
        private System.Windows.Forms.Panel panel5;
        private Janus.Windows.GridEX.GridEX dgHopDongThanhLy;
        private System.Windows.Forms.Label label1;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenDv;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaHd;
        private Janus.Windows.EditControls.UIButton btnLeftAll;
        private Janus.Windows.EditControls.UIButton btnLeft;
        private Janus.Windows.EditControls.UIButton btnRightAll;
        private Janus.Windows.EditControls.UIButton btnRight;
        private Janus.Windows.EditControls.UIButton btnCapNhat;
        private Janus.Windows.EditControls.UIButton btnDong;
        private Janus.Windows.EditControls.UIButton btnLuu;
        private Janus.Windows.EditControls.UIButton btnBoQua;
        private Janus.Windows.UI.Tab.UITabPage pagBenhNhan;
        private System.Windows.Forms.Panel panel10;
        private Janus.Windows.GridEX.GridEX dgBenhNhan;
    }
}
