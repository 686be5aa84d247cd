/*
 * Handles the patient edit form's keyboard navigation, grid behaviour, record loading and name
 * formatting. A shared key handler moves focus between text boxes. When the bChinh flag is true,
 * it also opens catalog pickers. Changing the grid selection locks or unlocks identity columns and
 * adjusts the facility fields. ttChinh fills the controls for one patient from the grid row and
 * from dtThongTin.Rows[0], then rebuilds the htBenhNhan snapshot, so dtThongTin must hold that
 * patient's record first. viTriBinding moves a catalog binding to a matching row, and the name
 * boxes are reformatted when focus leaves them.
 */
using System;
using System.Collections;
using System.Data;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using OTH;
using OTH.Adapter.Common;

using OTH.Entity;
using System.Linq;
using LibraryApp;
using Common;

namespace HosReg.Plus
{
    public partial class FrmHieuChinhBN : Form
    {
        /// <summary>
        /// One KeyDown handler shared by many text boxes. It picks a case from the sender's Name,
        /// so a box only reacts if its name matches one of the case labels exactly. Return and the
        /// arrow keys move focus along a fixed path that ends at the save button. The lookup boxes
        /// only react while bChinh is true.
        /// </summary>
        private void keyDownText(object sender, KeyEventArgs e)
        {
            // Reads Name through reflection, so any control that has a Name property can share
            // this handler. A null name becomes an empty string, matches no case, and the key is
            // ignored.
            String txtName = sender.GetType().GetProperty("Name").GetValue(sender, null)?.ToString() ?? "";

            // su kien cho  text box
            switch (txtName)
            {
                case "txtHoLot":
                    {
                        // Return or Right only leaves the family-name box when it holds non-blank
                        // text. If it is blank, a warning is shown and focus stays here. Down
                        // jumps to the birth date without checking.
                        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Right)
                        {
                            if (txtHoLot.Text.Trim() == "")
                            {
                                MsgBoxAdv.Warning("Chưa nhập họ lót của bệnh nhân.\nXin xem lại !");
                                txtHoLot.Focus();
                            }
                            else txtTen.Focus();
                        }
                        else if (e.KeyCode == Keys.Down) ccboNgaySinh.Focus();
                        break;
                    }
                case "txtTen":
                    {
                        // The given name is checked only on Return. Left goes back to the family
                        // name and Down skips to the birth date without any check.
                        if (e.KeyCode == Keys.Return)
                        {
                            if (txtTen.Text.Trim() == "")
                            {
                                MsgBoxAdv.Warning("Chưa nhập tên của bệnh nhân.\nXin xem lại !");
                                txtTen.Focus();
                            }
                            else ccboNgaySinh.Focus();
                        }
                        else if (e.KeyCode == Keys.Left) txtHoLot.Focus();
                        else if (e.KeyCode == Keys.Down) ccboNgaySinh.Focus();
                        break;
                    }
                case "txtDiaChi":
                    {
                        // Up returns to the sex combo above the address box. Return and Down both
                        // go on to the ward shortcut box.
                        if (e.KeyCode == Keys.Up) mcboGioiTinh.Focus();
                        else if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Down) txtVietTat.Focus();
                        break;
                    }
                case "txtVietTat":
                    {
                        // While bChinh is false this case does nothing, so keys in the ward
                        // shortcut box cause no navigation and open no picker.
                        if (bChinh)
                        {
                            if (e.KeyCode == Keys.Return)
                            {
                                // Return on an empty ward shortcut opens the ward catalog picker
                                // instead of moving on. F2 opens the picker whatever the box
                                // holds.
                                if (txtVietTat.Text.Trim() == "")
                                {
                                    show_DMXa4750();
                                }   
                                else txtGiayKS.Focus();
                            }
                            else if (e.KeyCode == Keys.Up) txtDiaChi.Focus();
                            else if (e.KeyCode == Keys.Down) txtGiayKS.Focus();
                            else if (e.KeyCode == Keys.F2) show_DMXa4750();
                        }
                        break;
                    }
                case "txtGiayKS":
                    {
                        // Return or Down moves on to the issuing facility code. Up returns to the
                        // ward shortcut.
                        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Down) txtMaBVCap.Focus();
                        else if (e.KeyCode == Keys.Up) txtVietTat.Focus();
                        break;
                    }
                case "txtDienThoai":
                    {
                        if (e.KeyCode == Keys.Return) txtCMND.Focus();
                        else if (e.KeyCode == Keys.Up) txtGiayKS.Focus();
                        else if (e.KeyCode == Keys.Down) txtMaDToc.Focus();
                        break;
                    }
                case "txtCMND":
                    {
                        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Down) txtMaDToc.Focus();
                        else if (e.KeyCode == Keys.Up) txtGiayKS.Focus();
                        else if (e.KeyCode == Keys.Down) txtMaDToc.Focus();
                        break;
                    }
                case "txtMaDToc":
                    {
                        // Ethnicity follows the same rule as the other lookups. Only when bChinh
                        // is true does blank plus Return, or F2, open the picker, and a filled box
                        // moves on to religion.
                        if (bChinh)
                        {
                            if (e.KeyCode == Keys.Return)
                            {
                                if (txtMaDToc.Text.Trim() == "") show_DMDanToc();
                                else txtMaTG.Focus();
                            }
                            else if (e.KeyCode == Keys.Down) txtMaTG.Focus();
                            else if (e.KeyCode == Keys.Up) txtDienThoai.Focus();
                            else if (e.KeyCode == Keys.F2) show_DMDanToc();
                        }
                        break;
                    }
                case "txtMaTG":
                    {
                        if (bChinh)
                        {
                            // The braces are missing here. The first else belongs to the
                            // blank-text check, so Return opens the picker when the box is blank
                            // and moves to the occupation box otherwise. The later else-if
                            // branches pair with the Return test, so Down, Up and F2 are checked
                            // only when the key is not Return.
                            if (e.KeyCode == Keys.Return) if (txtMaTG.Text.Trim() == "") show_DMTonGiao(); else txtMaNghe.Focus();
                            else if (e.KeyCode == Keys.Down) txtMaNghe.Focus();
                            else if (e.KeyCode == Keys.Up) txtMaDToc.Focus();
                            else if (e.KeyCode == Keys.F2) show_DMTonGiao();
                        }
                        break;
                    }
                case "txtMaNghe":
                    {
                        if (bChinh)
                        {
                            // Same nesting as the religion case. Return on a blank box opens the
                            // occupation picker, otherwise focus goes to the position box, and the
                            // arrow keys and F2 are checked only when the key is not Return.
                            if (e.KeyCode == Keys.Return) if (txtMaNghe.Text.Trim() == "") show_DMNghe(); else txtMaCV.Focus();
                            else if (e.KeyCode == Keys.Down) txtMaCV.Focus();
                            else if (e.KeyCode == Keys.Up) txtMaTG.Focus();
                            else if (e.KeyCode == Keys.F2) show_DMNghe();
                        }
                        break;
                    }
                case "txtMaCV":
                    {
                        if (bChinh)
                        {
                            // Same nesting again. Return on a blank position code opens its
                            // picker, otherwise focus moves on to the workplace box.
                            if (e.KeyCode == Keys.Return) if (txtMaCV.Text.Trim() == "") show_DMChucVu(); else txtNoiCT.Focus();
                            else if (e.KeyCode == Keys.Down) txtNoiCT.Focus();
                            else if (e.KeyCode == Keys.Up) txtMaNghe.Focus();
                            else if (e.KeyCode == Keys.F2) show_DMChucVu();
                        }
                        break;
                    }
                case "txtNoiCT":
                    {
                        // Return or Down moves from the workplace box to the relative-type box, so
                        // focus skips the workplace address box. Up goes to the workplace address
                        // box.
                        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Down)
                        {
                            txtLoaiQH.Focus();
                        }
                        else if (e.KeyCode == Keys.Up) txtDiaChiNoiCT.Focus();
                        break;
                    }
                case "txtDiaChiNoiCT":
                    {
                        // Return or Down goes from the workplace address to the referral-source
                        // box. Up goes back to the workplace box.
                        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Down)
                        {
                            txtNoiGT.Focus();
                        }
                        else if (e.KeyCode == Keys.Up) txtNoiCT.Focus();
                        break;
                    }
                case "txtLoaiQH":
                    {
                        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Down) txtTenQH.Focus();
                        else if (e.KeyCode == Keys.Up) txtNoiCT.Focus();
                        break;
                    }
                case "txtTenQH":
                    {
                        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Down)
                        {
                            txtDiaChiQH.Focus();
                        }
                        else if (e.KeyCode == Keys.Up) txtLoaiQH.Focus();
                        break;
                    }
                case "txtDiaChiQH":
                    {
                        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Down)
                        {
                            txtDienThoaiQH.Focus();
                        }
                        else if (e.KeyCode == Keys.Up) txtTenQH.Focus();
                        break;
                    }
                case "txtDienThoaiQH":
                    {
                        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Down) txtCMQH.Focus();
                        else if (e.KeyCode == Keys.Up) txtDiaChiQH.Focus();
                        break;
                    }
                case "txtCMQH":
                    {
                        // This is the last box in the chain. Return or Down puts focus on the save
                        // button, and Up skips the relative's phone and goes to the relative's
                        // address.
                        if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Down) btnLuu.Focus();
                        else if (e.KeyCode == Keys.Up) txtDiaChiQH.Focus();
                        break;
                    }
            }
        }
        /// <summary>
        /// In view mode, with a valid row selected, the five identity columns are made read-only
        /// and the state for the selected row is refreshed. Otherwise the same columns become
        /// text-editable. This includes the case where bChinh is false but no row is selected (Row
        /// is below 0).
        /// </summary>
        private void dgBenhNhan_SelectionChanged(object sender, EventArgs e)
        {
            if (!this.bChinh && !(this.dgBenhNhan.Row < 0))
            {
                this.dgBenhNhan.RootTable.Columns["makb"].EditType = EditType.NoEdit;
                this.dgBenhNhan.RootTable.Columns["holot"].EditType = EditType.NoEdit;
                this.dgBenhNhan.RootTable.Columns["ten"].EditType = EditType.NoEdit;
                this.dgBenhNhan.RootTable.Columns["taikhoan"].EditType = EditType.NoEdit;
                this.dgBenhNhan.RootTable.Columns["maphong"].EditType = EditType.NoEdit;
                // iRow keeps the selected grid row for other code in this form.
                this.iRow = this.dgBenhNhan.Row;
                // The card start-date picker is marked empty when the grid cell is null or a DB
                // null, because DBNull.ToString() gives an empty string. The end-date picker on
                // the next line follows the same rule.
                this.ccboNgayBD.IsNullDate = ((dgBenhNhan.GetValue("ngaybd"))?.ToString() ?? "") == "";
                this.ccboNgayKT.IsNullDate = ((dgBenhNhan.GetValue("ngaykt"))?.ToString() ?? "") == "";
                // With no card number, the issuing facility takes the registered facility's code
                // and name, and the registered-facility fields are cleared. For example, an empty
                // txtThe and a txtMaBV of "A1" set txtMaBVCap to "A1" and txtMaBVDK to "". With a
                // card number, the issuing fields are cleared instead.
                if (this.txtThe.Text.Trim() == "")
                {
                    this.txtMaBVCap.Text = this.txtMaBV.Text;
                    this.txtTenBVCap.Text = this.txtTenBV.Text;
                    this.txtMaBVDK.Text = "";
                    this.txtTenBVDK.Text = "";
                }
                else
                {
                    this.txtMaBVCap.Text = "";
                    this.txtTenBVCap.Text = "";
                }
                // Gives focus back to the grid after the facility text boxes were changed.
                dgBenhNhan.Select();
            }
            else
            {
                this.dgBenhNhan.RootTable.Columns["makb"].EditType = EditType.TextBox;
                this.dgBenhNhan.RootTable.Columns["holot"].EditType = EditType.TextBox;
                this.dgBenhNhan.RootTable.Columns["ten"].EditType = EditType.TextBox;
                this.dgBenhNhan.RootTable.Columns["taikhoan"].EditType = EditType.TextBox;
                this.dgBenhNhan.RootTable.Columns["maphong"].EditType = EditType.TextBox;
            }
        }
        private void dgBenhNhan_RowCountChanged(object sender, EventArgs e)
        {
            // The edit button is enabled only while the grid has at least one record. A count of
            // zero disables it.
            this.btnChinh.Enabled = (this.dgBenhNhan.RecordCount > 0);
        }

        /// <summary>
        /// Loads the patient at the given grid row into every edit control. Codes and names come
        /// from the grid row, and everything else comes from dtThongTin.Rows[0], which must already
        /// hold this patient's record. ngaysinh must be a real DateTime because it is cast
        /// directly. tuoi, dvttuoi and gioitinh must be numeric, because Convert.ToInt32 is applied
        /// to them without a fallback.
        /// </summary>
        private void ttChinh(int row)
        {
            // The grid row is set first so that the GetValue calls below read from that row.
            this.dgBenhNhan.Row = row;

            // The patient code is kept in the strMaBN field as well as shown in the text box.
            strMaBN = ((dgBenhNhan.GetValue("mabn"))?.ToString() ?? "");
            txtMabn.Text = strMaBN;
            txtMakb.Text = (dgBenhNhan.GetValue("makb"))?.ToString() ?? "";
            txtId.Text = (dgBenhNhan.GetValue("id"))?.ToString() ?? "";
            txtHoLot.Text = (dgBenhNhan.GetValue("holot"))?.ToString() ?? "";
            txtTen.Text = (dgBenhNhan.GetValue("ten"))?.ToString() ?? "";
            ccboNgaySinh.Value = ((DateTime)dtThongTin.Rows[0]["ngaysinh"]);
            numTuoi.Value = Convert.ToInt32((dtThongTin.Rows[0]["tuoi"]));            
            mcboDvtuoi.Value = Convert.ToInt32(dtThongTin.Rows[0]["dvttuoi"]);
            mcboGioiTinh.Value = Convert.ToInt32(dtThongTin.Rows[0]["gioitinh"]);
            mcboQuocGia.Value = (dtThongTin.Rows[0]["maqg"]?.ToString() ?? "");
            txtDiaChi.Text = (dtThongTin.Rows[0]["diachi"]?.ToString() ?? "");
            txtMaHoNgheo.Text = (dtThongTin.Rows[0]["mahongheo"]?.ToString() ?? "");
            txtVietTat.Text = (dtThongTin.Rows[0]["viettat"]?.ToString() ?? "");
            txtMaXa.Text = (dtThongTin.Rows[0]["maxa"]?.ToString() ?? "");
            txtPhuongXa.Text = (dtThongTin.Rows[0]["phuongxa"]?.ToString() ?? "");
            txtGiayKS.Text = (dtThongTin.Rows[0]["giayks"]?.ToString() ?? "");
            txtDienThoai.Text = (dtThongTin.Rows[0]["dienthoai"]?.ToString() ?? "");
            txtEmail.Text = (dtThongTin.Rows[0]["email"]?.ToString() ?? "");
            txtCMND.Text = (dtThongTin.Rows[0]["cmnd"]?.ToString() ?? "");
            txtSoBHXH.Text = (dtThongTin.Rows[0]["bhxh"]?.ToString() ?? "");
            txtMaDToc.Text = (dtThongTin.Rows[0]["madt"]?.ToString() ?? "");
            txtTenDToc.Text = (dtThongTin.Rows[0]["tendt"]?.ToString() ?? "");
            txtMaTG.Text = (dtThongTin.Rows[0]["matg"]?.ToString() ?? "");
            txtTenTG.Text = (dtThongTin.Rows[0]["tentg"]?.ToString() ?? "");
            txtMaNghe.Text = (dtThongTin.Rows[0]["manghe"]?.ToString() ?? "");
            txtTenNghe.Text = (dtThongTin.Rows[0]["tennghe"]?.ToString() ?? "");
            txtMaCV.Text = (dtThongTin.Rows[0]["macv"]?.ToString() ?? "");
            txtTenCV.Text = (dtThongTin.Rows[0]["tencv"]?.ToString() ?? "");
            txtNoiCT.Text = (dtThongTin.Rows[0]["noict"]?.ToString() ?? "");
            txtBacLuong.Text = (dtThongTin.Rows[0]["bacluong"]?.ToString() ?? "");
            txtDiaChiNoiCT.Text = (dtThongTin.Rows[0]["diachinoict"]?.ToString() ?? "");
            txtMaNoiGT.Text = (dtThongTin.Rows[0]["manoigt"]?.ToString() ?? "");
            txtSoChuyenTuyenTD.Text = (dtThongTin.Rows[0]["socttd"]?.ToString() ?? "");
            // Putting "0" in front makes an empty or DB-null value turn into the string "0", while
            // "2" becomes "02". The value is still numeric for change_int.
            mcboTTChuyenTuyen.Value = ClsChangeType.change_int("0" + dtThongTin.Rows[0]["trangthaichuyentuyen"]?.ToString());

            // The residence-confirmation box is ticked only when the value's text is exactly "1".
            // Any other value, including empty, leaves it unticked.
            chkXNGiayLuu.Checked = ((dtThongTin.Rows[0]["giayxacnhancutru"]?.ToString() ?? "") == "1");
            // Equals(false) matches only a boxed boolean false, so DB null or true leaves the box
            // empty. With false and a makb of "KB01", the box shows "giayluu_KB01".
            if (dtThongTin.Rows[0]["giayluu"].Equals(false)) txtGiayLuu.Text = "giayluu_" + txtMakb.Text.Trim();
            else txtGiayLuu.Text = "";

            // An empty or DB-null referral start date marks the picker as null. Otherwise
            // IsNullDate is cleared first and the value goes through Ngay_Chuyen_Ngay.
            if ((dtThongTin.Rows[0]["tungaytd"]?.ToString() ?? "") == "") cboDTTuNgay.IsNullDate = true;
            else
            {
                cboDTTuNgay.IsNullDate = false;
                this.cboDTTuNgay.Value = ClsChangeType.Ngay_Chuyen_Ngay(dtThongTin.Rows[0]["tungaytd"]);
            }
            if ((dtThongTin.Rows[0]["denngaytd"]?.ToString() ?? "") == "") cboDTDenNgay.IsNullDate = true;
            else
            {
                cboDTDenNgay.IsNullDate = false;
                this.cboDTDenNgay.Value = ClsChangeType.Ngay_Chuyen_Ngay(dtThongTin.Rows[0]["denngaytd"]);
            }
            // Same rule as the giayluu field, with the prefix "giaycv_". Only a boolean false
            // stored in giayluuchuyentuyen fills the box.
            if (dtThongTin.Rows[0]["giayluuchuyentuyen"].Equals(false)) txtGiayLuuCv.Text = "giaycv_" + txtMakb.Text.Trim();
            else txtGiayLuuCv.Text = "";

            txtNoiGT.Text = (dtThongTin.Rows[0]["noigt"]?.ToString() ?? "");
            txtTinhTrang.Text = (dtThongTin.Rows[0]["tinhtrang"]?.ToString() ?? "");
            txtNamSinh.Text = (dtThongTin.Rows[0]["namsinh"]?.ToString() ?? "");
            txtTuyenBv.Text = (dtThongTin.Rows[0]["tuyenbv"]?.ToString() ?? "");
            txtChanDoanTD.Text = (dtThongTin.Rows[0]["cdoantd"]?.ToString() ?? "");
            txtLoaiQH.Text = (dtThongTin.Rows[0]["loaiqh"]?.ToString() ?? "");
            txtTenQH.Text = (dtThongTin.Rows[0]["hotenqh"]?.ToString() ?? "");
            txtDiaChiQH.Text = (dtThongTin.Rows[0]["diachiqh"]?.ToString() ?? "");

            // lấy thông tin đối tượng
            this.sMaDt = (dtThongTin.Rows[0]["madtuong"]?.ToString() ?? "");
            // Looks up the patient category by its code. When a row comes back, iBHYT gets its
            // bhyt flag, with a "0" prefix so that empty gives 0 and "1" ("01") gives 1.
            htDoiTuong = objBenhNhan.GetDoiTuong(this.sMaDt);
            if (htDoiTuong != null)
            {
                this.iBHYT = Convert.ToInt16("0" + (htDoiTuong["bhyt"]?.ToString() ?? ""));
            }
            else
            {
                // Kiểm tra cột cccd_required có tồn tại trong DMDoiTuong không
                if (!HisObj.CheckExistTableCollumn("dmdoituong", "cccd_required"))
                {
                    throw new Exception("Không tìm thấy cột cccd_required. Vui lòng liên hệ quản trị hệ thống kiểm tra cấu trúc!");
                }
            }

            txtMaDT.Text = (dtThongTin.Rows[0]["madtuong"]?.ToString() ?? "");
            txtTenDT.Text = (dtThongTin.Rows[0]["tendtuong"]?.ToString() ?? "");
            txtThe.Text = (dtThongTin.Rows[0]["mathe"]?.ToString() ?? "");

            // Card start and end dates are cast to DateTime only when their text is non-empty.
            // Otherwise the picker is marked null and keeps its old Value.
            if ((dtThongTin.Rows[0]["ngaybd"]?.ToString() ?? "") == "") ccboNgayBD.IsNullDate = true;
            else
            {
                ccboNgayBD.IsNullDate = false;
                ccboNgayBD.Value = ((DateTime)dtThongTin.Rows[0]["ngaybd"]);
            }
            if ((dtThongTin.Rows[0]["ngaykt"]?.ToString() ?? "") == "") ccboNgayKT.IsNullDate = true;
            else
            {
                ccboNgayKT.IsNullDate = false;
                ccboNgayKT.Value = ((DateTime)dtThongTin.Rows[0]["ngaykt"]);
            }
            txtMaBV.Text = (dtThongTin.Rows[0]["mabvdk"]?.ToString() ?? "");
            txtTenBV.Text = (dtThongTin.Rows[0]["tenbvdk"]?.ToString() ?? "");
            txtMaBVKB.Text = (dtThongTin.Rows[0]["mabvkb"]?.ToString() ?? "");
            txtTenBVKB.Text = (dtThongTin.Rows[0]["tenbvkb"]?.ToString() ?? "");
            txtMaNoiCap.Text = (dtThongTin.Rows[0]["manoicap"]?.ToString() ?? "");
            txtTenNoiCap.Text = (dtThongTin.Rows[0]["tennoicap"]?.ToString() ?? "");
            txtTuyen.Text = (dtThongTin.Rows[0]["tuyen"]?.ToString() ?? "");
            txtCongKham.Text = (dtThongTin.Rows[0]["tienck"]?.ToString() ?? "");
            mcboSS.Value = (dtThongTin.Rows[0]["dtss"]?.ToString() ?? "");
            txtMienChiTra.Text = (dtThongTin.Rows[0]["mienchitra"]?.ToString() ?? "");
            txtTheTam.Text = (dtThongTin.Rows[0]["thetam"]?.ToString() ?? "");

            // The payment-waiver date and the five-year date follow the same rule: an empty value
            // gives a null picker, and anything else is cast to DateTime.
            if ((dtThongTin.Rows[0]["ngaymienct"]?.ToString() ?? "") == "") cboNgayMien.IsNullDate = true;
            else
            {
                cboNgayMien.IsNullDate = false;
                cboNgayMien.Value = ((DateTime)dtThongTin.Rows[0]["ngaymienct"]);
            }
            if ((dtThongTin.Rows[0]["ngay5nam"]?.ToString() ?? "") == "") cboNgay5Nam.IsNullDate = true;
            else
            {
                cboNgay5Nam.IsNullDate = false;
                cboNgay5Nam.Value = ((DateTime)dtThongTin.Rows[0]["ngay5nam"]);
            }

            // Body measurements and vital signs are copied into the controls as text, so an empty
            // column gives an empty control.
            numChieuCao.Text = (dtThongTin.Rows[0]["chieucao"]?.ToString() ?? "");
            numCanNang.Text = (dtThongTin.Rows[0]["cannang"]?.ToString() ?? "");
            numVongNguc.Text = (dtThongTin.Rows[0]["vongnguc"]?.ToString() ?? "");
            numVongDau.Text = (dtThongTin.Rows[0]["vongdau"]?.ToString() ?? "");

            this.numHuyetAp.Text = (dtThongTin.Rows[0]["huyetap"]?.ToString() ?? "");
            numNhietDo.Text = (dtThongTin.Rows[0]["nhietdo"]?.ToString() ?? "");
            numMach.Text = (dtThongTin.Rows[0]["mach"]?.ToString() ?? "");
            numNhipTho.Text = (dtThongTin.Rows[0]["nhiptho"]?.ToString() ?? "");
            
            cboNhomMau.Text = (dtThongTin.Rows[0]["nhom_mau"]?.ToString() ?? "");
            // A new Hashtable is created on every call, so these Add calls cannot throw for keys
            // left over from a previous patient. Most values are stored raw, and DB nulls are kept
            // as they are.
            htBenhNhan = new Hashtable();

            htBenhNhan.Add("mabn", dtThongTin.Rows[0]["mabn"]);
            htBenhNhan.Add("makb", dtThongTin.Rows[0]["makb"]);
            htBenhNhan.Add("holot", dtThongTin.Rows[0]["holot"]);
            htBenhNhan.Add("ten", dtThongTin.Rows[0]["ten"]);
            htBenhNhan.Add("ngaysinh", dtThongTin.Rows[0]["ngaysinh"]);
            // Age, age unit and sex are stored as ints parsed with a "0" prefix. Empty gives "0" →
            // 0, and "25" gives "025" → 25.
            htBenhNhan.Add("tuoi", Int32.Parse("0" + dtThongTin.Rows[0]["tuoi"]?.ToString()));
            htBenhNhan.Add("dvttuoi", Int32.Parse("0" + dtThongTin.Rows[0]["dvttuoi"]?.ToString()));
            htBenhNhan.Add("gioitinh", Int32.Parse("0" + dtThongTin.Rows[0]["gioitinh"]?.ToString()));
            htBenhNhan.Add("maqg", dtThongTin.Rows[0]["maqg"]);
            htBenhNhan.Add("diachi", dtThongTin.Rows[0]["diachi"]);
            htBenhNhan.Add("maxa", dtThongTin.Rows[0]["maxa"]);
            htBenhNhan.Add("viettat", dtThongTin.Rows[0]["viettat"]);
            htBenhNhan.Add("phuongxa", dtThongTin.Rows[0]["phuongxa"]);
            htBenhNhan.Add("giayks", dtThongTin.Rows[0]["giayks"]);
            htBenhNhan.Add("dienthoai", dtThongTin.Rows[0]["dienthoai"]);
            htBenhNhan.Add("cmnd", dtThongTin.Rows[0]["cmnd"]);
            htBenhNhan.Add("madt", dtThongTin.Rows[0]["madt"]);
            htBenhNhan.Add("tendt", dtThongTin.Rows[0]["tendt"]);
            htBenhNhan.Add("matg", dtThongTin.Rows[0]["matg"]);
            htBenhNhan.Add("tentg", dtThongTin.Rows[0]["tentg"]);
            htBenhNhan.Add("manghe", dtThongTin.Rows[0]["manghe"]);
            htBenhNhan.Add("tennghe", dtThongTin.Rows[0]["tennghe"]);
            htBenhNhan.Add("macv", dtThongTin.Rows[0]["macv"]);
            htBenhNhan.Add("tencv", dtThongTin.Rows[0]["tencv"]);
            htBenhNhan.Add("noict", dtThongTin.Rows[0]["noict"]);
            htBenhNhan.Add("manoigt", dtThongTin.Rows[0]["manoigt"]);
            htBenhNhan.Add("noigt", dtThongTin.Rows[0]["noigt"]);
            htBenhNhan.Add("loaiqh", dtThongTin.Rows[0]["loaiqh"]);
            htBenhNhan.Add("hotenqh", dtThongTin.Rows[0]["hotenqh"]);
            htBenhNhan.Add("diachiqh", dtThongTin.Rows[0]["diachiqh"]);
            htBenhNhan.Add("dienthoaiqh", dtThongTin.Rows[0]["dienthoaiqh"]);
            htBenhNhan.Add("madtuong", dtThongTin.Rows[0]["madtuong"]);
            htBenhNhan.Add("tendtuong", dtThongTin.Rows[0]["tendtuong"]);
            htBenhNhan.Add("mathe", dtThongTin.Rows[0]["mathe"]);
            htBenhNhan.Add("ngaybd", dtThongTin.Rows[0]["ngaybd"]);
            htBenhNhan.Add("ngaykt", dtThongTin.Rows[0]["ngaykt"]);
            htBenhNhan.Add("mabvdk", dtThongTin.Rows[0]["mabvdk"]);
            htBenhNhan.Add("tenbvdk", dtThongTin.Rows[0]["tenbvdk"]);
            htBenhNhan.Add("mabvkb", dtThongTin.Rows[0]["mabvkb"]);
            htBenhNhan.Add("tenbvkb", dtThongTin.Rows[0]["tenbvkb"]);
            htBenhNhan.Add("manoicap", dtThongTin.Rows[0]["manoicap"]);
            htBenhNhan.Add("tennoicap", dtThongTin.Rows[0]["tennoicap"]);
            htBenhNhan.Add("tuyen", dtThongTin.Rows[0]["tuyen"]);
            htBenhNhan.Add("tinhtrang", dtThongTin.Rows[0]["tinhtrang"]);
            htBenhNhan.Add("tienck", dtThongTin.Rows[0]["tienck"]);
            htBenhNhan.Add("namsinh", dtThongTin.Rows[0]["namsinh"]);
            htBenhNhan.Add("dtss", dtThongTin.Rows[0]["dtss"]);
            htBenhNhan.Add("huyetap", dtThongTin.Rows[0]["huyetap"]);
            htBenhNhan.Add("mach", dtThongTin.Rows[0]["mach"]);
            htBenhNhan.Add("nhiptho", dtThongTin.Rows[0]["nhiptho"]);
            htBenhNhan.Add("nhom_mau", dtThongTin.Rows[0]["nhom_mau"]);
            htBenhNhan.Add("chieucao", dtThongTin.Rows[0]["chieucao"]);
            htBenhNhan.Add("vongdau", dtThongTin.Rows[0]["vongdau"]);
            htBenhNhan.Add("vongnguc", dtThongTin.Rows[0]["vongnguc"]);
            htBenhNhan.Add("cannang", dtThongTin.Rows[0]["cannang"]);
            htBenhNhan.Add("nhietdo", dtThongTin.Rows[0]["nhietdo"]);
        }
        /// <summary>
        /// Moves the form's binding for a catalog table to the first row whose column text equals
        /// pValue, with both sides trimmed. If no row matches, the position goes to 0. For example,
        /// rows "A","B","B" with a pValue of " B " end at position 1.
        /// </summary>
        private void viTriBinding(DataTable pTableName, string pCollumn, string pValue)
        {
            // songay is the row count. For an empty table the first assignment sets the position
            // to -1, the loop does not run, and the position then becomes 0.
            int songay = pTableName.Rows.Count;
            // Mặc định lấy dòng cuối danh mục
            this.BindingContext[pTableName].Position = songay - 1;

            // Chuyển đến dòng có giá trị cần tìm
            bool bFound = false;
            for (int i = 0; i < songay; i++)
            {
                // DBNull.ToString() gives an empty string here, so a blank pValue matches the
                // first row with a null or empty cell.
                string ghichu = pTableName.Rows[i][pCollumn].ToString();

                if (ghichu.Trim() == pValue.Trim())
                {
                    this.BindingContext[pTableName].Position = i;
                    bFound = true;
                    break;
                }
            }

            if (!bFound)
            {
                // Nếu không tìm thấy trong danh mục đẩy về mặc định
                this.BindingContext[pTableName].Position = 0;
            }
        }

        /// <summary>
        /// When focus leaves the family-name box, the trimmed text is upper-cased if sMaBvKb equals
        /// the code compared here. For any other facility it goes through toProper.
        /// </summary>
        private void txtHoLot_Leave(object sender, EventArgs e)
        {
            if (sMaBvKb == "92127") txtHoLot.Text = txtHoLot.Text.Trim().ToUpper();
            else txtHoLot.Text = ClsChangeType.toProper(txtHoLot.Text.Trim());
        }

        /// <summary>
        /// The given name gets the same rule as the family name: it is upper-cased for that one
        /// facility code and passed through toProper for all others.
        /// </summary>
        private void txtTen_Leave(object sender, EventArgs e)
        {
            if (sMaBvKb == "92127") txtTen.Text = txtTen.Text.Trim().ToUpper();
            else txtTen.Text = ClsChangeType.toProper(txtTen.Text.Trim());
        }
    }
}
