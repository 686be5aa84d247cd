/*
 * The form opens with both dates on the working day passed in and type "0" chosen. taikhoan,
 * tenmay and module are kept only to build the log entry for chuyenMaIcd. Listing calls GetBenh
 * with the dates, the old code and the type, and binds the patient and visit boxes to the result
 * so that the current grid row fills them. A change needs a chosen patient, a new code that
 * KtMaIcd accepts, and a confirmation. On success the list is reloaded.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using LibraryApp;

namespace HosReg.Plus
{
    /// <summary>
    /// Replaces a diagnosis code (ICD) on a visit or an inpatient record: lists the ones of a date
    /// range that carry the code and changes it on the chosen one (ClsBDmBenhNhan.chuyenMaIcd).
    /// </summary>
    public partial class FrmChuyenICD : Form
    {
        private ClsBDmBenhNhan objBenhNhan = new ClsBDmBenhNhan();
        private DataTable dtBenhNhan;
        private string taikhoan, tenmay, module;

        public FrmChuyenICD(DateTime pNgayLV, string pTaiKhoan, string pTenMay, string pModule)
        {
            InitializeComponent();
            taikhoan = pTaiKhoan;
            tenmay = pTenMay;
            module = pModule;
            ccboTuNgay.Value = pNgayLV;
            ccboDenNgay.Value = pNgayLV;
            DataTable dt = new DataTable();
            dt.Columns.Add("loai");
            dt.Columns.Add("diengiai");
            dt.Rows.Add("0", "Ngoại trú");
            dt.Rows.Add("1", "Nội trú");
            mcboLoai.DataSource = dt;
            mcboLoai.ValueMember = "loai";
            mcboLoai.DisplayMember = "diengiai";
            mcboLoai.Value = "0";
        }

        private void loadBenh()
        {
            dtBenhNhan = objBenhNhan.GetBenh(ccboTuNgay.Value, ccboDenNgay.Value, txtMaIcdCu.Text.Trim(), mcboLoai.Value + "");
            dgBenhNhan.DataSource = dtBenhNhan;
            // A Text property can hold only one binding, so the old bindings are cleared before
            // rebinding.
            txtMaBn.DataBindings.Clear();
            txtMaKb.DataBindings.Clear();
            txtMaBn.Text = txtMaKb.Text = "";    // an empty list binds nothing: no patient is left chosen
            txtMaBn.DataBindings.Add("Text", dtBenhNhan, "mabn");
            txtMaKb.DataBindings.Add("Text", dtBenhNhan, "makb");
        }

        private void btnThongKe_Click(object sender, EventArgs e)
        {
            loadBenh();
        }

        private void btnChuyen_Click(object sender, EventArgs e)
        {
            string sMaBn = txtMaBn.Text.Trim(), sMaKb = txtMaKb.Text.Trim(), sCu = txtMaIcdCu.Text.Trim(), sMoi = txtMaIcdMoi.Text.Trim();
            if (sMaBn == "")
            {
                MsgBoxAdv.Information("Chưa chọn bệnh nhân.");
            }
            else if (sMoi == "" || !objBenhNhan.KtMaIcd(sMoi))
            {
                // An empty code is refused without calling KtMaIcd.
                MsgBoxAdv.Information("Mã ICD mới không có trong danh mục.");
                txtMaIcdMoi.Focus();
            }
            else if (MsgBoxAdv.Confirm("Bạn muốn đổi chẩn đoán của bệnh nhân?"))
            {
                Hashtable ht = new Hashtable();
                ht.Add("taikhoan", taikhoan);
                ht.Add("tenmay", tenmay);
                ht.Add("module", module);
                ht.Add("tacvu", "Đổi chẩn đoán");
                // For example, patient A, visit B and codes X to Y log "Bệnh nhân: [A][B] đổi mã
                // ICD từ [X] thành [Y]".
                ht.Add("noidung", "Bệnh nhân: [" + sMaBn + "][" + sMaKb + "] đổi mã ICD từ [" + sCu + "] thành [" + sMoi + "]");
                // Adding "" turns a null value into text, so the inpatient flag is true only when
                // the type is "1".
                if (objBenhNhan.chuyenMaIcd(sMaBn, sMaKb, sCu, sMoi, mcboLoai.Value + "" == "1", ht))
                {
                    txtMaIcdMoi.Text = "";
                    MsgBoxAdv.Information("Đổi chẩn đoán thành công.");
                    loadBenh();
                }
            }
        }
    }
}
