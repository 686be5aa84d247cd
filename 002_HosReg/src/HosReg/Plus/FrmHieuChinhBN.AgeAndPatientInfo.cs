/*
 * Handles keyboard navigation, hospital lookups, the address abbreviation box, age and birth-date
 * conversion, and loading a saved patient record into the patient-edit form's controls. Age entry
 * goes from numTuoi's key handler into tinhNgaySinh, which turns a count in the chosen unit into a
 * birth date. tinhTuoi goes the other way, picking a year, month or day unit from a birth date;
 * both read the shared fields dNgay and dtDVTuoi. The hospital pickers query the hospital table,
 * show the rows in FrmFind and write the chosen code and name into paired text boxes. getThongTin
 * copies the first row of dtThongTin into the controls, and some of those assignments fire
 * TextChanged handlers here, so their order matters. Several handlers act only while bChinh is
 * true.
 */
using DataAccess;
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.Windows.Forms;

using Janus.Windows.CalendarCombo;
using Janus.Windows.Common;
using Janus.Windows.GridEX;
using Janus.Windows.GridEX.EditControls;
using DanhMucB;
using LibraryApp;

using DH.XML4750.Adapters;


using OTH;

namespace HosReg.Plus 
{
    public partial class FrmHieuChinhBN : Form 
    {
        #region "FrmHieuChinhBN"
        private void chkTinh_CheckedChanged(object sender, EventArgs e)
        {
            // A new collection is built on every toggle, so the suggestions always match the
            // current checkbox state rather than adding to the previous list.
            AutoCompleteStringCollection Source = new AutoCompleteStringCollection();
            ArrayList arr = new ArrayList();
           
            // Checked picks arrTrongTinh and unchecked picks arrToanQuoc; each element is added
            // through ToString, so the lists may hold any object type.
            if (chkTinh.Checked)
                arr = arrTrongTinh;
            else
                arr = arrToanQuoc;

            for (int i = 0; i < arr.Count; i++)
            {
                Source.Add(arr[i].ToString()); 
            }
            // Suggest mode only shows a drop-down of matches and does not fill in the text, so the
            // user must still choose or type the full abbreviation.
            txtVietTat.AutoCompleteMode = AutoCompleteMode.Suggest;
            txtVietTat.AutoCompleteSource = AutoCompleteSource.CustomSource;
            txtVietTat.AutoCompleteCustomSource = Source;
        }
        private void txtMaBVDK_KeyDown(object sender, KeyEventArgs e)
        {
            // The whole handler is a no-op while bChinh is false, including F2, so the lookup
            // cannot be opened then.
            if (!bChinh)
                return; 
            if (e.KeyCode == Keys.Return)
            {
                // Enter on an empty code opens the picker; Enter on a filled code skips the lookup
                // and goes to the save button, so a typed code is not checked against the list
                // here.
                if (txtMaBVDK.Text.Trim() == "")
                {
                   show_DMBenhVien(true, chkTheTam.Checked); 
                }
                else
                    btnLuu.Focus();
            }
            else if (e.KeyCode == Keys.Down)
            {
                btnLuu.Focus();
            }
                
            else if (e.KeyCode == Keys.Up)
            {
                ccboNgayBD.Focus();
            }  
            else if (e.KeyCode == Keys.F2)
            {
                show_DMBenhVien(true, chkTheTam.Checked);
            }
        }
        /// <summary>
        /// bDK selects which box pair receives the result: true writes the registered-hospital
        /// boxes (txtMaBVDK/txtTenBVDK) and false writes the issuing-hospital boxes
        /// (txtMaBVCap/txtTenBVCap). pTheTam only widens the query filter.
        /// </summary>
        private void show_DMBenhVien(bool bDK,bool pTheTam)
        {
            string sSQL = "";
            sSQL = sSQL + " select mabv,tenbv, diachi from " + ClsTableName.tbl_dmbenhvien;
            sSQL = sSQL + " where bhyt = 1";
            // COALESCE maps a null xoa to 0. With pTheTam the filter is xoa != 1, which also
            // admits rows with xoa values other than 0 and 1. Without it only xoa = 0 or null
            // passes.
            if (pTheTam)
                sSQL += "  and COALESCE(xoa , 0) != 1 ";
            else
                sSQL += "  and COALESCE(xoa , 0) = 0 ";
            sSQL += " order by mabv";
            FrmFind frm = new FrmFind(Janus.Windows.Common.VisualStyle.Standard, sSQL, "Danh mục bệnh viện", new string[] { "Mã bệnh viện", "Tên bệnh viện", "Địa chỉ" }, ClsConnection.conn);
            frm.AddRowCondition("tenbv", "Tên bệnh viện");
            frm.AddRowCondition("mabv", "Mã bệnh viện");
            // ShowDialog blocks until the search form closes, so resultRow is read only after the
            // user has picked a row or dismissed the dialog.
            frm.ShowDialog();
            if (frm.resultRow != null)
            {
                if (bDK)
                {
                    txtMaBVDK.Text = frm.resultRow.Cells["mabv"].Value.ToString();
                    txtTenBVDK.Text = frm.resultRow.Cells["tenbv"].Value.ToString();
                    // The route options lock when the chosen hospital code equals sMaBvKb. Picking
                    // sMaBvKb disables both options and checks optCungTuyen; any other code
                    // enables both and checks optTraiTuyen, which overwrites a previous manual
                    // choice.
                    optCungTuyen.Enabled = txtMaBVDK.Text.Trim() != sMaBvKb;
                    optTraiTuyen.Enabled = txtMaBVDK.Text.Trim() != sMaBvKb;
                    if (txtMaBVDK.Text.Trim() == sMaBvKb)
                        optCungTuyen.Checked = true;
                    else
                        optTraiTuyen.Checked = true;
                }
                else
                {
                    txtMaBVCap.Text = frm.resultRow.Cells["mabv"].Value.ToString();
                    txtTenBVCap.Text = frm.resultRow.Cells["tenbv"].Value.ToString();
                }
              
            }
            else
            {
                // When resultRow is null, the target pair is cleared and focus returns to its code
                // box, so a cancelled lookup never leaves a stale name next to a new code.
                if (bDK)
                {
                    txtMaBVDK.Text = "";
                    txtTenBVDK.Text = "";
                    txtMaBVDK.Focus();
                }
                else
                {
                    txtMaBVCap.Text = "";
                    txtTenBVCap.Text = "";
                    txtMaBVCap.Focus();
                }
            }
        }
        /// <summary>
        /// Works like show_DMBenhVien but always uses the strict xoa = 0 filter and writes to the
        /// tuberculosis-treatment hospital boxes.
        /// </summary>
        private void show_DMBenhVienDTLao()
        {
            string sSQL = "";
            sSQL = sSQL + " select mabv,tenbv, diachi from " + ClsTableName.tbl_dmbenhvien;
            sSQL = sSQL + " where bhyt = 1";
            sSQL += "  and COALESCE(xoa , 0) = 0 ";
            sSQL += " order by mabv";
            FrmFind frm = new FrmFind(Janus.Windows.Common.VisualStyle.Standard, sSQL, "Danh mục bệnh viện", new string[] { "Mã bệnh viện", "Tên bệnh viện", "Địa chỉ" }, ClsConnection.conn);
            frm.AddRowCondition("tenbv", "Tên bệnh viện");
            frm.AddRowCondition("mabv", "Mã bệnh viện");
            frm.ShowDialog();
            // Returns the selected row's code and name, or clears both boxes and refocuses the
            // code box when resultRow is null.
            if (frm.resultRow != null)
            {
                txtMaBvDieuTriLao.Text = frm.resultRow.Cells["mabv"].Value.ToString();
                txtTenBvDieuTriLao.Text = frm.resultRow.Cells["tenbv"].Value.ToString();
            }
            else
            {
                txtMaBvDieuTriLao.Text = "";
                txtTenBvDieuTriLao.Text = "";
                txtMaBvDieuTriLao.Focus();               
            }
        }
        #endregion


