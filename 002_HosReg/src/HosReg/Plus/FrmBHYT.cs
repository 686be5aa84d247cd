/*
 * Shows a list of patients with BHYT cards, loaded through ClsBDmBenhNhan, and lets the user
 * cancel selected cards. On load, the year drop-down is filled with every year between the
 * smallest and largest card year. The filters are the duplicate check, the expiry check and the
 * checked years. Changing any filter, or pressing the list button, reruns loadBHYT, which replaces
 * the grid's data source. Cancelling walks the selected grid records, asks for confirmation once,
 * calls HuyThe for each record with a log entry, and then deletes the selection from the grid.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using OTH;
using LibraryApp;

namespace HosReg.Plus
{
    public class FrmBHYT : Form
    {
        /// <summary>
        /// Holds the latest result of GetBenhNhanBHYT, replaced on every loadBHYT call and bound
        /// directly to dgBenhNhan.
        /// </summary>
        DataTable dtBenhNhan;
        /// <summary>
        /// Account, machine name and module come from the constructor and are copied into the log
        /// hashtable of every card cancellation.
        /// </summary>
        string taikhoan;
        string tenmay;
        string module;
        DateTime ngaylv;
        private Janus.Windows.EditControls.UIGroupBox groupBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Panel panel5;
        private Janus.Windows.EditControls.UIButton btnHuy;
        private System.Windows.Forms.Panel panel3;
        private Janus.Windows.EditControls.UIGroupBox uiGroupBox1;
        private System.Windows.Forms.CheckBox ckhHetHan;
        private System.Windows.Forms.CheckBox chkTrung;
        private Janus.Windows.EditControls.UIButton btnThongKe;
        private Janus.Windows.GridEX.EditControls.CheckedComboBox cboNam;
        private System.Windows.Forms.Label label2;
        private Janus.Windows.GridEX.GridEX dgBenhNhan;
        /// <summary>
        /// A single instance serves all data calls of the form: the year range, the patient list
        /// and the cancellation.
        /// </summary>
        ClsBDmBenhNhan objBenhNhan = new ClsBDmBenhNhan();
        private System.ComponentModel.IContainer components = null;

        public FrmBHYT(DateTime pNgayLV, string pTaiKhoan, string pTenMay, string pModule)
        {
            InitializeComponent();
            this.taikhoan = pTaiKhoan;
            this.tenmay = pTenMay;
            this.module = pModule;
            ngaylv = pNgayLV;
        }

        private void loadBHYT()
        {
            // Builds a comma-separated list of quoted years, e.g. checking 2023 and 2024 gives
            // '2023','2024'; with nothing checked the empty string is passed on.
            string snam = "";
            if (cboNam.CheckedValues != null)
            {
                for (int cbo_i = 0; cbo_i < cboNam.CheckedValues.Length; cbo_i++)
                {
                    if (snam == "")
                        snam = snam + "'" + cboNam.CheckedValues[cbo_i] + "'";
                    else
                        snam = snam + ",'" + cboNam.CheckedValues[cbo_i] + "'";
                }
            }
            dtBenhNhan = objBenhNhan.GetBenhNhanBHYT(chkTrung.Checked, ckhHetHan.Checked, snam);
            dgBenhNhan.DataSource = dtBenhNhan;
            
        }

        private void FrmBHYT_Load(object sender, EventArgs e)
        {
            // FillNamKt turns the min and max card years from the data layer into one row per year
            // for the checked drop-down.
            cboNam.DropDownDataSource = FillNamKt(objBenhNhan.GetNamMinThe(), objBenhNhan.GetNamMaxThe());
        }

        private void huyThe(string pMabn, string pMathe)
        {
            // An empty patient code shows a message instead of calling HuyThe.
            if (pMabn != "")
            {
                Hashtable data = new Hashtable();
                data.Add("taikhoan", taikhoan);
                data.Add("tenmay", tenmay);
                data.Add("module", module);
                data.Add("tacvu", "Hủy thẻ BHYT");                
                data.Add("noidung", "Hủy thẻ: " + pMathe + " (" + pMabn + ")");
                
                objBenhNhan.HuyThe(pMabn,pMathe,data);
            }
            else
            {
                MsgBoxAdv.Information("Chưa chọn bệnh nhân hủy thẻ.");
             }
        }

        private void btnHuy_Click(object sender, EventArgs e)
        {
            // The wait indicator stays on from here until XWait.nowait at the end of the handler.
            XWait.wait();
          
            bool chon = false;
            string mabn = "";
            string mathe = "";
            DataRow r;
            foreach (Janus.Windows.GridEX.GridEXSelectedItem row in dgBenhNhan.SelectedItems)
            {
                // Only data records are processed; other row types in the selection are skipped.
                if (row.GetRow().RowType == Janus.Windows.GridEX.RowType.Record)
                {
                    // Confirmation is asked only at the first record. Declining breaks the loop
                    // before anything is cancelled, and chon stays false, so the grid is left
                    // untouched.
                    if (!chon)
                    {
                        if (MsgBoxAdv.Confirm("Anh/chị chắc chắn muốn hủy các thẻ BHYT đang chọn?"))
                        {
                            r = ((DataRowView)row.GetRow().DataRow).Row;
                            mabn = r["mabn"].ToString() ?? "";
                            mathe = r["mathe"].ToString() ?? "";
                            huyThe(mabn, mathe);
                            chon = true;                            
                        }
                        else
                        {
                            break;
                        }
                    }
                    else
                    {
                        r = ((DataRowView)row.GetRow().DataRow).Row;
                        mabn = r["mabn"].ToString() ?? "";
                        mathe = r["mathe"].ToString() ?? "";
                        huyThe(mabn, mathe);
                    }
                }
            }
            // Deletion is enabled only for this call, so the cancelled rows leave the grid and
            // UpdateData commits that; deletion is then switched off again.
            if (chon)
            {
                dgBenhNhan.RootTable.AllowDelete = Janus.Windows.GridEX.InheritableBoolean.True;
                dgBenhNhan.Delete();
                dgBenhNhan.UpdateData();
                dgBenhNhan.RootTable.AllowDelete = Janus.Windows.GridEX.InheritableBoolean.False;
            }
            chon = false;
            XWait.nowait();
        }

        /// <summary>
        /// Unlike the expiry checkbox, this reload is wrapped in the wait indicator.
        /// </summary>
        private void chkTrung_CheckedChanged(object sender, EventArgs e)
        {
            XWait.wait();
            loadBHYT();
            XWait.nowait();
        }

        private void dgBenhNhan_MouseClick(object sender, MouseEventArgs e)
        {
            // A right-click opens the shared ClsThamSo menu at the cursor, but only when the grid
            // has at least one record.
            if (e.Button == MouseButtons.Right)
                if(dgBenhNhan.RecordCount>0)
                ClsThamSo.showMenu(Control.MousePosition.X, Control.MousePosition.Y, true, true, false, false, dgBenhNhan);
        }

        private void ckhHetHan_CheckedChanged(object sender, EventArgs e)
        { 
            loadBHYT();
        }

        private void cboNam_ValueChanged(object sender, EventArgs e)
        {
            loadBHYT();
        }

        private void cboNam_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Swallows every key press, so years can be chosen only by checking them in the list.
            e.Handled = true;
        }

        /// <summary>
        /// Produces one row per year, both ends included: 2020 to 2022 gives three rows. If the
        /// start is greater than the end, the table is empty. The single column "nam" matches the
        /// drop-down's data and value member.
        /// </summary>
        private DataTable FillNamKt(int pBatDau, int pKetThuc)
        {
            DataTable dt = new System.Data.DataTable();
            dt.Columns.Add("nam");            
            for (int i = pBatDau; i <= pKetThuc; i++)
            {
                DataRow row = dt.NewRow();
                row["nam"] = i.ToString() ?? "";
                dt.Rows.Add(row);
            }
            // Marks the new rows as unchanged before the table is handed to the drop-down.
            dt.AcceptChanges();
            return dt;
        }

        private void btnThongKe_Click(object sender, EventArgs e)
        {
            loadBHYT();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the grid allows multiple selection with editing off, the drop-down
        /// reads the "nam" column, and the checkboxes, drop-down and buttons are wired to the
        /// handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            Janus.Windows.GridEX.GridEXLayout dgBenhNhan_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmBHYT));
            Janus.Windows.GridEX.GridEXLayout cboNam_DesignTimeLayout = new Janus.Windows.GridEX.GridEXLayout();
            this.groupBox1 = new Janus.Windows.EditControls.UIGroupBox();
            this.dgBenhNhan = new Janus.Windows.GridEX.GridEX();
            this.panel2 = new System.Windows.Forms.Panel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.ckhHetHan = new System.Windows.Forms.CheckBox();
            this.chkTrung = new System.Windows.Forms.CheckBox();
            this.cboNam = new Janus.Windows.GridEX.EditControls.CheckedComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel5 = new System.Windows.Forms.Panel();
            this.uiGroupBox1 = new Janus.Windows.EditControls.UIGroupBox();
            this.btnThongKe = new Janus.Windows.EditControls.UIButton();
            this.btnHuy = new Janus.Windows.EditControls.UIButton();
            ((System.ComponentModel.ISupportInitialize)(this.groupBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgBenhNhan)).BeginInit();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel5.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.uiGroupBox1)).BeginInit();
            this.uiGroupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.dgBenhNhan);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(0, 32);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(850, 662);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.Text = "Danh sách bệnh nhân BHYT";
            this.groupBox1.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2010;
            // 
            // dgBenhNhan
            // 
            this.dgBenhNhan.AllowEdit = Janus.Windows.GridEX.InheritableBoolean.False;
            this.dgBenhNhan.BuiltInTextsData = "<LocalizableData ID=\"LocalizableStrings\" Collection=\"true\"><RecordNavigator>Dòng:|/</RecordNavigator><FilterRowInfoText>Tìm kiếm</FilterRowInfoText></LocalizableData>";
            this.dgBenhNhan.ColumnAutoResize = true;
            dgBenhNhan_DesignTimeLayout.LayoutString = resources.GetString("dgBenhNhan_DesignTimeLayout.LayoutString");
            this.dgBenhNhan.DesignTimeLayout = dgBenhNhan_DesignTimeLayout;
            this.dgBenhNhan.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgBenhNhan.EditorsControlStyle.ButtonAppearance = Janus.Windows.GridEX.ButtonAppearance.Regular;
            this.dgBenhNhan.FilterMode = Janus.Windows.GridEX.FilterMode.Manual;
            this.dgBenhNhan.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F);
            this.dgBenhNhan.GroupByBoxVisible = false;
            this.dgBenhNhan.HeaderFormatStyle.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.dgBenhNhan.HideSelection = Janus.Windows.GridEX.HideSelection.HighlightInactive;
            this.dgBenhNhan.Location = new System.Drawing.Point(3, 16);
            this.dgBenhNhan.Name = "dgBenhNhan";
            this.dgBenhNhan.RecordNavigator = true;
            this.dgBenhNhan.RowHeaders = Janus.Windows.GridEX.InheritableBoolean.True;
            this.dgBenhNhan.SelectionMode = Janus.Windows.GridEX.SelectionMode.MultipleSelection;
            this.dgBenhNhan.Size = new System.Drawing.Size(844, 643);
            this.dgBenhNhan.TabIndex = 3;
            this.dgBenhNhan.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2010;
            this.dgBenhNhan.MouseClick += new System.Windows.Forms.MouseEventHandler(this.dgBenhNhan_MouseClick);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Controls.Add(this.panel3);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(850, 694);
            this.panel2.TabIndex = 1;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.ckhHetHan);
            this.panel3.Controls.Add(this.chkTrung);
            this.panel3.Controls.Add(this.cboNam);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(0, 0);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(850, 32);
            this.panel3.TabIndex = 3;
            // 
            // ckhHetHan
            // 
            this.ckhHetHan.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.ckhHetHan.AutoSize = true;
            this.ckhHetHan.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.ckhHetHan.ForeColor = System.Drawing.Color.Red;
            this.ckhHetHan.Location = new System.Drawing.Point(699, 9);
            this.ckhHetHan.Name = "ckhHetHan";
            this.ckhHetHan.Size = new System.Drawing.Size(141, 17);
            this.ckhHetHan.TabIndex = 259;
            this.ckhHetHan.Text = "Kiểm tra thẻ hết hạn";
            this.ckhHetHan.UseVisualStyleBackColor = true;
            this.ckhHetHan.CheckedChanged += new System.EventHandler(this.ckhHetHan_CheckedChanged);
            // 
            // chkTrung
            // 
            this.chkTrung.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.chkTrung.AutoSize = true;
            this.chkTrung.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.chkTrung.ForeColor = System.Drawing.Color.Red;
            this.chkTrung.Location = new System.Drawing.Point(556, 9);
            this.chkTrung.Name = "chkTrung";
            this.chkTrung.Size = new System.Drawing.Size(127, 17);
            this.chkTrung.TabIndex = 258;
            this.chkTrung.Text = "Kiểm tra trùng thẻ";
            this.chkTrung.UseVisualStyleBackColor = true;
            this.chkTrung.CheckedChanged += new System.EventHandler(this.chkTrung_CheckedChanged);
            // 
            // cboNam
            // 
            this.cboNam.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.cboNam.ButtonCancelText = "Bỏ qua";
            this.cboNam.ButtonOKText = "Chọn";
            this.cboNam.ComboStyle = Janus.Windows.GridEX.ComboStyle.DropDownList;
            cboNam_DesignTimeLayout.LayoutString = resources.GetString("cboNam_DesignTimeLayout.LayoutString");
            this.cboNam.DesignTimeLayout = cboNam_DesignTimeLayout;
            this.cboNam.DropDownDataMember = "nam";
            this.cboNam.DropDownValueMember = "nam";
            this.cboNam.Location = new System.Drawing.Point(338, 6);
            this.cboNam.Name = "cboNam";
            this.cboNam.SaveSettings = false;
            this.cboNam.Size = new System.Drawing.Size(200, 20);
            this.cboNam.TabIndex = 2;
            this.cboNam.TextAlignment = Janus.Windows.GridEX.TextAlignment.Center;
            this.cboNam.ValuesDataMember = null;
            this.cboNam.VisualStyle = Janus.Windows.GridEX.VisualStyle.Office2010;
            this.cboNam.ValueChanged += new System.EventHandler(this.cboNam_ValueChanged);
            this.cboNam.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.cboNam_KeyPress);
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label2.ForeColor = System.Drawing.Color.Blue;
            this.label2.Location = new System.Drawing.Point(165, 8);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(169, 16);
            this.label2.TabIndex = 1;
            this.label2.Text = "Thẻ hết hạn trong năm :";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Controls.Add(this.panel5);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(850, 750);
            this.panel1.TabIndex = 1;
            // 
            // panel5
            // 
            this.panel5.Controls.Add(this.uiGroupBox1);
            this.panel5.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.panel5.Location = new System.Drawing.Point(0, 694);
            this.panel5.Name = "panel5";
            this.panel5.Size = new System.Drawing.Size(850, 56);
            this.panel5.TabIndex = 0;
            // 
            // uiGroupBox1
            // 
            this.uiGroupBox1.Controls.Add(this.btnThongKe);
            this.uiGroupBox1.Controls.Add(this.btnHuy);
            this.uiGroupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.uiGroupBox1.Location = new System.Drawing.Point(0, 0);
            this.uiGroupBox1.Name = "uiGroupBox1";
            this.uiGroupBox1.Size = new System.Drawing.Size(850, 56);
            this.uiGroupBox1.TabIndex = 3;
            this.uiGroupBox1.VisualStyle = Janus.Windows.UI.Dock.PanelVisualStyle.Office2010;
            // 
            // btnThongKe
            // 
            this.btnThongKe.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnThongKe.Image = global::HosReg.Plus.Properties.Resources.Report16;
            this.btnThongKe.Location = new System.Drawing.Point(257, 13);
            this.btnThongKe.Name = "btnThongKe";
            this.btnThongKe.Size = new System.Drawing.Size(168, 30);
            this.btnThongKe.TabIndex = 1;
            this.btnThongKe.Text = "&Xem danh sách bệnh nhân";
            this.btnThongKe.VisualStyle = Janus.Windows.UI.VisualStyle.Office2010;
            this.btnThongKe.Click += new System.EventHandler(this.btnThongKe_Click);
            // 
            // btnHuy
            // 
            this.btnHuy.Anchor = System.Windows.Forms.AnchorStyles.Top;
            this.btnHuy.Image = global::HosReg.Plus.Properties.Resources.delete;
            this.btnHuy.Location = new System.Drawing.Point(426, 13);
            this.btnHuy.Name = "btnHuy";
            this.btnHuy.Size = new System.Drawing.Size(168, 30);
            this.btnHuy.TabIndex = 0;
            this.btnHuy.Text = "Hủy thẻ BHYT";
            this.btnHuy.VisualStyle = Janus.Windows.UI.VisualStyle.Office2010;
            this.btnHuy.Click += new System.EventHandler(this.btnHuy_Click);
            // 
            // FrmBHYT
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(850, 750);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.Name = "FrmBHYT";
            this.Text = "FrmBHYT";
            this.Load += new System.EventHandler(this.FrmBHYT_Load);
            ((System.ComponentModel.ISupportInitialize)(this.groupBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgBenhNhan)).EndInit();
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel5.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.uiGroupBox1)).EndInit();
            this.uiGroupBox1.ResumeLayout(false);
            this.ResumeLayout(false);
        }

    }
}
