namespace HosReg.Plus
{
    using System;
    using System.Collections;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Windows.Forms;
    using Janus.Windows.GridEX;
    using LibraryApp;

    /// <summary>
    /// Lists medical records of the working year for the chosen record type and changes one
    /// patient's record code. Each change carries account, machine and module for the log.
    /// </summary>
    public class FrmChuyenBA : Form
    {
        private DataTable dtBenhNhan;
        private string taikhoan;
        private string tenmay;
        private string module;
        private string namkt;
        private DateTime ngaylv;
        private ClsBDmBenhNhan objBenhNhan = new ClsBDmBenhNhan();
        private Janus.Windows.EditControls.UIGroupBox groupBox1;
        private GridEX dgBenhNhan;
        private Panel panel2;
        private Panel panel1;
        private Panel panel5;
        private Panel panel3;
        private Janus.Windows.EditControls.UIGroupBox uiGroupBox1;
        private CheckBox chkTrung;
        private Janus.Windows.EditControls.UIButton btnThongKe;
        private Label label1;
        private Janus.Windows.GridEX.EditControls.MultiColumnCombo mcboLoaiBa;
        private Janus.Windows.EditControls.UIGroupBox uiGroupBox2;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaBaMoi;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaKb;
        private Label label5;
        private Label label3;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaBaCu;
        private Label label4;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaBn;
        private Label label2;
        private Janus.Windows.EditControls.UIButton btnChuyen;
        private Label label7;
        private Label label6;
        private Label label80;
        private Label label81;
        private IContainer components = null;

        public FrmChuyenBA(DateTime pNgayLV, string pTaiKhoan, string pTenMay, string pModule, string pNamkt)
        {
            this.InitializeComponent();
            this.taikhoan = pTaiKhoan;
            this.tenmay = pTenMay;
            this.module = pModule;
            this.ngaylv = pNgayLV;
            this.namkt = pNamkt;
        }

        private void loadBenhAn()
        {
            // The year is padded to four digits. With no type selected, the filter gets an empty
            // string.
            this.dtBenhNhan = this.objBenhNhan.GetBenhAn(this.chkTrung.Checked, this.ngaylv.Year.ToString().PadLeft(4, '0'), this.mcboLoaiBa.Value?.ToString() ?? "");
            this.dgBenhNhan.DataSource = this.dtBenhNhan;
            // Old bindings are cleared first, because WinForms refuses a second binding on the
            // same Text property. The three boxes follow the binding position of dtBenhNhan, which
            // viTriBinding moves.
            this.txtMaBn.DataBindings.Clear();
            this.txtMaKb.DataBindings.Clear();
            this.txtMaBaCu.DataBindings.Clear();
            this.txtMaBn.DataBindings.Add("Text", this.dtBenhNhan, "mabn");
            this.txtMaKb.DataBindings.Add("Text", this.dtBenhNhan, "makb");
            this.txtMaBaCu.DataBindings.Add("Text", this.dtBenhNhan, "maba");
        }

        /// <summary>
        /// Two record types, "0" and "1", each with its caption. "1" is selected at start.
        /// </summary>
        private void loadLoaiBa()
        {
            DataTable table = new DataTable();
            table.Columns.Add("namvien");
            table.Columns.Add("diengiai");
            DataRow row = table.NewRow();
            row["namvien"] = "0";
            row["diengiai"] = "Ngoại trú";
            table.Rows.Add(row);
            row = table.NewRow();
            row["namvien"] = "1";
            row["diengiai"] = "Nội trú";
            table.Rows.Add(row);
            this.mcboLoaiBa.DataSource = table;
            this.mcboLoaiBa.ValueMember = "namvien";
            this.mcboLoaiBa.DisplayMember = "diengiai";
            this.mcboLoaiBa.Value = "1";
        }

        /// <summary>
        /// Load only fills the type list. Rows arrive with the list button or the checkbox.
        /// </summary>
        private void FrmBHYT_Load(object sender, EventArgs e)
        {
            this.loadLoaiBa();
        }

