/*
 * Switches the patient-edit form between view mode and edit mode. When flag is true, most inputs
 * become read-only or disabled, and bChinh is set to the opposite value. A few controls follow
 * extra rules. The patient-type code and exam-fee button depend on bChinhDoiTuong. The
 * insurance-card controls depend on whether a card number is entered. The route group depends on a
 * computed condition.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

using OTH.Adapter;
using LibraryApp;
using OTH;
using Janus.Windows.GridEX.EditControls;
using Janus.Windows.GridEX;

using System.Xml.Serialization;


namespace HosReg.Plus
{
    public partial class FrmHieuChinhBN : Form
    {
        /// <summary>
        /// Set trạng thái ReadOnly cho các control.
        /// </summary>
        /// <param name="flag"></param>
        private void setReadOnly(bool flag)
        {
            // bChinh holds the inverse of flag, so it is true while the form is editable.
            bChinh = !flag;
            txtHoLot.ReadOnly = flag;
            txtTen.ReadOnly = flag;
            ccboNgaySinh.ReadOnly = flag;
            numTuoi.Enabled = !flag;
            mcboDvtuoi.Enabled = !flag;
            mcboGioiTinh.Enabled = !flag;
            mcboQuocGia.Enabled = !flag;
            chkCapCuu.Enabled = !flag;
            chkNamSinh.Enabled = !flag;


            // Địa chỉ
            txtDiaChi.ReadOnly = flag;
            txtMaHoNgheo.ReadOnly = flag;
            txtVietTat.ReadOnly = flag;//Phường xã
            txtMaXa.ReadOnly = flag;//Phường xã
            txtPhuongXa.ReadOnly = flag;

            // Liên hệ
            txtGiayKS.ReadOnly = flag;
            txtMaBVCap.ReadOnly = flag;
            txtDienThoai.ReadOnly = flag;
            txtEmail.ReadOnly = flag;
            txtCMND.ReadOnly = flag;
            txtNoiCap.ReadOnly = flag;
            txtSoBHXH.ReadOnly = flag;

            // Thông tin khác
            txtMaDToc.ReadOnly = flag;
            txtMaTG.ReadOnly = flag;
            txtMaNghe.ReadOnly = flag;
            txtMaCV.ReadOnly = flag;
            txtNoiCT.ReadOnly = flag;
            txtBacLuong.ReadOnly = flag;
            txtDiaChiNoiCT.ReadOnly = flag;
            txtMaNoiGT.ReadOnly = flag;
            txtSoChuyenTuyenTD.ReadOnly = flag;
            mcboTTChuyenTuyen.ReadOnly = flag;
            txtGiayLuu.ReadOnly = flag;
            chkXNGiayLuu.Enabled = !flag;
            btnGiayLuu.Enabled = !flag;
            cboDTTuNgay.Enabled = !flag;
            cboDTDenNgay.Enabled = !flag;
            btnGiayCv.Enabled = !flag;
            cboNgayCap.Enabled = !flag;

            txtChanDoanTD.ReadOnly = flag;
            txtLoaiQH.ReadOnly = flag;
            txtTenQH.ReadOnly = flag;
            txtDiaChiQH.ReadOnly = flag;
            txtDienThoaiQH.ReadOnly = flag;
            txtCMQH.ReadOnly = flag;

            // This control is inverted compared with the others: the route-check button is enabled
            // only when flag is true, that is, in view mode.
            btnCheckThongTuyen.Enabled = flag;

            numChieuCao.ReadOnly = flag;
            numCanNang.ReadOnly = flag;
            numVongNguc.ReadOnly = flag;
            numVongDau.ReadOnly = flag;
            numHuyetAp.ReadOnly = flag;
            numNhietDo.ReadOnly = flag;
            numMach.ReadOnly = flag;
            numNhipTho.ReadOnly = flag;

            txtHb.ReadOnly = flag;
            txtFio2.ReadOnly = flag;

            this.grpLao.Enabled = !flag;
            // Because of the bitwise and, these two controls are read-only only when flag is true
            // and bBANT is false. If bBANT is true, they stay editable even in view mode.
            this.txtMaBvDieuTriLao.ReadOnly = (flag & !bBANT);
            this.ccboNgayChungNhanLao.ReadOnly = (flag & !bBANT);

            // When bChinhDoiTuong is false, the code box and the fee button stay locked whatever
            // flag is.
            if (this.bChinhDoiTuong)
            {
                txtMaDT.ReadOnly = flag;
                txtCongKham.ButtonEnabled = !flag;
            }
            else
            {
                txtMaDT.ReadOnly = true;
                txtCongKham.ButtonEnabled = false;
            }


            // With no card number, every card-date, hospital and SS control is disabled.
            // chkMienGiam, cboNgayMien, cboNgay5Nam and chkTheTam are set only in the else branch,
            // so here they keep their earlier state.
            if (txtThe.Text.Trim() == "")
            {
                palBHMoi.Enabled = false;
                ccboNgayBD.Enabled = false;
                ccboNgayKT.Enabled = false;
                txtMaBVDK.Enabled = false;
                mcboSS.Enabled = false;
                // The route group opens only in edit mode and only when txtGiayKS has text.
                grpTuyen.Enabled = (txtGiayKS.Text.Trim() != "" && !flag);
            }
            else
            {
                palBHMoi.Enabled = !flag;
                ccboNgayBD.Enabled = !flag;
                ccboNgayKT.Enabled = !flag;
                txtMaBVDK.Enabled = !flag;
                mcboSS.Enabled = !flag;
                chkMienGiam.Enabled = !flag;
                cboNgayMien.Enabled = !flag;
                cboNgay5Nam.Enabled = !flag;
                chkTheTam.Enabled = !flag;

                // When m is true, the route group is locked even in edit mode. Any one of four
                // cases sets m: a non-TE card whose registered hospital equals txtMaBVKB; a non-TE
                // card whose hospital row from GetBenhVienBH has cungtuyen "1"; a TE card at the
                // same hospital while iTreEmChonTuyen is 0; or any mcboSS value while iTuyenBv is
                // 2. Example: prefix "DN" with both codes "79001" gives m true.
                bool m = ((txtBHMoi1.Text.Trim() != "TE") && (txtMaBVDK.Text.Trim() == txtMaBVKB.Text.Trim()))
                    || ((txtBHMoi1.Text.Trim() != "TE") && (objBenhNhan.GetBenhVienBH(txtMaBVDK.Text.Trim(), chkTheTam.Checked) != null) && (Convert.ToString(objBenhNhan.GetBenhVienBH(txtMaBVDK.Text.Trim(), chkTheTam.Checked)["cungtuyen"]) == "1"))
                    || ((txtBHMoi1.Text.Trim() == "TE") && (txtMaBVDK.Text.Trim() == txtMaBVKB.Text.Trim()) && (this.iTreEmChonTuyen == 0))
                    || ((((mcboSS.Value == null) ? "" : mcboSS.Value.ToString()) != "") && (this.iTuyenBv == 2));
                grpTuyen.Enabled = !m && !flag;
            }

            // The edit button follows the grid row count, not flag.
            btnChinh.Enabled = dgBenhNhan.RowCount > 0;
        }

    }
}
