/*
 * Lists the visits that GetBenhNhanSuCo returns for the chosen dates, statistics month and
 * contract units, then unlocks the rows selected in the grid one by one through FixSuCo. Each
 * unlock carries a log entry naming the account, machine and module given to the constructor. The
 * list is reloaded after every unlock run, so it shows the current state.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using LibraryApp;

namespace HosReg.Plus
{
    /// <summary>
    /// Unlocks visits left "in examination": lists them for the statistics month and sets each
    /// chosen visit's state again from what it holds (ClsBDmBenhNhan.FixSuCo).
    /// </summary>
    public partial class FrmMoKhoaDangKham : Form
    {
        private ClsBDmBenhNhan objBenhNhan = new ClsBDmBenhNhan();
        private DataTable dtBenhNhan;
        /// <summary>
        /// taikhoan, tenmay and module go only into the log entry of each unlock; thangkt goes into
        /// the list query.
        /// </summary>
        private string taikhoan, tenmay, module, thangkt;

        public FrmMoKhoaDangKham(DateTime pNgayLV, string pTaiKhoan, string pTenMay, string pModule, string pThangKT, string pThangNam)
        {
            InitializeComponent();
            taikhoan = pTaiKhoan;
            tenmay = pTenMay;
            module = pModule;
            thangkt = pThangKT;
            // From the first day of the statistics month ("m/yyyy") to the working day.
            ccboTuNgay.Value = (DateTime)objBenhNhan.GetNgayThongKe(pThangNam)["tungay"];
            ccboDenNgay.Value = pNgayLV;
            cboDonVi.DropDownDataSource = objBenhNhan.GetDonViHdComBoHT();
            cboDonVi.DropDownValueMember = "madvhd";
        }

        private void loadBenhNhan()
        {
            // The contract units go into the SQL as a quoted list: 'A','B'.
            string sDonVi = cboDonVi.CheckedValues == null ? "" : string.Join(",", cboDonVi.CheckedValues.Select(v => "'" + v.ToString().Replace("'", "''") + "'"));
            dtBenhNhan = objBenhNhan.GetBenhNhanSuCo(ccboTuNgay.Value, ccboDenNgay.Value, thangkt, sDonVi);
            dgBenhNhan.DataSource = dtBenhNhan;
        }

        private void btnThongKe_Click(object sender, EventArgs e)
        {
            loadBenhNhan();
        }

        private void btnMoKhoa_Click(object sender, EventArgs e)
        {
            if (dgBenhNhan.SelectedItems.Count == 0)
            {
                MsgBoxAdv.Information("Chưa chọn bệnh nhân cần mở khóa.");
                return;
            }
            if (!MsgBoxAdv.Confirm("Mở khóa đang khám cho các bệnh nhân đang chọn?")) return;
            // FixSuCo is called before the and, so every selected row is still unlocked after one
            // fails; bOk only records whether all succeeded, and the success message shows only
            // then.
            bool bOk = true;
            foreach (GridEXSelectedItem item in dgBenhNhan.SelectedItems)
            {
                // The grid is bound to a DataTable, so each row's DataRow is a DataRowView, and
                // its Row gives the column values.
                DataRow r = ((DataRowView)item.GetRow().DataRow).Row;
                Hashtable ht = new Hashtable();
                ht.Add("taikhoan", taikhoan);
                ht.Add("tenmay", tenmay);
                ht.Add("module", module);
                ht.Add("tacvu", "Mở khóa đang khám");
                ht.Add("noidung", "Bệnh nhân: [" + r["mabn"] + "][" + r["makb"] + "] phòng [" + r["maphong"] + "]");
                // Appending "" turns a DBNull column into an empty string instead of failing.
                bOk = objBenhNhan.FixSuCo(r["mabn"] + "", r["makb"] + "", r["maphong"] + "", ht) && bOk;
            }
            if (bOk) MsgBoxAdv.Information("Mở khóa thành công.");
            loadBenhNhan();
        }
    }
}