        private void huyThe(string pMabn, string pMathe)
        {
            // With no patient number, only a message is shown and no card is cancelled.
            if (pMabn != "")
            {
                Hashtable hashtable = new Hashtable();
                hashtable.Add("taikhoan", this.taikhoan);
                hashtable.Add("tenmay", this.tenmay);
                hashtable.Add("module", this.module);
                hashtable.Add("tacvu", "Hủy thẻ BHYT");
                hashtable.Add("noidung", "Hủy thẻ: " + pMathe + " (" + pMabn + ")");
                this.objBenhNhan.HuyThe(pMabn, pMathe, hashtable);
            }
            else
            {
                MsgBoxAdv.Information("Chưa chọn bệnh nhân hủy thẻ.");
            }
        }

        /// <summary>
        /// One confirmation covers the whole selection and is asked at the first record row.
        /// Declining ends the loop with nothing cancelled. Rows that are not records, such as group
        /// rows, are skipped.
        /// </summary>
        private void btnHuy_Click(object sender, EventArgs e)
        {
            bool flag = false;
            string pMabn = "";
            string pMathe = "";
            foreach (GridEXSelectedItem item in this.dgBenhNhan.SelectedItems)
            {
                if (item.GetRow().RowType == RowType.Record)
                {
                    if (!flag)
                    {
                        if (MsgBoxAdv.Confirm("Anh/chị chắc chắn muốn hủy các thẻ BHYT đang chọn?"))
                        {
                            DataRow row = ((DataRowView)item.GetRow().DataRow).Row;
                            pMabn = row["mabn"]?.ToString() ?? "";
                            pMathe = row["mathe"]?.ToString() ?? "";
                            this.huyThe(pMabn, pMathe);
                            flag = true;
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        DataRow row2 = ((DataRowView)item.GetRow().DataRow).Row;
                        pMabn = row2["mabn"]?.ToString() ?? "";
                        pMathe = row2["mathe"]?.ToString() ?? "";
                        this.huyThe(pMabn, pMathe);
                    }
                }
            }
            // Deletion is switched on only around this call. The selected rows leave the grid's
            // table, and the grid stays delete-locked otherwise.
            if (flag)
            {
                this.dgBenhNhan.RootTable.AllowDelete = InheritableBoolean.True;
                this.dgBenhNhan.Delete();
                this.dgBenhNhan.UpdateData();
                this.dgBenhNhan.RootTable.AllowDelete = InheritableBoolean.False;
            }
            flag = false;
        }

        private void chkTrung_CheckedChanged(object sender, EventArgs e)
        {
            this.loadBenhAn();
        }

        private void dgBenhNhan_MouseClick(object sender, MouseEventArgs e)
        {
            // The context menu opens only on a right-click and only when there are records.
            if ((e.Button == MouseButtons.Right) && (this.dgBenhNhan.RecordCount > 0))
            {
                ClsThamSo.showMenu(Control.MousePosition.X, Control.MousePosition.Y, true, true, false, false, this.dgBenhNhan);
            }
        }

        private void cboNam_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Every key press is swallowed, so a year can only be picked, not typed.
            e.Handled = true;
        }

        /// <summary>
        /// Adds one row per value from pBatDau to pKetThuc inclusive; 5 and 7 give "5", "6", "7".
        /// No rows are added when pBatDau is larger. AcceptChanges leaves the rows Unchanged.
        /// </summary>
        private DataTable FillNamKt(int pBatDau, int pKetThuc)
        {
            DataTable table = new DataTable();
            table.Columns.Add("nam");
            for (int i = pBatDau; i <= pKetThuc; i++)
            {
                DataRow row = table.NewRow();
                row["nam"] = i.ToString() ?? "";
                table.Rows.Add(row);
            }
            table.AcceptChanges();
            return table;
        }

        private void btnThongKe_Click(object sender, EventArgs e)
        {
            this.loadBenhAn();
        }

        /// <summary>
        /// Moves the binding position to the first row whose pCollumn equals pValue, both trimmed.
        /// With no match, it goes to row 0.
        /// </summary>
        private void viTriBinding(DataTable pTableName, string pCollumn, string pValue)
        {
            int count = pTableName.Rows.Count;
            base.BindingContext[pTableName].Position = count - 1;
            bool flag = false;
            for (int i = 0; i < count; i++)
            {
                string str = pTableName.Rows[i][pCollumn].ToString();
                if (str.Trim() == pValue.Trim())
                {
                    base.BindingContext[pTableName].Position = i;
                    flag = true;
                    break;
                }
            }
            if (!flag)
            {
                base.BindingContext[pTableName].Position = 0;
            }
        }