        #region "control key"
        private void ccboNgaySinh_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter moves to the age box and Up moves back to the name box, but only while bChinh
            // is true; otherwise the keys are ignored here.
            if (e.KeyCode == Keys.Return && bChinh)
                numTuoi.Focus();
            else
                if (e.KeyCode == Keys.Up && bChinh)
                    txtTen.Focus();               
        }
        private void numTuoi_KeyDown(object sender, KeyEventArgs e)
        {
            // Enter and Right are treated the same. Only while bChinh is true does a positive age
            // trigger the birth-date calculation; zero or less shows a message and reselects the
            // box.
            if (e.KeyCode == Keys.Return || e.KeyCode == Keys.Right)
            {
                if (bChinh)
                {
                    if (numTuoi.Value > 0)
                    {
                        tinhNgaySinh();
                    }
                    else
                    {
                        MsgBoxAdv.Information("Tuổi bệnh nhân không hợp lệ.");
                        numTuoi.Select();
                    }
                }
                // Focus moves to the unit box after the check in every case, including after the
                // invalid-age message and regardless of bChinh.
                mcboDvtuoi.Focus();
                
            }
            else if (e.KeyCode == Keys.Down)
                mcboGioiTinh.Focus();
        }
        private void mcboDvtuoi_KeyDown(object sender, KeyEventArgs e)
        {
            // Space opens the unit list so it can be chosen from the keyboard; Enter moves on to
            // the gender box. The same pattern repeats in the gender and country handlers below.
            if (e.KeyCode == Keys.Return)
            {
                mcboGioiTinh.Focus();
            }
            else
                if (e.KeyCode == Keys.Space)
                    mcboDvtuoi.DroppedDown = true; 
        }
        private void mcboGioiTinh_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                mcboQuocGia.Focus();
            else
                if (e.KeyCode == Keys.Space)
                    mcboGioiTinh.DroppedDown = true;
        }
        private void mcboQuocGia_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                txtDiaChi.Focus();
            else
                if (e.KeyCode == Keys.Space)
                    mcboQuocGia.DroppedDown = true;
        }       
        private void txtDiaChi_Enter(object sender, EventArgs e)
        {
            // Putting the caret at the end lets typing on entry append to an existing address
            // instead of replacing a selected one.
            txtDiaChi.SelectionStart = txtDiaChi.Text.Length; 
        }
        #endregion

        #region txtVietTat
        private void txtVietTat_Enter(object sender, EventArgs e)
        {
            // On entry while bChinh is true, the box widens to 310 pixels and selects all its
            // text, so typing replaces the old abbreviation.
            if (bChinh)
            {
                txtVietTat.SelectAll();
                txtVietTat.Size = new System.Drawing.Size(310, 20);               
            }
        }
        private void txtVietTat_Leave(object sender, EventArgs e)
        {
            if (bChinh)
            {
                // The box shrinks back to 84 pixels only when text remains; an emptied box stays
                // wide and the address helper is not called.
                if (txtVietTat.Text.Trim() != "")
                {
                    txtVietTat.Size = new System.Drawing.Size(84, 20);
                    // DmDiaphuong4750_2Cap.txtVietTat_Leave receives the abbreviation, commune
                    // code, phone, address and ward boxes plus chkTinh and sMaTinh, and is left to
                    // fill them from the typed abbreviation.
                    DmDiaphuong4750_2Cap.txtVietTat_Leave(this.txtVietTat,this.txtMaXa,this.txtDienThoai,this.txtDiaChi,this.txtPhuongXa,chkTinh,sMaTinh);
                }
                
            }
        }
        private void txtVietTat_TextChanged(object sender, EventArgs e)
        {
            // Runs on every text change, including the programmatic one in getThongTin.
            xoaMaXa();
        }
        // An emptied abbreviation drops the commune it had chosen.
        private void xoaMaXa()
        {
            if (txtVietTat.Text.Trim() == "") txtMaXa.Text = "";
        }
        #endregion
      
        #region "Tuoi"   
        /// <summary>
        /// Converts numTuoi in the unit held by mcboDvtuoi (1 handled as years, 2 as months,
        /// anything else as days) into a birth date in ccboNgaySinh. The month ceiling of 72 and
        /// the day ceiling of 30 line up with the thresholds tinhTuoi uses to go back from a date
        /// to a unit.
        /// </summary>
        private void tinhNgaySinh()
        {
            switch (ClsChangeType.change_int(mcboDvtuoi.Value))
            {
                case 1:
                    if (numTuoi.Value > 0)
                    {
                        // Order of checks in the year branch: a value above the current year is
                        // rejected and reset to 0; above 1000 it is read as a birth year; 150 up
                        // to 1000 is rejected and reset to 1; below 6 it becomes months; 6 to 149
                        // is an age in years.
                        if (numTuoi.Value > DateTime.Today.Year)
                        {
                            MsgBoxAdv.Information("Năm sinh không hợp lệ.");
                            numTuoi.Value = 0;
                            numTuoi.Focus();
                        }
                        else
                            if (numTuoi.Value > 1000)
                            {
                                // Four-digit values are treated as a birth year rather than an
                                // age: e.g. 1985 keeps the current month and day of the date box
                                // and sets the year to 1985 (a day missing from that month in
                                // 1985 falls back to 1), then tinhTuoi recomputes the age and
                                // unit from that date.
                                ccboNgaySinh.Value = new DateTime(numTuoi.Value, (ccboNgaySinh.Value.Month != 1) ? ccboNgaySinh.Value.Month : 1, (ccboNgaySinh.Value.Day != 1 && ccboNgaySinh.Value.Day <= DateTime.DaysInMonth(numTuoi.Value, ccboNgaySinh.Value.Month)) ? ccboNgaySinh.Value.Day : 1);
                                tinhTuoi();
                            }
                            else
                                if (numTuoi.Value < 150)
                                {
                                    // Ages under 6 years switch to the month unit. Example: 3
                                    // gives iThang = 36, the birth date goes 36 months back from
                                    // dNgay, numTuoi becomes 36 and the unit becomes 2.
                                    if (numTuoi.Value < 6)
                                    {
                                        int iThang = numTuoi.Value * 12;
                                        // The birth date is set iThang months back from dNgay,
                                        // as the month branch counts back from dNgay.
                                        ccboNgaySinh.Value = dNgay.AddMonths(-iThang);
                                        numTuoi.Value = iThang;
                                        mcboDvtuoi.Value = 2;  
                                    }
                                    else
                                    {
                                        // Toggling IsNullDate on and then off leaves the date box
                                        // in a non-null state before its Month and Day are read
                                        // and replaced below.
                                        ccboNgaySinh.IsNullDate = true;
                                        ccboNgaySinh.IsNullDate = false;
                                        // Only the year is derived from the age; a month or day of
                                        // 1 stays 1, any other month or day already in the box is
                                        // kept, except a day missing from that month in the derived
                                        // year, which falls back to 1. Example: age 30 in the
                                        // current year Y with box 15/03 gives 15/03/(Y-30).
                                        ccboNgaySinh.Value = new DateTime(DateTime.Today.Year - numTuoi.Value, (ccboNgaySinh.Value.Month != 1) ? ccboNgaySinh.Value.Month : 1, (ccboNgaySinh.Value.Day != 1 && ccboNgaySinh.Value.Day <= DateTime.DaysInMonth(DateTime.Today.Year - numTuoi.Value, ccboNgaySinh.Value.Month)) ? ccboNgaySinh.Value.Day : 1);
                                    }                                                                
                                }
                                else 
                                {
                                    MsgBoxAdv.Information("Tuổi không hợp lệ.");
                                    numTuoi.Value = 1;
                                    numTuoi.Focus();
                                }
                    }
                    else
                    {
                        MsgBoxAdv.Information("Tuổi không hợp lệ.");
                        numTuoi.Value = 1;
                        numTuoi.Focus();
                    }                  
                    break;
                case 2://thang
                    if (numTuoi.Value > 0)
                    {
                        // More than 72 months is rejected; larger ages must be entered in years.
                        if (numTuoi.Value > 72)
                        {
                            MsgBoxAdv.Information("Tháng tuổi không hợp lệ.");
                            numTuoi.Value = 1;
                            numTuoi.Focus();
                        }
                        else
                        {
                            ccboNgaySinh.IsNullDate = true;
                            ccboNgaySinh.IsNullDate = false;
                            int iNamThang = 0, iThang = 0;
                            // The month count is split into whole years and leftover months, and
                            // the leftover is then subtracted from dNgay's month. If the
                            // subtraction would reach zero or below, the code borrows a year.
                            // Example with dNgay in March: 14 months gives 1 year and 2 months, 2
                            // < 3, so January of dNgay's year minus 1. Example with 5 months: 0
                            // years and 5 months, 5 >= 3, so month 3-5+12 = 10 and 1 year back,
                            // giving October of the previous year.
                            iNamThang = numTuoi.Value / 12;
                            iThang = numTuoi.Value % 12;
                            if (iThang != 0)
                            {
                                if (iThang < dNgay.Month)
                                    iThang = dNgay.Month - iThang;
                                else
                                {
                                    iThang = dNgay.Month - iThang + 12;
                                    iNamThang++;
                                }                                
                                // The day is kept from the box unless it is 1 or does not exist in
                                // the target month, in which case it becomes 1. For example, day
                                // 31 with a target month of April gives day 1.
                                ccboNgaySinh.Value = new DateTime(dNgay.Year - iNamThang, iThang, (ccboNgaySinh.Value.Day == 1 || ccboNgaySinh.Value.Day > DateTime.DaysInMonth(dNgay.Year - iNamThang, iThang)) ? 1 : ccboNgaySinh.Value.Day);
                            }

                            else
                                ccboNgaySinh.Value = new DateTime(dNgay.Year - iNamThang, dNgay.Month, (ccboNgaySinh.Value.Day == 1 || ccboNgaySinh.Value.Day > DateTime.DaysInMonth(dNgay.Year - iNamThang, dNgay.Month)) ? 1 : ccboNgaySinh.Value.Day);
                        }
                    }
                    else
                    {
                        MsgBoxAdv.Information("Tuổi không hợp lệ.");
                        numTuoi.Value = 1;
                        numTuoi.Focus();
                    }                    
                    break;
                default://ngay
                    if (numTuoi.Value > 0)
                    {
                        // Day ages above 30 are rejected; older infants must be entered in months.
                        if (numTuoi.Value > 30)
                        {
                            MsgBoxAdv.Information("Ngày tuổi không hợp lệ.");
                            numTuoi.Value = 1;
                            numTuoi.Focus();
                        }
                        else
                        {
                            ccboNgaySinh.IsNullDate = true;
                            ccboNgaySinh.IsNullDate = false;
                            // Counts back from DateTime.Today, while the month and under-6 year
                            // branches count back from dNgay.
                            ccboNgaySinh.Value = DateTime.Today.AddDays(-numTuoi.Value);
                        }
                    }
                    else
                    {
                        MsgBoxAdv.Information("Tuổi không hợp lệ.");
                        numTuoi.Value = 1;
                        numTuoi.Focus();
                    }                                     
                    break;
            }            
        }
        /// <summary>
        /// Derives numTuoi and the unit from ccboNgaySinh. The unit's value and display text are
        /// copied from dtDVTuoi rows: row 0 goes with a year count, row 1 with a month count and
        /// row 2 with a day count. A future date only shows a message and reselects the box;
        /// numTuoi is left unchanged.
        /// </summary>
        private void tinhTuoi()
        {
            if (ccboNgaySinh.Value > DateTime.Today)
            {
                MsgBoxAdv.Information("Ngày sinh không thể lớn hơn ngày hiện tại.");
                ccboNgaySinh.Select();
            }
            else
                if (ccboNgaySinh.Value == DateTime.Today)
                {
                    // A birth date of today is recorded as 1 in the day unit rather than 0.
                    numTuoi.Value = 1;
                    mcboDvtuoi.Value = dtDVTuoi.Rows[2]["dvttuoi"];             
                    mcboDvtuoi.Text = dtDVTuoi.Rows[2]["diengiai"].ToString();
                }
                else
                { 
                    // Calendar-month difference against today, ignoring days. Example: born in
                    // April of last year with today in February gives 2 - 4 + 12 = 10 months.
                    int thang =DateTime.Today.Month - ccboNgaySinh.Value.Month + (DateTime.Today.Year - ccboNgaySinh.Value.Year) * 12;   
                    // Above 72 months the age becomes a plain difference of calendar years, so
                    // month and day do not lower it.
                    if (thang > 72)
                    {
                        numTuoi.Value = DateTime.Today.Year - ccboNgaySinh.Value.Year;
                        mcboDvtuoi.Value = dtDVTuoi.Rows[0]["dvttuoi"];                                
                        mcboDvtuoi.Text = dtDVTuoi.Rows[0]["diengiai"].ToString();    
                    }
                    else
                    { 
                        // The under-30-days test and the day count measure from dNgay, while the
                        // month count above measures from today.
                        if ((dNgay - ccboNgaySinh.Value).TotalDays < 30)
                        {
                            numTuoi.Value = (dNgay.Date - ccboNgaySinh.Value.Date).Days;  
                            mcboDvtuoi.Value = dtDVTuoi.Rows[2]["dvttuoi"];
                            mcboDvtuoi.Text = dtDVTuoi.Rows[2]["diengiai"].ToString();          
                        }
                        else 
                        {                                      
                            numTuoi.Value = thang;
                            mcboDvtuoi.Value = dtDVTuoi.Rows[1]["dvttuoi"];             
                            mcboDvtuoi.Text = dtDVTuoi.Rows[1]["diengiai"].ToString();
                        }  
                    }
                }           
        }        
        #endregion

        #region "control"
      
        private void btnCapNhat_Click(object sender, EventArgs e)
        {
            // The wait indicator wraps loadBenhNhan, so it is shown for the whole reload.
            XWait.wait(this);
            loadBenhNhan();
            XWait.nowait();          
        }
        private void btnEsc_Click(object sender, EventArgs e)
        {
            if (bChinh)
            {
                btnLuu.Focus();
            }
        }
        /// <summary>
        /// Fires whenever txtThe.Text changes, including when getThongTin loads the card number. It
        /// mirrors the text into txtBH, splits it into the six boxes and always makes grpTuyen
        /// visible.
        /// </summary>
        private void txtThe_TextChanged(object sender, System.EventArgs e)
        {
            txtBH.Text = txtThe.Text;
            split_BHMoi(txtThe.Text.Trim());
            grpTuyen.Visible = true;
        }

        private void split_BHMoi(string bhyt)
        {
            if (bhyt != "")
            {
                // Padding to 15 makes the fixed slices 2+1+2+3+3+4 = 15 safe for shorter input;
                // short input leaves trailing spaces in the last parts, and characters past 15 are
                // dropped. Example: "AB1234567890123" splits into AB, 1, 23, 456, 789 and 0123.
                bhyt = bhyt.PadRight(15, ' ');
                txtBHMoi1.Text = bhyt.Substring(0, 2);
                txtBHMoi2.Text = bhyt.Substring(2, 1);
                txtBHMoi3.Text = bhyt.Substring(3, 2);
                txtBHMoi4.Text = bhyt.Substring(5, 3);
                txtBHMoi5.Text = bhyt.Substring(8, 3);
                txtBHMoi6.Text = bhyt.Substring(11, 4);
            }
            else
            {
                txtBHMoi1.Text = "";
                txtBHMoi2.Text = "";
                txtBHMoi3.Text = "";
                txtBHMoi4.Text = "";
                txtBHMoi5.Text = "";
                txtBHMoi6.Text = "";
            }
        }
        #endregion

        private void dgBenhNhan_Click(object sender, EventArgs e)
        {

        }
        /// <summary>
        /// Does nothing when dtThongTin is null or empty; otherwise only row 0 is read. Date
        /// columns whose text is empty set the matching box to a null date instead of assigning a
        /// value.
        /// </summary>
        private void getThongTin()
        {
            if (dtThongTin != null && dtThongTin.Rows.Count > 0)
                {
                    // This is a direct cast, so the birth-date column must hold a DateTime; unlike
                    // the other date columns, it has no empty-value check.
                    ccboNgaySinh.Value = (DateTime)dtThongTin.Rows[0]["ngaysinh"];                   
                    numTuoi.Value = Convert.ToInt32(dtThongTin.Rows[0]["tuoi"]);                  
                    mcboDvtuoi.Value = Convert.ToInt32(dtThongTin.Rows[0]["dvttuoi"]);
                    mcboGioiTinh.Value = Convert.ToInt32(dtThongTin.Rows[0]["gioitinh"]);                  
                    mcboQuocGia.Value = dtThongTin.Rows[0]["maqg"].ToString();
                    txtDiaChi.Text = dtThongTin.Rows[0]["diachi"].ToString();
                    txtMaHoNgheo.Text = dtThongTin.Rows[0]["mahongheo"].ToString();
                    // The abbreviation is set before the commune code because its TextChanged
                    // handler clears txtMaXa when the abbreviation is empty. Reversing the two
                    // lines would wipe a stored commune code.
                    txtVietTat.Text = dtThongTin.Rows[0]["viettat"].ToString();
                    txtMaXa.Text = dtThongTin.Rows[0]["maxa"].ToString();
                    txtPhuongXa.Text = dtThongTin.Rows[0]["phuongxa"].ToString();
                    txtGiayKS.Text = dtThongTin.Rows[0]["giayks"].ToString();
                    txtDienThoai.Text = dtThongTin.Rows[0]["dienthoai"].ToString();
                    txtEmail.Text = dtThongTin.Rows[0]["email"].ToString();
                    txtCMND.Text = dtThongTin.Rows[0]["cmnd"].ToString();
                    txtNoiCap.Text = dtThongTin.Rows[0]["noicap"].ToString();
                    txtSoBHXH.Text = dtThongTin.Rows[0]["bhxh"].ToString();                    
                    txtMaDToc.Text = dtThongTin.Rows[0]["madt"].ToString();
                    txtTenDToc.Text = dtThongTin.Rows[0]["tendt"].ToString();
                    txtMaTG.Text = dtThongTin.Rows[0]["matg"].ToString();
                    txtTenTG.Text = dtThongTin.Rows[0]["tentg"].ToString();
                    txtMaNghe.Text = dtThongTin.Rows[0]["manghe"].ToString();
                    txtTenNghe.Text = dtThongTin.Rows[0]["tennghe"].ToString();
                    txtMaCV.Text = dtThongTin.Rows[0]["macv"].ToString();
                    txtTenCV.Text = dtThongTin.Rows[0]["tencv"].ToString();
                    txtNoiCT.Text = dtThongTin.Rows[0]["noict"].ToString();
                    txtBacLuong.Text = dtThongTin.Rows[0]["bacluong"].ToString();
                    txtDiaChiNoiCT.Text = dtThongTin.Rows[0]["diachinoict"].ToString();
                    txtMaNoiGT.Text = dtThongTin.Rows[0]["manoigt"].ToString();
                    txtNoiGT.Text = dtThongTin.Rows[0]["noigt"].ToString();

                    txtSoChuyenTuyenTD.Text = dtThongTin.Rows[0]["socttd"].ToString();
                    // Prefixing "0" turns an empty value into "0", and a digit string such as "3"
                    // into "03", before the conversion to int.
                    mcboTTChuyenTuyen.Value = ClsChangeType.change_int("0" + dtThongTin.Rows[0]["trangthaichuyentuyen"].ToString());

                    chkXNGiayLuu.Checked = dtThongTin.Rows[0]["giayxacnhancutru"].ToString() == "1";
                    if (dtThongTin.Rows[0]["ngaycap"].ToString() == "")
                        cboNgayCap.IsNullDate = true;
                    else
                    {
                        cboNgayCap.IsNullDate = false;
                        cboNgayCap.Value = ClsChangeType.Ngay_Chuyen_Ngay(dtThongTin.Rows[0]["ngaycap"]);
                    }
                    // Only a stored value equal to boolean false produces a name built from
                    // "giayluu_" and the trimmed txtMakb text; true or DBNull leaves the box
                    // empty. The giayluuchuyentuyen check below follows the same rule with
                    // "giaycv_".
                    if(dtThongTin.Rows[0]["giayluu"].Equals(false))
                        txtGiayLuu.Text = "giayluu_" + txtMakb.Text.Trim();
                    else
                        txtGiayLuu.Text="";
                    if (dtThongTin.Rows[0]["tungaytd"].ToString() == "")
                        cboDTTuNgay.IsNullDate = true;
                    else
                    {
                        cboDTTuNgay.IsNullDate = false;
                        cboDTTuNgay.Value = ClsChangeType.Ngay_Chuyen_Ngay(dtThongTin.Rows[0]["tungaytd"]);
                    }
                    if (dtThongTin.Rows[0]["denngaytd"].ToString() == "")
                        cboDTDenNgay.IsNullDate = true;
                    else
                    {
                        cboDTDenNgay.IsNullDate = false;
                        cboDTDenNgay.Value = ClsChangeType.Ngay_Chuyen_Ngay(dtThongTin.Rows[0]["denngaytd"]);
                    }
                    if (dtThongTin.Rows[0]["giayluuchuyentuyen"].Equals(false))
                        txtGiayLuuCv.Text = "giaycv_" + txtMakb.Text.Trim();
                    else
                        txtGiayLuuCv.Text = "";


                    txtTinhTrang.Text = dtThongTin.Rows[0]["tinhtrang"].ToString();
                    txtNamSinh.Text = dtThongTin.Rows[0]["namsinh"].ToString();
                    txtTuyenBv.Text = dtThongTin.Rows[0]["tuyenbv"].ToString();

                    txtChanDoanTD.Text = dtThongTin.Rows[0]["cdoantd"].ToString();
                    txtLoaiQH.Text = dtThongTin.Rows[0]["loaiqh"].ToString();
                    txtTenQH.Text = dtThongTin.Rows[0]["hotenqh"].ToString();
                    txtDiaChiQH.Text = dtThongTin.Rows[0]["diachiqh"].ToString();
                    txtDienThoaiQH.Text = dtThongTin.Rows[0]["dienthoaiqh"].ToString();
                    txtCMQH.Text = dtThongTin.Rows[0]["cmndqh"].ToString();

                    txtMaDT.Text = dtThongTin.Rows[0]["madtuong"].ToString();
                    txtTenDT.Text = dtThongTin.Rows[0]["tendtuong"].ToString();
                    // Setting the card number fires txtThe_TextChanged, which also fills txtBH and
                    // the six split boxes.
                    txtThe.Text = dtThongTin.Rows[0]["mathe"].ToString();
                    if (dtThongTin.Rows[0]["ngaybd"].ToString() == "")
                        ccboNgayBD.IsNullDate = true;
                    else
                    {
                        ccboNgayBD.IsNullDate = false;
                        ccboNgayBD.Value = (DateTime)dtThongTin.Rows[0]["ngaybd"];
                    }
                    if (dtThongTin.Rows[0]["ngaykt"].ToString() == "")
                        ccboNgayKT.IsNullDate = true;
                    else
                    {
                        ccboNgayKT.IsNullDate = false;
                        ccboNgayKT.Value = (DateTime)dtThongTin.Rows[0]["ngaykt"];
                    }
                    txtMaBVDK.Text = dtThongTin.Rows[0]["mabvdk"].ToString();
                    txtTenBVDK.Text = dtThongTin.Rows[0]["tenbvdk"].ToString();
                    txtMaBVKB.Text = dtThongTin.Rows[0]["mabvkb"].ToString();
                    txtTenBVKB.Text = dtThongTin.Rows[0]["tenbvkb"].ToString();
                    txtMaNoiCap.Text = dtThongTin.Rows[0]["manoicap"].ToString();
                    txtTenNoiCap.Text = dtThongTin.Rows[0]["tennoicap"].ToString();

                    txtTuyen.Text = dtThongTin.Rows[0]["tuyen"].ToString();
                    txtCongKham.Text = dtThongTin.Rows[0]["tienck"].ToString();
                    mcboSS.Value = dtThongTin.Rows[0]["dtss"].ToString();
                    txtMienChiTra.Text = dtThongTin.Rows[0]["mienchitra"].ToString();    
           
                    txtTheTam.Text = dtThongTin.Rows[0]["thetam"].ToString();  
                    if (dtThongTin.Rows[0]["ngaymienct"].ToString() == "")
                        cboNgayMien.IsNullDate = true;
                    else
                    {
                        cboNgayMien.IsNullDate = false;
                        cboNgayMien.Value = (DateTime)dtThongTin.Rows[0]["ngaymienct"];
                    }
                    if (dtThongTin.Rows[0]["ngay5nam"].ToString() == "")
                        cboNgay5Nam.IsNullDate = true;
                    else
                    {
                        cboNgay5Nam.IsNullDate = false;
                        cboNgay5Nam.Value = (DateTime)dtThongTin.Rows[0]["ngay5nam"];
                    }
                    numChieuCao.Text = dtThongTin.Rows[0]["chieucao"].ToString();
                    numCanNang.Text = dtThongTin.Rows[0]["cannang"].ToString();
                    numVongNguc.Text = dtThongTin.Rows[0]["vongnguc"].ToString();
                    numVongDau.Text = dtThongTin.Rows[0]["vongdau"].ToString();
                    numHuyetAp.Text = dtThongTin.Rows[0]["huyetap"].ToString(); 
                    numNhietDo.Text = dtThongTin.Rows[0]["nhietdo"].ToString();
                    numMach.Text = dtThongTin.Rows[0]["mach"].ToString();
                    numNhipTho.Text = dtThongTin.Rows[0]["nhiptho"].ToString();  
                    cboNhomMau.Text = dtThongTin.Rows[0]["nhom_mau"].ToString();
                    txtHb.Text = dtThongTin.Rows[0]["hb"].ToString();
                    txtFio2.Text = dtThongTin.Rows[0]["fio2"].ToString();
                  

            

                    // The group caption shows "Trái tuyến" only when tuyenxml is "1"; any other
                    // value clears the caption.
                    grpTuyen.Text = dtThongTin.Rows[0]["tuyenxml"].ToString() == "1" ? "Trái tuyến" : "";
                    optKhamLao.Checked = dtThongTin.Rows[0]["benhnhan_lao"].ToString() == "1";
                    txtMaBvDieuTriLao.Text = dtThongTin.Rows[0]["mabv_dieutri_lao"].ToString();
                    // The treatment-hospital name is looked up through objBenhNhan.GetBenhVien
                    // only when a code is present; an empty code just clears the name.
                    if (txtMaBvDieuTriLao.Text.Trim() != "")
                    {
                        txtTenBvDieuTriLao.Text = objBenhNhan.GetBenhVien(txtMaBvDieuTriLao.Text.Trim())["tenbv"].ToString();
                    }
                    else
                    {
                        txtTenBvDieuTriLao.Text = "";
                    }
                    string ngaychungnhan_lao = dtThongTin.Rows[0]["ngaychungnhan_lao"].ToString();
                    if (dtThongTin.Rows[0]["ngaychungnhan_lao"].ToString() == "")
                        ccboNgayChungNhanLao.IsNullDate = true;
                    else
                    {
                        ccboNgayChungNhanLao.IsNullDate = false;
                        ccboNgayChungNhanLao.Value = ClsChangeType.Ngay_Chuyen_Ngay(dtThongTin.Rows[0]["ngaychungnhan_lao"]);
                    }
                    // bBANT reverses the meaning of the status: when true, any tinhtrang other
                    // than "0" checks chkCapCuu; when false, only "0" checks it.
                    chkCapCuu.Checked = (bBANT ? txtTinhTrang.Text != "0": txtTinhTrang.Text == "0");               
                }
        }

    }
}
