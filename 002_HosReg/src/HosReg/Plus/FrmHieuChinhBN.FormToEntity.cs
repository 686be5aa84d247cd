/*
 * Copies the patient-edit form's controls and the selected dgBenhNhan grid row into
 * objBenhNhan.benhnhan, and builds an audit entry describing what changed. Strings are trimmed.
 * Numeric text gets a "0" prefix so that empty input converts to 0, and empty date pickers become
 * null. Insurance-derived values are computed from iBHYT, iHangBv, iQlvc, configuration parameters
 * and lookups on objBenhNhan: card number, validity dates, transport flag, co-payment and budget
 * percentages. Order matters: Mathe must be final before the dates, Mabvdk and Ptthu are derived;
 * Mienchitra must be set before it zeroes the percentages; every field must be filled before the
 * log compares them against the pre-edit values in htBenhNhan.
 */
namespace HosReg.Plus
{
    using DataAccess;
    using LibraryApp;
    using System;
    using System.Collections;
    using System.Data;
    using System.IO;
    using System.Windows.Forms;

    public partial class FrmHieuChinhBN : Form
    {
        /// <summary>
        /// Fills every field from the current control state and overwrites whatever benhnhan held
        /// before. It reads htBenhNhan and htDoiTuong by key, so both are expected to be loaded
        /// before it runs.
        /// </summary>
        private void setDmBenhNhan()
        {
            // Prefixing "0" lets a null or empty grid value convert to 0: "0"+"" gives "0", which
            // is 0, and "0"+"1" gives "01", which is 1. The flag is true when the row's bant is
            // non-zero.
            bool flag = Convert.ToInt32("0" + this.dgBenhNhan.GetValue("bant")) != 0;
            this.objBenhNhan.benhnhan.Mabn = this.txtMabn.Text.Trim();
            // When bant is set, the record's Makb comes from the grid's maba column instead of the
            // editable text box.
            this.objBenhNhan.benhnhan.Makb = flag ? (this.dgBenhNhan.GetValue("maba")?.ToString() ?? "") : this.txtMakb.Text.Trim();
            this.objBenhNhan.benhnhan.Maba = (this.dgBenhNhan.GetValue("maba")?.ToString() ?? "");
            this.objBenhNhan.benhnhan.Id = this.txtId.Text.Trim();
            this.objBenhNhan.benhnhan.Holot = this.txtHoLot.Text.Trim();
            this.objBenhNhan.benhnhan.Ten = this.txtTen.Text.Trim();
            // Unlike the other dates, the birth date is always taken from the picker and is never
            // nulled.
            this.objBenhNhan.benhnhan.Ngaysinh = new DateTime?(this.ccboNgaySinh.Value);
            this.objBenhNhan.benhnhan.Gioitinh = Convert.ToInt32("0" + this.mcboGioiTinh.Value);
            this.objBenhNhan.benhnhan.Maqg = (this.mcboQuocGia.Value?.ToString() ?? "");
            this.objBenhNhan.benhnhan.Diachi = this.txtDiaChi.Text.Trim();
            this.objBenhNhan.benhnhan.Maxa = this.txtMaXa.Text.Trim();
            this.objBenhNhan.benhnhan.Dienthoai = this.txtDienThoai.Text.Trim();
            this.objBenhNhan.benhnhan.Email = this.txtEmail.Text.Trim();
            this.objBenhNhan.benhnhan.Cmnd = this.txtCMND.Text.Trim();
            this.objBenhNhan.benhnhan.Noicap = this.txtNoiCap.Text.Trim();
            // An empty picker stores null rather than the picker's default Value.
            if (this.cboNgayCap.IsNullDate)
            {
                this.objBenhNhan.benhnhan.Ngaycap = null;
            }
            else
            {
                this.objBenhNhan.benhnhan.Ngaycap = new DateTime?(this.cboNgayCap.Value);
            }
            this.objBenhNhan.benhnhan.Bhxh = this.txtSoBHXH.Text.Trim();
            this.objBenhNhan.benhnhan.Giayks = this.txtGiayKS.Text.Trim();
            this.objBenhNhan.benhnhan.Noict = this.txtNoiCT.Text.Trim();
            this.objBenhNhan.benhnhan.Bacluong = this.txtBacLuong.Text.Trim();
            this.objBenhNhan.benhnhan.Diachinoict = this.txtDiaChiNoiCT.Text.Trim();
            // The room code comes from the grid row, so this form does not change it.
            this.objBenhNhan.benhnhan.Maphong = (this.dgBenhNhan.GetValue("maphong")?.ToString() ?? "");
            this.objBenhNhan.benhnhan.Manoigt = this.txtMaNoiGT.Text.Trim();
            this.objBenhNhan.benhnhan.Noigt = this.txtNoiGT.Text.Trim();
            this.objBenhNhan.benhnhan.Socttd = this.txtSoChuyenTuyenTD.Text.Trim();
            this.objBenhNhan.benhnhan.Trangthaichuyentuyen = (this.mcboTTChuyenTuyen.Value?.ToString() ?? "");
            this.objBenhNhan.benhnhan.Giayxacnhancutru = (this.chkXNGiayLuu.Checked ? 1 : 0);
            // The text box holds either a file path or the placeholder "giayluu_"+Makb. For Makb
            // "KB01", the text "giayluu_KB01" or empty text gives null. Any other text is read as
            // a path with File.ReadAllBytes, which throws if the file cannot be read.
            this.objBenhNhan.benhnhan.Giayluu = ((this.txtGiayLuu.Text.Trim() != "") && (this.txtGiayLuu.Text.Trim() != ("giayluu_" + this.txtMakb.Text.Trim()))) ? File.ReadAllBytes(this.txtGiayLuu.Text) : null;
            // Both referral treatment dates are stored unconditionally, without an IsNullDate
            // check.
            this.objBenhNhan.benhnhan.Tungaytd = new DateTime?(this.cboDTTuNgay.Value);
            this.objBenhNhan.benhnhan.Denngaytd = new DateTime?(this.cboDTDenNgay.Value);
            // Same placeholder rule as Giayluu, using the "giaycv_" prefix.
            this.objBenhNhan.benhnhan.Giayluuchuyentuyen = ((this.txtGiayLuuCv.Text.Trim() != "") && (this.txtGiayLuuCv.Text.Trim() != ("giaycv_" + this.txtMakb.Text.Trim()))) ? File.ReadAllBytes(this.txtGiayLuuCv.Text) : null;

            this.objBenhNhan.benhnhan.Cdoantd = this.txtChanDoanTD.Text.Trim();
            this.objBenhNhan.benhnhan.Huyetap = this.numHuyetAp.Text.Trim();
            this.objBenhNhan.benhnhan.Hb = this.txtHb.Text.Trim();
            this.objBenhNhan.benhnhan.Fio2 = this.txtFio2.Text.Trim();
            // The blood group is taken as the combo's raw text, without trimming.
            this.objBenhNhan.benhnhan.NhomMau = this.cboNhomMau.Text;
            // Empty vital-sign text maps to null rather than 0. Any other text goes through
            // Convert.ToSingle with the current culture and throws FormatException if it is not
            // numeric. The same pattern repeats for the six fields below.
            this.objBenhNhan.benhnhan.Mach = string.IsNullOrEmpty(this.numMach.Text.Trim()) ? (float?)null : Convert.ToSingle(this.numMach.Text.Trim());
            this.objBenhNhan.benhnhan.Nhiptho = string.IsNullOrEmpty(this.numNhipTho.Text.Trim()) ? (float?)null : Convert.ToSingle(this.numNhipTho.Text.Trim());
            this.objBenhNhan.benhnhan.Chieucao = string.IsNullOrEmpty(this.numChieuCao.Text.Trim()) ? (float?)null : Convert.ToSingle(this.numChieuCao.Text.Trim());
            this.objBenhNhan.benhnhan.Vongdau = string.IsNullOrEmpty(this.numVongDau.Text.Trim()) ? (float?)null : Convert.ToSingle(this.numVongDau.Text.Trim());
            this.objBenhNhan.benhnhan.Vongnguc = string.IsNullOrEmpty(this.numVongNguc.Text.Trim()) ? (float?)null : Convert.ToSingle(this.numVongNguc.Text.Trim());
            this.objBenhNhan.benhnhan.Cannang = string.IsNullOrEmpty(this.numCanNang.Text.Trim()) ? (float?)null : Convert.ToSingle(this.numCanNang.Text.Trim());
            this.objBenhNhan.benhnhan.Nhietdo = string.IsNullOrEmpty(this.numNhietDo.Text.Trim()) ? (float?)null : Convert.ToSingle(this.numNhietDo.Text.Trim());

            // Cấu hình cơ sở khám chữa bệnh lao
            this.objBenhNhan.benhnhan.Benhnhan_lao = (this.optKhamLao.Checked ? 1 : 0);
            this.objBenhNhan.benhnhan.Mabv_dieutri_lao = this.txtMaBvDieuTriLao.Text.Trim();
            // The certificate date is kept only when the picker has a date and either optKhamLao
            // or optLaoLanhThuoc is checked. With both unchecked, a filled date is still stored as
            // null.
            if (this.ccboNgayChungNhanLao.IsNullDate || ((this.objBenhNhan.benhnhan.Benhnhan_lao == 0) && !this.optLaoLanhThuoc.Checked))
            {
                this.objBenhNhan.benhnhan.Ngaychungnhan_lao = null;
            }
            else
            {
                this.objBenhNhan.benhnhan.Ngaychungnhan_lao = new DateTime?(this.ccboNgayChungNhanLao.Value);
            }

            // Thông tin người thân
            this.objBenhNhan.benhnhan.Loaiqh = this.txtLoaiQH.Text.Trim();
            this.objBenhNhan.benhnhan.Hotenqh = this.txtTenQH.Text.Trim();
            this.objBenhNhan.benhnhan.Diachiqh = this.txtDiaChiQH.Text.Trim();
            this.objBenhNhan.benhnhan.Dienthoaiqh = this.txtDienThoaiQH.Text.Trim();
            this.objBenhNhan.benhnhan.Cmndqh = this.txtCMQH.Text.Trim();

            // Thông tin khác
            this.objBenhNhan.benhnhan.Madt = this.txtMaDToc.Text.Trim();
            this.objBenhNhan.benhnhan.Matg = this.txtMaTG.Text.Trim();
            this.objBenhNhan.benhnhan.Manghe = this.txtMaNghe.Text.Trim();
            this.objBenhNhan.benhnhan.Macv = this.txtMaCV.Text.Trim();
            this.objBenhNhan.benhnhan.Tuoi = (decimal)this.numTuoi.Value;
            this.objBenhNhan.benhnhan.Dvttuoi = Convert.ToInt32("0" + this.mcboDvtuoi.Value?.ToString());
            this.objBenhNhan.benhnhan.Madtuong = this.txtMaDT.Text.Trim();
            // sMaDt holds the patient-object code from before editing. Madtuongcu keeps it so the
            // old and new codes travel together, and the end of the method compares it for
            // Thaydoidt.
            this.objBenhNhan.benhnhan.Madtuongcu = this.sMaDt;
            // Empty fee text converts to 0 through the "0" prefix. Text that is not numeric after
            // the prefix throws.
            this.objBenhNhan.benhnhan.Tienck = Convert.ToDouble("0" + this.txtCongKham.Text.Trim());
            // The card number is the six segment boxes joined without separators, for example
            // "AB"+"1"+"23"+""+""+"" gives "AB123".
            string input = this.txtBHMoi1.Text.Trim() + this.txtBHMoi2.Text.Trim() + this.txtBHMoi3.Text.Trim() + this.txtBHMoi4.Text.Trim() + this.txtBHMoi5.Text.Trim() + this.txtBHMoi6.Text.Trim();

            this.objBenhNhan.benhnhan.Mathe = input;

            // For an object type whose htDoiTuong entry has cothe "1", and only when iBHYT is
            // neither 1 nor 2, the single txtBH box replaces the segmented card number.
            if (((this.htDoiTuong != null) && (this.iBHYT != 1)) && ((this.iBHYT != 2) && ((this.htDoiTuong["cothe"]?.ToString() ?? "") == "1")))
            {
                this.objBenhNhan.benhnhan.Mathe = this.txtBH.Text.Trim();
            }
            // Without a card number, the validity dates are stored as null even if the pickers
            // hold dates.
            if (this.ccboNgayBD.IsNullDate || (this.objBenhNhan.benhnhan.Mathe == ""))
            {
                this.objBenhNhan.benhnhan.Ngaybd = null;
            }
            else
            {
                this.objBenhNhan.benhnhan.Ngaybd = new DateTime?(this.ccboNgayBD.Value);
            }
            if (this.ccboNgayKT.IsNullDate || (this.objBenhNhan.benhnhan.Mathe == ""))
            {
                this.objBenhNhan.benhnhan.Ngaykt = null;
            }
            else
            {
                this.objBenhNhan.benhnhan.Ngaykt = new DateTime?(this.ccboNgayKT.Value);
            }
            // With no card, the registration-hospital code comes from txtMaBVCap; with a card,
            // from txtMaBVDK.
            if (this.objBenhNhan.benhnhan.Mathe == "")
            {
                this.objBenhNhan.benhnhan.Mabvdk = this.txtMaBVCap.Text.Trim();
            }
            else
            {
                this.objBenhNhan.benhnhan.Mabvdk = this.txtMaBVDK.Text.Trim();
            }
            this.objBenhNhan.benhnhan.Mabvkb = this.txtMaBVKB.Text.Trim();
            this.objBenhNhan.benhnhan.Manoicap = this.txtMaNoiCap.Text.Trim();
            // Tuyen is 0 when optCungTuyen is checked and 1 otherwise. The transport and
            // co-payment branches below key off this value.
            this.objBenhNhan.benhnhan.Tuyen = this.optCungTuyen.Checked ? 0 : 1;
            this.objBenhNhan.benhnhan.Hangbv = this.iHangBv;
            this.objBenhNhan.benhnhan.Namsinh = (this.chkNamSinh.Checked ? 1 : 0);
            this.objBenhNhan.benhnhan.Dtss = (this.mcboSS.Value?.ToString() ?? "");
            // Insurance-card row: the card number is included only when iBHYT is 1 or 2 and is ""
            // otherwise. It also carries the first card segment and the year of dNgay.
            this.objBenhNhan.benhnhan.Dmthebhyt = new object[] { this.objBenhNhan.benhnhan.Mabn, ((this.iBHYT == 1) || (this.iBHYT == 2)) ? this.objBenhNhan.benhnhan.Mathe : "", this.objBenhNhan.benhnhan.Ngaybd, this.objBenhNhan.benhnhan.Ngaykt, this.objBenhNhan.benhnhan.Mabvdk, this.objBenhNhan.benhnhan.Mabvkb, this.objBenhNhan.benhnhan.Manoicap, this.txtBHMoi1.Text.Trim(), this.dNgay.Year, 1, 0 };
            // When iQlvc is 0, transport is looked up only for Tuyen 0 and forced to 0 otherwise.
            // Any other iQlvc looks it up regardless of Tuyen. A lookup happens only when iBHYT is
            // 1 or 2. A null result or a missing "vanchuyen" value falls through the
            // null-conditional and "0" prefix to 0.
            if (this.iQlvc == 0)
            {
                if (this.objBenhNhan.benhnhan.Tuyen == 0)
                {
                    this.objBenhNhan.benhnhan.Vanchuyen = ((this.iBHYT == 1) || (this.iBHYT == 2)) ? Convert.ToInt32("0" + this.objBenhNhan.GetVanChuyen(this.txtBHMoi1.Text.Trim(), this.txtBHMoi2.Text.Trim())?["vanchuyen"]?.ToString()) : 0;
                }
                else
                {
                    this.objBenhNhan.benhnhan.Vanchuyen = 0;
                }
            }
            else
            {
                this.objBenhNhan.benhnhan.Vanchuyen = ((this.iBHYT == 1) || (this.iBHYT == 2)) ? Convert.ToInt32("0" + this.objBenhNhan.GetVanChuyen(this.txtBHMoi1.Text.Trim(), this.txtBHMoi2.Text.Trim())?["vanchuyen"]?.ToString()) : 0;
            }
            // Ptthu is the insured co-payment percentage. It is derived only when a card number
            // exists, and it may later be zeroed by the exemption check.
            if (this.objBenhNhan.benhnhan.Mathe != "")
            {
                // This branch needs Tuyen 0 with the segmented card boxes shown and iBHYT 1 or 2.
                // The percentage comes from GetPTThu on the first two segments. Tienthu_ktc is
                // fLuongTT times the multiplier returned by GetSotltt, and a missing multiplier
                // gives 0.
                if ((this.objBenhNhan.benhnhan.Tuyen == 0) && (this.txtBHMoi1.Visible && ((this.iBHYT == 1) || (this.iBHYT == 2))))
                {
                    this.objBenhNhan.benhnhan.Ptthu = Convert.ToDecimal("0" + this.objBenhNhan.GetPTThu(this.txtBHMoi1.Text.Trim(), this.txtBHMoi2.Text.Trim()));
                    this.objBenhNhan.benhnhan.Tienthu_ktc = this.fLuongTT * Convert.ToInt32("0" + this.objBenhNhan.GetSotltt(this.txtBHMoi1.Text.Trim(), this.txtBHMoi2.Text.Trim()));
                }
                else
                {
                    // When txtTuyenBv is not "0", the "luat46qh13" parameter chooses the formula.
                    // If it is "1", Ptthu is simply the "pttraituyenngoai" percentage p. Otherwise
                    // Ptthu is (1 - p/100)*d + p, where d is the card's percentage. For example,
                    // p=40 and d=80 give 0.6*80+40 = 88.
                    if (this.txtTuyenBv.Text.Trim() != "0")
                    {
                        string thamSo = ClsThamSo.GetThamSo("luat46qh13");
                        decimal d = Convert.ToDecimal("0" + this.objBenhNhan.GetPTThu(this.txtBHMoi1.Text.Trim(), this.txtBHMoi2.Text.Trim()));
                        decimal num2 = Convert.ToDecimal("0" + ClsThamSo.GetThamSo("pttraituyenngoai"));
                        this.objBenhNhan.benhnhan.Ptthu = (thamSo == "1") ? num2 : ((((1M - (num2 / 100M)) * d) + num2));
                    }
                    else
                    {
                        // Hospital ranks 3, 2 and 1 map to 30, 50 and 70. Any other rank leaves
                        // Ptthu at whatever value it already had.
                        switch (this.iHangBv)
                        {
                            case 3:
                                this.objBenhNhan.benhnhan.Ptthu = 30M;
                                break;

                            case 2:
                                this.objBenhNhan.benhnhan.Ptthu = 50M;
                                break;

                            case 1:
                                this.objBenhNhan.benhnhan.Ptthu = 70M;
                                break;
                        }
                    }
                    // In both non-first branches Tienthu_ktc is iSoThang_Ltt months times
                    // fLuongTT.
                    this.objBenhNhan.benhnhan.Tienthu_ktc = this.iSoThang_Ltt * this.fLuongTT;
                }
            }
            else
            {
                // Without a card the percentage is 0. Tienthu_ktc is left unchanged in this case.
                this.objBenhNhan.benhnhan.Ptthu = decimal.Zero;
            }
            // The meaning of Tinhtrang is inverted between modes. With bBANT a checked emergency
            // box stores 1; otherwise it stores 0. The log wording further down follows the same
            // inversion.
            if (this.bBANT)
            {
                this.objBenhNhan.benhnhan.Tinhtrang = this.chkCapCuu.Checked ? 1 : 0;
            }
            else
            {
                this.objBenhNhan.benhnhan.Tinhtrang = this.chkCapCuu.Checked ? 0 : 1;
            }
            this.objBenhNhan.benhnhan.Mahongheo = this.txtMaHoNgheo.Text.Trim();
            // The budget-support percentage is looked up only for iBHYT 1 or 2, same-level routing
            // and a non-empty poor-household code; otherwise it is 0.
            this.objBenhNhan.benhnhan.Ptngansach = (((this.iBHYT == 1) || (this.iBHYT == 2)) && (this.optCungTuyen.Checked && (this.objBenhNhan.benhnhan.Mahongheo != ""))) ? Convert.ToDecimal(this.objBenhNhan.GetPTNganSach(this.txtBHMoi1.Text.Trim(), this.txtBHMoi2.Text.Trim())) : decimal.Zero;
            this.objBenhNhan.benhnhan.Mienchitra = this.chkMienGiam.Checked ? 1 : 0;
            if (this.cboNgayMien.IsNullDate)
            {
                this.objBenhNhan.benhnhan.Ngaymienct = null;
            }
            else
            {
                this.objBenhNhan.benhnhan.Ngaymienct = new DateTime?(this.cboNgayMien.Value);
            }
            if (this.cboNgay5Nam.IsNullDate)
            {
                this.objBenhNhan.benhnhan.Ngay5nam = null;
            }
            else
            {
                this.objBenhNhan.benhnhan.Ngay5nam = new DateTime?(this.cboNgay5Nam.Value);
            }
            // A checked exemption box overrides both computed percentages with 0, so this must run
            // after Ptthu and Ptngansach are set.
            this.objBenhNhan.benhnhan.Ptthu = (this.objBenhNhan.benhnhan.Mienchitra == 1) ? decimal.Zero : this.objBenhNhan.benhnhan.Ptthu;
            this.objBenhNhan.benhnhan.Ptngansach = (this.objBenhNhan.benhnhan.Mienchitra == 1) ? decimal.Zero : this.objBenhNhan.benhnhan.Ptngansach;
            // Read from htDoiTuong by key. A missing value converts to 0 through the "0" prefix.
            this.objBenhNhan.benhnhan.Sdnguonkhac = Convert.ToInt32("0" + this.htDoiTuong["sdnguonkhac"]?.ToString());
            this.objBenhNhan.benhnhan.Thetam = this.chkTheTam.Checked ? 1 : 0;
            // The flag is derived from the group box caption, so it is 1 only while the caption
            // reads exactly "Trái tuyến".
            this.objBenhNhan.benhnhan.Tuyenxml = (this.grpTuyen.Text == "Trái tuyến") ? 1 : 0;
            this.objBenhNhan.benhnhan.Bant = Convert.ToInt32("0" + this.dgBenhNhan.GetValue("bant")?.ToString());
            // Audit entry: user, machine, module and action label here, and the change description
            // is added as "noidung" once built.
            Hashtable hashtable = new Hashtable();
            hashtable.Add("taikhoan", this.taikhoan);
            hashtable.Add("tenmay", this.tenmay);
            hashtable.Add("module", this.module);
            hashtable.Add("tacvu", "Hiệu chỉnh thông tin");
            // The description starts with the name and Makb. Each differing field then appends ";
            // label (old -> new)".
            this.noidung = ("Bệnh nhân: " + this.objBenhNhan.benhnhan.Holot + " " + this.objBenhNhan.benhnhan.Ten + " (" + this.objBenhNhan.benhnhan.Makb + ")");
            // All comparisons are string comparisons of htBenhNhan's stored value, with null
            // treated as "", against the new value's text.
            if ((this.htBenhNhan["holot"]?.ToString() ?? "") != this.objBenhNhan.benhnhan.Holot)
            {
                this.noidung += "; Họ lót (" + this.htBenhNhan["holot"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Holot + ")";
            }
            if ((this.htBenhNhan["ten"]?.ToString() ?? "") != this.objBenhNhan.benhnhan.Ten)
            {
                this.noidung += "; Tên (" + this.htBenhNhan["ten"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Ten + ")";
            }
            // Both dates are compared through their culture-dependent ToString forms. Split('
            // ')[0] keeps only the date part in the message, so "1/2/1990 12:00:00 AM" becomes
            // "1/2/1990".
            if ((this.htBenhNhan["ngaysinh"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Ngaysinh.ToString() ?? ""))
            {
                this.noidung = this.noidung + "; Ngày sinh (" + this.htBenhNhan["ngaysinh"].ToString().Split(new char[] { ' ' })[0] + " -> " + this.objBenhNhan.benhnhan.Ngaysinh.ToString().Split(new char[] { ' ' })[0] + ")";
            }
            if ((this.htBenhNhan["tuoi"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Tuoi.ToString() ?? ""))
            {
                this.noidung = this.noidung + "; Tuổi (" + this.htBenhNhan["tuoi"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Tuoi.ToString() + ")";
            }
            if ((this.htBenhNhan["dvttuoi"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Dvttuoi.ToString() ?? ""))
            {
                this.noidung = this.noidung + "; Đvị tuổi (" + this.htBenhNhan["dvttuoi"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Dvttuoi.ToString() + ")";
            }
            if ((this.htBenhNhan["gioitinh"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Gioitinh.ToString() ?? ""))
            {
                this.noidung = this.noidung + "; Giới tính (" + this.htBenhNhan["gioitinh"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Gioitinh.ToString() + ")";
            }
            if ((this.htBenhNhan["diachi"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Diachi ?? ""))
            {
                this.noidung = this.noidung + "; Địa chỉ (" + this.htBenhNhan["diachi"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Diachi + ")";
            }
            // The message mirrors the assignment above: in bBANT mode a new value of 1 means
            // emergency, otherwise a new value of 0 means emergency.
            if ((this.htBenhNhan["tinhtrang"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Tinhtrang.ToString() ?? ""))
            {
                if (this.bBANT)
                {
                    if ((this.objBenhNhan.benhnhan.Tinhtrang.ToString() ?? "") == "1")
                    {
                        this.noidung += "; Tình trạng (Bình thường -> Cấp cứu)";
                    }
                    else
                    {
                        this.noidung += "; Tình trạng (Cấp cứu -> Bình thường)";
                    }
                }
                else if ((this.objBenhNhan.benhnhan.Tinhtrang.ToString() ?? "") == "0")
                {
                    this.noidung += "; Tình trạng (Bình thường -> Cấp cứu)";
                }
                else
                {
                    this.noidung += "; Tình trạng (Cấp cứu -> Bình thường)";
                }
            }
            if ((this.htBenhNhan["namsinh"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Namsinh.ToString() ?? ""))
            {
                // Namsinh 1 means only the birth year is recorded, so the message names the switch
                // in display mode rather than values.
                this.noidung += (this.objBenhNhan.benhnhan.Namsinh == 1) ? "; Ngày tháng năm sinh -> Năm sinh" : "; Năm sinh -> Ngày tháng năm sinh";
            }
            if ((this.htBenhNhan["noict"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Noict ?? ""))
            {
                this.noidung = this.noidung + "; Nơi công tác (" + this.htBenhNhan["noict"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Noict + ")";
            }
            if ((this.htBenhNhan["noigt"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Noigt ?? ""))
            {
                this.noidung = this.noidung + "; Nơi giới thiệu (" + this.htBenhNhan["noigt"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Noigt + ")";
            }
            if ((this.htBenhNhan["madtuong"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Madtuong ?? ""))
            {
                this.noidung = this.noidung + "; Đối tượng (" + this.htBenhNhan["madtuong"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Madtuong + ")";
            }
            if ((this.htBenhNhan["mathe"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Mathe ?? ""))
            {
                this.noidung = this.noidung + "; Thẻ BHYT (" + this.htBenhNhan["mathe"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Mathe + ")";
            }
            // The validity dates are logged only when a card number exists, matching their nulling
            // when Mathe is empty.
            if ((this.objBenhNhan.benhnhan.Mathe != "") && ((this.htBenhNhan["ngaybd"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Ngaybd.ToString() ?? "")))
            {
                this.noidung = this.noidung + "; Ngày bắt đầu (" + this.htBenhNhan["ngaybd"].ToString().Split(new char[] { ' ' })[0] + " -> " + this.objBenhNhan.benhnhan.Ngaybd.ToString().Split(new char[] { ' ' })[0] + ")";
            }
            if ((this.objBenhNhan.benhnhan.Mathe != "") && ((this.htBenhNhan["ngaykt"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Ngaykt.ToString() ?? "")))
            {
                this.noidung = this.noidung + "; Ngày kết thúc (" + this.htBenhNhan["ngaykt"].ToString().Split(new char[] { ' ' })[0] + " -> " + this.objBenhNhan.benhnhan.Ngaykt.ToString().Split(new char[] { ' ' })[0] + ")";
            }
            if ((this.htBenhNhan["mabvdk"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Mabvdk ?? ""))
            {
                this.noidung = this.noidung + "; Mã BVĐK (" + this.htBenhNhan["mabvdk"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Mabvdk + ")";
            }
            if ((this.htBenhNhan["tuyen"]?.ToString() ?? "") != (this.objBenhNhan.benhnhan.Tuyen.ToString() ?? ""))
            {
                this.noidung = this.noidung + "; Tuyến (" + this.htBenhNhan["tuyen"]?.ToString() + " -> " + this.objBenhNhan.benhnhan.Tuyen.ToString() + ")";
            }
            // The fee is compared against the raw trimmed text, not the converted Tienck, so a
            // stored "50000" against typed "50,000" is logged as a change.
            if ((this.htBenhNhan["tienck"]?.ToString() ?? "") != this.txtCongKham.Text.Trim())
            {
                this.noidung = this.noidung + "; Tiền công khám (" + this.htBenhNhan["tienck"]?.ToString() + " -> " + this.txtCongKham.Text.Trim() + ")";
            }
            // A receipt-exists note is appended after all field changes, on its own line.
            this.noidung += this.cophieuthu ? " \nChỉnh thông tin khi đã có phiếu thu" : "";
            hashtable.Add("noidung", this.noidung);
            // The hashtable is complete only here, and it travels with the record as Nhatky.
            this.objBenhNhan.benhnhan.Nhatky = hashtable;
            // htTienCK is passed through as the service orders. Thaydoitienck is true whenever
            // htTienCK is non-null, whether or not the fee text changed.
            this.objBenhNhan.benhnhan.Chidinhcls = this.htTienCK;
            // The object change is detected by comparing the pre-edit code sMaDt with the current
            // text box.
            this.objBenhNhan.benhnhan.Thaydoidt = this.sMaDt != this.txtMaDT.Text.Trim();
            this.objBenhNhan.benhnhan.Thaydoitienck = this.htTienCK != null;
        }
    }
}