        private void btnChuyen_Click(object sender, EventArgs e)
        {
            // Checks run in order: a non-empty new code, a code not yet used in namkt, then
            // confirmation. The first failure stops with focus back on the new code.
            if (this.txtMaBaMoi.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Mã bệnh án mới không hợp lệ.");
                this.txtMaBaMoi.Focus();
            }
            else
            {
                if (this.objBenhNhan.KtMaBa(this.txtMaBaMoi.Text.Trim(), this.namkt))
                {
                    MsgBoxAdv.Information("Mã bệnh án mới đã tồn tại.");
                    this.txtMaBaMoi.Focus();
                }
                else if (MsgBoxAdv.Confirm("Bạn muốn chuyển mã bệnh án của bệnh nhân??"))
                {
                    // The patient, visit and old codes come from the bound boxes, that is, from
                    // the row at the current binding position.
                    string pMabn = this.txtMaBn.Text.Trim();
                    string pMaKb = this.txtMaKb.Text.Trim();
                    string pMabaCu = this.txtMaBaCu.Text.Trim();
                    string pMabaMoi = this.txtMaBaMoi.Text.Trim();
                    Hashtable hashtable = new Hashtable();
                    hashtable.Add("taikhoan", this.taikhoan);
                    hashtable.Add("tenmay", this.tenmay);
                    hashtable.Add("module", this.module);
                    hashtable.Add("tacvu", "Chuyển mã bệnh án");
                    hashtable.Add("noidung", string.Concat(new object[] { "Bệnh nhân: [", pMabn, "][", pMaKb, "] chuyển mã bệnh án từ [", pMabaCu, "] thành [", pMabaMoi, "]" }));
                    if (this.objBenhNhan.chuyenMaBa(pMabn, pMaKb, pMabaCu, pMabaMoi, true, hashtable))
                    {
                        this.txtMaBaMoi.Text = "";
                        MsgBoxAdv.Information("Chuyển mã bệnh án thành công.");
                        // Reloading resets the position, so it is moved back to the same patient.
                        this.loadBenhAn();
                        this.viTriBinding(this.dtBenhNhan, "mabn", pMabn);
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            GridEXLayout layout = new GridEXLayout();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FrmChuyenBA));
            Janus.Windows.GridEX.GridEXLayout layout2 = new Janus.Windows.GridEX.GridEXLayout();
            this.groupBox1 = new Janus.Windows.EditControls.UIGroupBox();
            this.dgBenhNhan = new GridEX();
            this.panel2 = new Panel();
            this.panel3 = new Panel();
            this.label1 = new Label();
            this.mcboLoaiBa = new Janus.Windows.GridEX.EditControls.MultiColumnCombo();
            this.chkTrung = new CheckBox();
            this.panel1 = new Panel();
            this.panel5 = new Panel();
            this.uiGroupBox1 = new Janus.Windows.EditControls.UIGroupBox();
            this.uiGroupBox2 = new Janus.Windows.EditControls.UIGroupBox();
            this.txtMaBn = new Janus.Windows.GridEX.EditControls.EditBox();
            this.label2 = new Label();
            this.txtMaKb = new Janus.Windows.GridEX.EditControls.EditBox();
            this.label3 = new Label();
            this.label4 = new Label();
            this.txtMaBaCu = new Janus.Windows.GridEX.EditControls.EditBox();
            this.label5 = new Label();
            this.txtMaBaMoi = new Janus.Windows.GridEX.EditControls.EditBox();
            this.btnChuyen = new Janus.Windows.EditControls.UIButton();
            this.btnThongKe = new Janus.Windows.EditControls.UIButton();
            this.label80 = new Label();
            this.label81 = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            ((ISupportInitialize) this.groupBox1).BeginInit();
            this.groupBox1.SuspendLayout();
            ((ISupportInitialize) this.dgBenhNhan).BeginInit();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            ((ISupportInitialize) this.mcboLoaiBa).BeginInit();
            this.panel1.SuspendLayout();
            this.panel5.SuspendLayout();
            ((ISupportInitialize) this.uiGroupBox1).BeginInit();
            this.uiGroupBox1.SuspendLayout();
            ((ISupportInitialize) this.uiGroupBox2).BeginInit();
            this.uiGroupBox2.SuspendLayout();
            base.SuspendLayout();
            this.groupBox1.Controls.Add(this.dgBenhNhan);
            this.groupBox1.Dock = DockStyle.Fill;
            this.groupBox1.Location = new Point(0, 0x20);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new Size(0x275, 0x296);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.Text = "Danh sách bệnh nhân BHYT";
            this.groupBox1.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2003;
            this.dgBenhNhan.AllowEdit = InheritableBoolean.False;
            this.dgBenhNhan.BuiltInTextsData = "<LocalizableData ID=\"LocalizableStrings\" Collection=\"true\"><RecordNavigator>Dòng:|/</RecordNavigator><FilterRowInfoText>Tìm kiếm</FilterRowInfoText></LocalizableData>";
            this.dgBenhNhan.ColumnAutoResize = true;
            layout.LayoutString = resources.GetString("dgBenhNhan_DesignTimeLayout.LayoutString");
            this.dgBenhNhan.DesignTimeLayout = layout;
            this.dgBenhNhan.Dock = DockStyle.Fill;
            this.dgBenhNhan.EditorsControlStyle.ButtonAppearance = ButtonAppearance.Regular;
            this.dgBenhNhan.FilterMode = FilterMode.Automatic;
            this.dgBenhNhan.Font = new Font("Microsoft Sans Serif", 8.25f);
            this.dgBenhNhan.GroupByBoxVisible = false;
            this.dgBenhNhan.HeaderFormatStyle.TextAlignment = TextAlignment.Center;
            this.dgBenhNhan.HideSelection = HideSelection.Highlight;
            this.dgBenhNhan.Location = new Point(3, 0x10);
            this.dgBenhNhan.Name = "dgBenhNhan";
            this.dgBenhNhan.RecordNavigator = true;
            this.dgBenhNhan.SelectionMode = Janus.Windows.GridEX.SelectionMode.MultipleSelection;
            this.dgBenhNhan.Size = new Size(0x26f, 0x273);
            this.dgBenhNhan.TabIndex = 2;
            this.dgBenhNhan.VisualStyle = VisualStyle.Office2007;
            this.dgBenhNhan.MouseClick += new MouseEventHandler(this.dgBenhNhan_MouseClick);
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Controls.Add(this.uiGroupBox2);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = DockStyle.Fill;
            this.panel2.Location = new Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new Size(850, 0x2b6);
            this.panel2.TabIndex = 1;
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.mcboLoaiBa);
            this.panel3.Controls.Add(this.chkTrung);
            this.panel3.Dock = DockStyle.Top;
            this.panel3.Location = new Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new Size(850, 0x20);
            this.panel3.TabIndex = 3;
            this.label1.Anchor = AnchorStyles.Top;
            this.label1.AutoSize = true;
            this.label1.Font = new Font("Microsoft Sans Serif", 9f, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.label1.Location = new Point(0xef, 8);
            this.label1.Name = "label1";
            this.label1.Size = new Size(0x3b, 15);
            this.label1.TabIndex = 0x104;
            this.label1.Text = "Bệnh án :";
            this.mcboLoaiBa.Anchor = AnchorStyles.Top;
            this.mcboLoaiBa.ComboStyle = Janus.Windows.GridEX.ComboStyle.DropDownList;
            layout2.LayoutString = resources.GetString("mcboLoaiBa_DesignTimeLayout.LayoutString");
            this.mcboLoaiBa.DesignTimeLayout = layout2;
            this.mcboLoaiBa.Location = new Point(0x12d, 6);
            this.mcboLoaiBa.Name = "mcboLoaiBa";
            this.mcboLoaiBa.SelectedIndex = -1;
            this.mcboLoaiBa.SelectedItem = null;
            this.mcboLoaiBa.Size = new Size(0x7c, 20);
            this.mcboLoaiBa.TabIndex = 0x103;
            this.chkTrung.Anchor = AnchorStyles.Top;
            this.chkTrung.AutoSize = true;
            this.chkTrung.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.chkTrung.ForeColor = Color.Red;
            this.chkTrung.Location = new Point(0x1c9, 8);
            this.chkTrung.Name = "chkTrung";
            this.chkTrung.Size = new Size(0x9b, 0x11);
            this.chkTrung.TabIndex = 0x102;
            this.chkTrung.Text = "Kiểm tra trùng bệnh án";
            this.chkTrung.UseVisualStyleBackColor = true;
            this.chkTrung.CheckedChanged += new EventHandler(this.chkTrung_CheckedChanged);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.panel5);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(850, 750);
            this.panel1.TabIndex = 1;
            this.panel5.Controls.Add(this.uiGroupBox1);
            this.panel5.Dock = DockStyle.Bottom;
            this.panel5.Location = new Point(0, 0x2b6);
            this.panel5.Name = "panel5";
            this.panel5.Size = new Size(850, 0x38);
            this.panel5.TabIndex = 0;
            this.uiGroupBox1.Controls.Add(this.btnThongKe);
            this.uiGroupBox1.Dock = DockStyle.Fill;
            this.uiGroupBox1.Location = new Point(0, 0);
            this.uiGroupBox1.Name = "uiGroupBox1";
            this.uiGroupBox1.Size = new Size(850, 0x38);
            this.uiGroupBox1.TabIndex = 3;
            this.uiGroupBox1.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2003;
            this.uiGroupBox2.Controls.Add(this.label7);
            this.uiGroupBox2.Controls.Add(this.label6);
            this.uiGroupBox2.Controls.Add(this.label80);
            this.uiGroupBox2.Controls.Add(this.label81);
            this.uiGroupBox2.Controls.Add(this.btnChuyen);
            this.uiGroupBox2.Controls.Add(this.txtMaBaMoi);
            this.uiGroupBox2.Controls.Add(this.txtMaKb);
            this.uiGroupBox2.Controls.Add(this.label5);
            this.uiGroupBox2.Controls.Add(this.label3);
            this.uiGroupBox2.Controls.Add(this.txtMaBaCu);
            this.uiGroupBox2.Controls.Add(this.label4);
            this.uiGroupBox2.Controls.Add(this.txtMaBn);
            this.uiGroupBox2.Controls.Add(this.label2);
            this.uiGroupBox2.Dock = DockStyle.Right;
            this.uiGroupBox2.Location = new Point(0x275, 0x20);
            this.uiGroupBox2.Name = "uiGroupBox2";
            this.uiGroupBox2.Size = new Size(0xdd, 0x296);
            this.uiGroupBox2.TabIndex = 4;
            this.uiGroupBox2.Text = "Chuyển mã bệnh án";
            this.uiGroupBox2.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2003;
            this.txtMaBn.CharacterCasing = CharacterCasing.Upper;
            this.txtMaBn.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.txtMaBn.ForeColor = Color.Black;
            this.txtMaBn.Location = new Point(0x65, 20);
            this.txtMaBn.Name = "txtMaBn";
            this.txtMaBn.ReadOnly = true;
            this.txtMaBn.Size = new Size(0x6d, 20);
            this.txtMaBn.TabIndex = 9;
            this.label2.AutoSize = true;
            this.label2.Location = new Point(0x11, 0x18);
            this.label2.Name = "label2";
            this.label2.Size = new Size(0x52, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Mã bệnh nhân :";
            this.txtMaKb.CharacterCasing = CharacterCasing.Upper;
            this.txtMaKb.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.txtMaKb.ForeColor = Color.Black;
            this.txtMaKb.Location = new Point(0x65, 0x2e);
            this.txtMaKb.Name = "txtMaKb";
            this.txtMaKb.ReadOnly = true;
            this.txtMaKb.Size = new Size(0x6d, 20);
            this.txtMaKb.TabIndex = 11;
            this.label3.AutoSize = true;
            this.label3.Location = new Point(15, 50);
            this.label3.Name = "label3";
            this.label3.Size = new Size(0x54, 13);
            this.label3.TabIndex = 10;
            this.label3.Text = "Mã khám bệnh :";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(14, 0x4c);
            this.label4.Name = "label4";
            this.label4.Size = new Size(0x55, 13);
            this.label4.TabIndex = 8;
            this.label4.Text = "Mã bệnh án cũ :";
            this.txtMaBaCu.CharacterCasing = CharacterCasing.Upper;
            this.txtMaBaCu.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.txtMaBaCu.ForeColor = Color.Blue;
            this.txtMaBaCu.Location = new Point(0x65, 0x48);
            this.txtMaBaCu.Name = "txtMaBaCu";
            this.txtMaBaCu.ReadOnly = true;
            this.txtMaBaCu.Size = new Size(0x6d, 20);
            this.txtMaBaCu.TabIndex = 9;
            this.label5.AutoSize = true;
            this.label5.Location = new Point(10, 0x66);
            this.label5.Name = "label5";
            this.label5.Size = new Size(0x59, 13);
            this.label5.TabIndex = 10;
            this.label5.Text = "Mã bệnh án mới :";
            this.txtMaBaMoi.CharacterCasing = CharacterCasing.Upper;
            this.txtMaBaMoi.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.txtMaBaMoi.ForeColor = Color.Red;
            this.txtMaBaMoi.Location = new Point(0x65, 0x62);
            this.txtMaBaMoi.Name = "txtMaBaMoi";
            this.txtMaBaMoi.Size = new Size(0x6d, 20);
            this.txtMaBaMoi.TabIndex = 11;
            this.btnChuyen.Anchor = AnchorStyles.Top;
            this.btnChuyen.Image = Properties.Resources.chuyen;
            this.btnChuyen.Location = new Point(10, 0x7c);
            this.btnChuyen.Name = "btnChuyen";
            this.btnChuyen.Size = new Size(0xc5, 30);
            this.btnChuyen.TabIndex = 12;
            this.btnChuyen.Text = "&Chuyển mã bệnh án";
            this.btnChuyen.VisualStyle = Janus.Windows.UI.VisualStyle.Office2007;
            this.btnChuyen.Click += new EventHandler(this.btnChuyen_Click);
            this.btnThongKe.Anchor = AnchorStyles.Top;
            this.btnThongKe.Image = Properties.Resources.Report16;
            this.btnThongKe.Location = new Point(0x145, 14);
            this.btnThongKe.Name = "btnThongKe";
            this.btnThongKe.Size = new Size(0xc9, 30);
            this.btnThongKe.TabIndex = 1;
            this.btnThongKe.Text = "&Xem danh sách bệnh nhân";
            this.btnThongKe.VisualStyle = Janus.Windows.UI.VisualStyle.Office2007;
            this.btnThongKe.Click += new EventHandler(this.btnThongKe_Click);
            this.label80.AutoSize = true;
            this.label80.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label80.Location = new Point(0x22, 0xc4);
            this.label80.Name = "label80";
            this.label80.Size = new Size(0x7c, 13);
            this.label80.TabIndex = 14;
            this.label80.Text = "Đã kết thúc bệnh án";
            this.label81.AutoSize = true;
            this.label81.BackColor = Color.FromArgb(0xff, 0xc0, 0xff);
            this.label81.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label81.Location = new Point(14, 0xc2);
            this.label81.Name = "label81";
            this.label81.Size = new Size(15, 15);
            this.label81.TabIndex = 13;
            this.label81.Text = "  ";
            this.label6.AutoSize = true;
            this.label6.BackColor = Color.White;
            this.label6.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
            this.label6.Location = new Point(14, 0xa7);
            this.label6.Name = "label6";
            this.label6.Size = new Size(15, 15);
            this.label6.TabIndex = 13;
            this.label6.Text = "  ";
            this.label7.AutoSize = true;
            this.label7.Font = new Font("Microsoft Sans Serif", 8.25f, FontStyle.Bold, GraphicsUnit.Point, 0);
            this.label7.Location = new Point(0x22, 0xa7);
            this.label7.Name = "label7";
            this.label7.Size = new Size(0x89, 13);
            this.label7.TabIndex = 14;
            this.label7.Text = "Chưa kết thúc bệnh án";
            base.AutoScaleDimensions = new SizeF(6f, 13f);
            base.AutoScaleMode = AutoScaleMode.Font;
            this.BackColor = SystemColors.Control;
            base.ClientSize = new Size(850, 750);
            base.Controls.Add(this.panel1);
            base.FormBorderStyle = FormBorderStyle.None;
            base.Name = "FrmHieuChinhBA";
            this.Text = "FrmBHYT";
            base.Load += new EventHandler(this.FrmBHYT_Load);
            ((ISupportInitialize) this.groupBox1).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((ISupportInitialize) this.dgBenhNhan).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((ISupportInitialize) this.mcboLoaiBa).EndInit();
            this.panel1.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            ((ISupportInitialize) this.uiGroupBox1).EndInit();
            this.uiGroupBox1.ResumeLayout(false);
            ((ISupportInitialize) this.uiGroupBox2).EndInit();
            this.uiGroupBox2.ResumeLayout(false);
            this.uiGroupBox2.PerformLayout();
            base.ResumeLayout(false);
        }
    }
}
