/*
 * Validates the patient-edit form before its data is kept, and switches the form between browse
 * and edit mode. ktInput checks the fields in a fixed order and stops at the first failure: it
 * shows a message, moves focus to the offending control and returns false. For insured categories
 * it hands the assembled card number to ktTheBHYT, and it calls ktHanDung for the validity dates;
 * ktTheBHYT also calls ktHanDung. The checks read form state such as iBHYT, sMaDt, htDoiTuong,
 * dNgay and bBANT, and use objBenhNhan for lookups. Some checks also write state: ktInput sets
 * iTuyenCMKT and ktHanDung sets ngaygiahan.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using Janus.Windows.UI.Tab;
using Janus.Windows.UI;
using Janus.Windows.GridEX;
using Janus.Windows.EditControls;
using Janus.Windows.GridEX.EditControls;
using LibraryApp;

namespace HosReg.Plus
{
		public partial class FrmHieuChinhBN : Form
    {
        /// <summary>
        /// Returns true only when every check passes. Each branch returns on its own failure, so
        /// only the first failing field is reported and focused. When a later check depends on an
        /// earlier one, the earlier one has already passed by the time it runs.
        /// </summary>
        private bool ktInput()
        {
            if (this.txtHoLot.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Họ lót không thể rỗng.");
                this.txtHoLot.Focus();
                return false;
            }
            else if (this.txtTen.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Tên không thể rỗng.");
                this.txtTen.Focus();
                return false;
            }
            else if (this.mcboQuocGia.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Chưa chọn quốc tịch.");
                this.mcboQuocGia.Focus();
                return false;
            }
            else if (this.txtDiaChi.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Chưa nhập địa chỉ bệnh nhân.");
                this.txtDiaChi.Focus();
                return false;
            }
            else if (this.txtMaXa.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Chưa nhập phường xã bệnh nhân.");
                this.txtVietTat.Focus();
                return false;
            }
            else if (this.txtMaDToc.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Chưa nhập dân tộc bệnh nhân.");
                this.txtMaDToc.Focus();
                return false;
            }
            else if (this.txtMaTG.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Chưa nhập tôn giáo bệnh nhân.");
                this.txtMaTG.Focus();
                return false;
            }
            else if (this.txtMaNghe.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Chưa nhập nghề nghiệp bệnh nhân.");
                this.txtMaNghe.Focus();
                return false;
            }
            else if (this.txtMaCV.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Chưa nhập chức vụ bệnh nhân.");
                this.txtMaCV.Focus();
                return false;
            }
            else if ((this.optKhamLao.Checked || this.optLaoLanhThuoc.Checked) && this.txtMaBvDieuTriLao.Text.Trim() == "")
            {
                MsgBoxAdv.Information("Chưa nhập bệnh viện điều trị Lao.");
                this.txtMaBvDieuTriLao.Focus();
                return false;
            }
            else if (!this.optKhamLao.Checked && !this.optLaoLanhThuoc.Checked && this.txtMaBvDieuTriLao.Text.Trim() != "")
            {
                MsgBoxAdv.Information("Chưa xác nhận bệnh nhân khám Lao.");
                this.grpLao.Focus();
                return false;
            }
            else
            {
                // Prefixing "0" lets an empty parameter parse as 0 instead of throwing. For
                // example, "" becomes "0", which is 0, and "1" becomes "01", which is 1. Issue
                // date and place are then required only when an ID number was typed.
                if (Convert.ToDecimal("0" + ClsThamSo.GetThamSo("cccd.thongtin")) == 1)
                {
                    if (this.txtCMND.Text.Trim() != "")
                    {
                        if (this.cboNgayCap.IsNullDate)
                        {
                            MsgBoxAdv.Warning("Ngày cấp CMND/CCCD không được để trống.");
                            this.cboNgayCap.Focus();
                            return false;
                        }
                        else if (this.txtNoiCap.Text.Trim() == "")
                        {
                            MsgBoxAdv.Warning("Nơi cấp CMND/CCCD không được để trống.");
                            this.txtNoiCap.Focus();
                            return false;
                        }
                    }
                }
                Hashtable hshDoiTuong = null;
                hshDoiTuong = this.objBenhNhan.GetDoiTuong(this.txtMaDT.Text.Trim());
                // The null-conditional chain turns a missing "cccd_required" entry into "", so
                // only an explicit "1" makes the ID number mandatory for the chosen category.
                if ((hshDoiTuong["cccd_required"]?.ToString() ?? "") == "1" && this.txtCMND.Text.Trim() == "")
                {
                    MsgBoxAdv.Warning("CMND/CCCD không được để trống.");
                    this.txtCMND.Focus();
                    return false;
                }
                else
                {
                    // These checks run only when the category code in txtMaDT differs from the
                    // value held in sMaDt.
                    if (this.sMaDt != this.txtMaDT.Text.Trim())
                    {
                        if (this.txtBHMoi1.Text.Trim() != "" && (this.iBHYT == 1 || this.iBHYT == 2))
                        {
                            // iBHYT 1 looks the card prefix up under "01" and iBHYT 2 under "03".
                            // A null result means the prefix does not belong to that group.
                            ArrayList arrList = this.objBenhNhan.GetDMChuCai(this.txtBHMoi1.Text.Trim(), this.iBHYT == 1 ? "01" : "03", true);
                            if (arrList == null)
                            {
                                MsgBoxAdv.Information("Mã thẻ không phù hợp với đối tượng.");
                                this.txtBHMoi1.Focus();
                                return false;
                            }
                        }
                        // A category change is blocked when KtClsDaThu reports paid items and
                        // KtBANTTTNgay is false. If either result differs, the change passes.
                        if (this.objBenhNhan.KtClsDaThu(this.bBANT) && !this.objBenhNhan.KtBANTTTNgay(this.iMaBN, this.sNamkt))
                        {
                            MsgBoxAdv.Information("Có cận lâm sàng đã thu tiền, không thể thay đổi đối tượng.");
                            this.btnBoqua.Focus();
                            return false;
                        }
                        if (this.objBenhNhan.KtToa())
                        {
                            // A change is blocked when a prescription exists and either bBANT is
                            // false, or bBANT is true and the "bantsdthuoc" parameter is "1".
                            if (!this.bBANT || this.bBANT && ClsThamSo.GetThamSo("bantsdthuoc") == "1")
                            {
                                MsgBoxAdv.Information("Đã có toa thuốc lấy tại kho, không thể thay đổi đối tượng.");
                                this.btnBoqua.Focus();
                                return false;
                            }
                        }
                    }
                    // The six card parts are joined after trimming, so the result is empty only
                    // when all six boxes are blank.
                    string sBHData = this.txtBHMoi1.Text.Trim() + this.txtBHMoi2.Text.Trim() + this.txtBHMoi3.Text.Trim() + this.txtBHMoi4.Text.Trim() + this.txtBHMoi5.Text.Trim() + this.txtBHMoi6.Text.Trim();
                    bool bTheTamTE = false;
                    // bTheTamTE is false only when part 1 is "TE" and part 5 is "000" or blank.
                    // Any other prefix, or any other part-5 value with "TE", makes it true. The
                    // value controls the length and duplicate checks in ktTheBHYT.
                    bTheTamTE = !(this.txtBHMoi1.Text.Trim() == "TE") || !(this.txtBHMoi5.Text.Trim() == "000") && !(this.txtBHMoi5.Text.Trim() == "");
                    if ((this.iBHYT == 1 || this.iBHYT == 2) && sBHData == "")
                    {
                        MsgBoxAdv.Information("Chưa nhập thông tin thẻ BHYT.\nKiểm tra lại.");
                        this.txtBHMoi1.Focus();
                        return false;
                    }
                    else if (this.txtBHMoi1.Text.Trim() != "TE" && this.chkTheTam.Checked)
                    {
                        MsgBoxAdv.Information("Thẻ tạm chỉ có ở trẻ em.");
                        this.chkTheTam.Focus();
                        return false;
                    }
                    else
                    {
                        if (this.iBHYT == 1 || this.iBHYT == 2)
                        {
                            if (!this.ktTheBHYT(sBHData, bTheTamTE))
                                return false;
                        }
                        // A "cothe" value of 1 in htDoiTuong requires a card even when iBHYT is
                        // neither 1 nor 2. A missing key reads as 0 through the "0" prefix.
                        // ktHanDung can run again here after ktTheBHYT has already called it.
                        if (Convert.ToInt32("0" + this.htDoiTuong["cothe"]?.ToString()) == 1)
                        {
                            if (sBHData == "")
                            {
                                MsgBoxAdv.Information("Chưa nhập thẻ.\nKiểm tra lại.");
                                this.txtBHMoi1.Focus();
                                return false;
                            }
                            else if (!this.ktHanDung())
                            {
                                return false;
                            }
                            else if (this.txtMaBVDK.Text.Trim() == "")
                            {
                                MsgBoxAdv.Information("Mã bệnh viện đăng ký ban đầu không đúng.\nKiểm tra lại.");
                                this.txtMaBVDK.Focus();
                                return false;
                            }
                        }
                        if (this.iBHYT == 1 || this.iBHYT == 2)
                        {
                            // The route check is skipped only when the prefix is "TE" and
                            // iTreEmChonTuyen is 1. Otherwise, choosing off-route while the
                            // registration and examining hospital codes are equal is rejected.
                            if (!(this.txtBHMoi1.Text.Trim() == "TE") || !(this.iTreEmChonTuyen == 1))
                            {
                                if (this.txtMaBVDK.Text.Trim() == this.txtMaBVKB.Text.Trim() && this.optTraiTuyen.Checked)
                                {
                                    MsgBoxAdv.Information("Tuyến khám bệnh chưa đúng.\nKiểm tra lại.");
                                    return false;
                                }
                            }
                            // A referral source is required only when all of these hold: the field
                            // is empty, the registration hospital differs from the examining one,
                            // same-route is chosen, emergency is unchecked, the mcboSS/iTuyenBv
                            // condition holds, "bbnhapnoigt" is "1", grpTuyen is enabled, and the
                            // transfer state is neither "6" nor "0".
                            if (this.txtMaNoiGT.Text.Trim() == "" && this.txtMaBVDK.Text.Trim() != this.txtMaBVKB.Text.Trim() && this.optCungTuyen.Checked && !this.chkCapCuu.Checked && (!((this.mcboSS.Value?.ToString() ?? "") != "") || this.iTuyenBv != 2) && ClsThamSo.GetThamSo("bbnhapnoigt") == "1" && this.grpTuyen.Enabled && ((this.mcboTTChuyenTuyen.Value?.ToString() ?? "") != "6" && (this.mcboTTChuyenTuyen.Value?.ToString() ?? "") != "0"))
                            {
                                MsgBoxAdv.Information("Chưa nhập nơi giới thiệu.\nKiểm tra lại.");
                                this.txtMaNoiGT.Focus();
                                return false;
                            }
                        }
                        // iTuyenCMKT is overwritten only when the lookup returns a table. A null
                        // lookup leaves the earlier value in place, so a previously stored nonzero
                        // level still passes.
                        if (ClsThamSo.GetThamSo("cv.thongtu14") == "1" && this.txtMaNoiGT.Text.Trim() != "")
                        {
                            Hashtable hshBenhVienTT = new Hashtable();
                            hshBenhVienTT = this.objBenhNhan.GetBenhVienTT(this.txtMaNoiGT.Text.Trim());
                            if (hshBenhVienTT != null)
                            {
                                this.iTuyenCMKT = Convert.ToInt32("0" + (hshBenhVienTT["tuyencmkt"]?.ToString() ?? ""));
                            }
                            if (this.iTuyenCMKT == 0)
                            {
                                MsgBoxAdv.Information("Chưa cập nhật giá trị tuyến chuyên môn kỹ thuật của bệnh viện chuyển đến.");
                                this.txtMaNoiGT.Focus();
                                return false;
                            }
                        }
                        // Reaching this point means every applicable check passed.
                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Validates the card parts for insured categories and returns false at the first failure
        /// after showing a message. sMaThe is the joined six-part number built by ktInput.
        /// </summary>
        private bool ktTheBHYT(string sMaThe, bool bTheTamTE)
        {
            ArrayList arrList = this.objBenhNhan.GetDMChuCai(this.txtBHMoi1.Text.Trim(), true);
            if (arrList == null)
            {
                MsgBoxAdv.Information("Mã chữ cái không đúng.\nKiểm tra lại.");
                this.txtBHMoi1.Focus();
                return false;
            }
            else
            {
                // The "0" prefix turns a blank box into 0, which fails the 1–9 range. For example,
                // "4" becomes "04", which is 4 and passes. Text that is not a number makes
                // Convert.ToInt32 throw rather than return false.
                int iQuyenLoi = Convert.ToInt32("0" + this.txtBHMoi2.Text.Trim());
                if (iQuyenLoi < 1 || iQuyenLoi > 9)
                {
                    MsgBoxAdv.Information("Mã quyền lợi không đúng.\nKiểm tra lại.");
                    this.txtBHMoi2.Focus();
                    return false;
                }
                else if (this.objBenhNhan.GetVanChuyen(this.txtBHMoi1.Text.Trim(), this.txtBHMoi2.Text.Trim()) == null)
                {
                    MsgBoxAdv.Information("Mã chữ cái và mã quyền lợi không tồn tại.\nLiên hệ quản trị hệ thống.");
                    this.txtBHMoi2.Focus();
                    return false;
                }
                else if (!this.bBANT && Convert.ToDecimal("0" + this.objBenhNhan.GetPTThuHienTai(this.txtMabn.Text.Trim(), this.txtMakb.Text.Trim())) != this.objBenhNhan.benhnhan.Ptthu && this.objBenhNhan.KtThuNgoaiTru(this.txtMabn.Text.Trim(), this.txtMakb.Text.Trim(), false))
                {
                    MsgBoxAdv.Information("Bệnh nhân đã có phiếu thu.\nKhông thể hiệu chỉnh thông tin làm thay đổi % cùng chi trả.");
                    this.txtBHMoi1.Focus();
                    return false;
                }
                else if (!(sMaThe.Length == 15) & bTheTamTE && this.sMaBvKb != "60152")
                {
                    MsgBoxAdv.Information("Thẻ bảo hiểm không đủ độ dài.\nKiểm tra lại.");
                    this.txtBHMoi1.Focus();
                    return false;
                }
                else
                {
                    if (this.txtBHMoi1.Text.Trim() != "")
                    {
                        // This repeats the group check from ktInput, so it also runs when the
                        // category code is unchanged.
                        ArrayList arrList1 = this.objBenhNhan.GetDMChuCai(this.txtBHMoi1.Text.Trim(), this.iBHYT == 1 ? "01" : "03", true);
                        if (arrList1 == null)
                        {
                            MsgBoxAdv.Information("Mã thẻ không phù hợp với đối tượng.");
                            this.txtBHMoi1.Focus();
                            return false;
                        }
                    }
                    if (!this.ktHanDung())
                    {
                        return false;
                    }
                    else if (this.txtMaBVDK.Text.Trim() == "")
                    {
                        MsgBoxAdv.Information("Mã bệnh viện đăng ký ban đầu không đúng.\nKiểm tra lại.");
                        this.txtMaBVDK.Focus();
                        return false;
                    }
                    else if (bTheTamTE && this.objBenhNhan.KtExistBHYT(this.txtMabn.Text.Trim(), sMaThe))
                    {
                        MsgBoxAdv.Information("Mã thẻ BHYT đã tồn tại.\nKiểm tra lại.");
                        this.txtBHMoi1.Focus();
                        return false;
                    }
                    else if (this.chkCapCuu.Checked && this.optTraiTuyen.Checked)
                    {
                        MsgBoxAdv.Information("Bệnh nhân trạng thái cấp cứu phải cùng tuyến.\nKiểm tra lại.");
                        this.optCungTuyen.Focus();
                        return false;
                    }
                    else
                        return true;
                }
            }
        }

        /// <summary>
        /// Checks the card validity period against dNgay and the birth date, and returns false with
        /// a message on the first problem.
        /// </summary>
        private bool ktHanDung()
        {
            if (this.ccboNgayBD.IsNullDate)
            {
                MsgBoxAdv.Information("Chưa có ngày bắt đầu hạn dùng thẻ BHYT.");
                this.ccboNgayBD.Focus();
                return false;
            }
            else if (this.ccboNgayKT.IsNullDate)
            {
                MsgBoxAdv.Information("Chưa có ngày kết thúc hạn dùng thẻ BHYT.");
                this.ccboNgayKT.Focus();
                return false;
            }
            else if (this.ccboNgayBD.Value >= this.ccboNgayKT.Value)
            {
                MsgBoxAdv.Information("Ngày bắt đầu không thể bằng hoặc lớn hơn ngày kết thúc.");
                this.ccboNgayBD.Focus();
                return false;
            }
            else if (this.ccboNgayBD.Value > this.dNgay)
            {
                MsgBoxAdv.Information("Ngày bắt đầu không thể lớn hơn ngày hiện tại.");
                this.ccboNgayBD.Focus();
                return false;
            }
            else
            {
                // The expiry check is skipped only when iBHYT is 2 and "giahanthete" is "1".
                if (this.iBHYT != 2 || !(ClsThamSo.GetThamSo("giahanthete") == "1"))
                {
                    if (this.dNgay > this.ccboNgayKT.Value)
                    {
                        // For an expired card, an extension date from GetNgayGiaHan is stored in
                        // ngaygiahan. With that date present, the card is rejected only when its
                        // end date equals the fixed date in the code and the extension is before
                        // dNgay. Without an extension, any card that ended before dNgay is
                        // rejected.
                        if ((this.objBenhNhan.GetNgayGiaHan(this.txtBHMoi1.Text.Trim(), this.txtBHMoi2.Text.Trim())?.ToString() ?? "") != "")
                        {
                            this.ngaygiahan = (DateTime)this.objBenhNhan.GetNgayGiaHan(this.txtBHMoi1.Text.Trim(), this.txtBHMoi2.Text.Trim());
                            if (this.ccboNgayKT.Value == new DateTime(2015, 12, 31) && this.ngaygiahan < this.dNgay)
                            {
                                MsgBoxAdv.Information("Thẻ đã hết hạn sử dụng.");
                                this.ccboNgayKT.Focus();
                                return false;
                            }
                        }
                        else
                        {
                            MsgBoxAdv.Information("Thẻ đã hết hạn sử dụng.");
                            this.ccboNgayKT.Focus();
                            return false;
                        }
                    }
                }
                // This runs even when the expiry check was skipped: a validity start earlier than
                // the birth date fails.
                if (this.ccboNgayBD.Value < this.ccboNgaySinh.Value)
                {
                    MsgBoxAdv.Information("Hạn dùng không thể nhỏ hơn ngày sinh.");
                    this.ccboNgayBD.Focus();
                    return false;
                }
                else
                    return true;
            }
        }

        /// <summary>
        /// pChinh true puts the form into edit mode: the patient grid and update button are
        /// disabled, the edit button is hidden, and save and cancel are shown. false restores the
        /// reverse.
        /// </summary>
        private void statusControl(bool pChinh)
        {
            this.dgBenhNhan.Enabled = !pChinh;
            this.btnCapNhat.Enabled = !pChinh;
            this.btnChinh.Visible = !pChinh;
            this.btnLuu.Visible = pChinh;
            this.btnBoqua.Visible = pChinh;
        }
    }
}
