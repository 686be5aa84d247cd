/*
 * Event handlers for the patient edit form. They react to the user leaving or typing in fields
 * (object code, age unit, birth date, insurance card, referral and transfer status). Each lookup
 * goes through objBenhNhan, and the result fills dependent fields and switches controls on or off.
 * Several handlers share form fields: txtMaDT_Leave and txtMaDT_TextChanged write htDoiTuong and
 * iBHYT, which the age, birth-date and fee handlers read later, so the current object code must be
 * looked up first. The card-history button ends by writing txtBH and txtMaDT and then calling
 * txtMaDT_Leave and txtMaBVDK_Leave directly, so manual and looked-up entry recompute the same
 * way.
 */
using DataAccess;
#pragma warning disable
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Globalization;
using System.Linq;

using LibraryApp;
using DanhMucB;

using Npgsql;
using NpgsqlTypes;

using DH.XML4750;

using OTH;
using OTH.XForms;
using OTH.XForms.HosBHXH;
using OTH.Entity.HosBHXH;
using OTH.Adapter.HosBHXH;
using Janus.Windows.GridEX;
using Janus.Windows.GridEX.EditControls;

namespace HosReg.Plus
{
	public partial class FrmHieuChinhBN : Form
	{
        /// <summary>
        /// Works only while the code box is editable. A found object sets iBHYT, the object name,
        /// the fee record htTienCK, the examination fee and the insurance-entry state. An empty or
        /// unknown code opens the object catalog instead.
        /// </summary>
        private void txtMaDT_Leave(object sender, EventArgs e)
        {
            if (!txtMaDT.ReadOnly)
            {
                if (txtMaDT.Text.Trim() != "")
                {
                    htDoiTuong = objBenhNhan.GetDoiTuong(txtMaDT.Text.Trim());
                    if (htDoiTuong != null)
                    {
                        // The "0" prefix makes a missing or empty bhyt parse as 0; "2" becomes
                        // "02", which parses as 2.
                        iBHYT = Convert.ToInt32("0" + htDoiTuong["bhyt"]);
                        txtTenDT.Text = htDoiTuong["tendt"] + "";
                        htTienCK = objBenhNhan.GetCls(htDoiTuong["macls"] + "", thongtu37);
                        if (iBHYT == 1 || iBHYT == 2)
                        {
                            // For bhyt 1 or 2, the system setting laygiadan equal to "1" switches
                            // the fee from the giabh price to the giadan price.
                            if ((objBenhNhan.GetSystem("laygiadan") + "") == "1")
                                txtCongKham.Text = Convert.ToDouble("0" + htTienCK?["giadan"]) + "";
                            else txtCongKham.Text = Convert.ToDouble("0" + htTienCK?["giabh"]) + "";
                        }
                        else
                        {
                            // Objects with any other bhyt value always take giadan, are forced to
                            // same-route and have the route group locked.
                            txtCongKham.Text = Convert.ToDouble("0" + htTienCK?["giadan"]) + "";
                            optCungTuyen.Checked = true;
                            grpTuyen.Enabled = false;
                        }
						// The same iBHYT test now picks focus and card entry. Insured objects go
						// to the segmented card fields. Objects with cothe "1" get the single
						// txtBH box in front. All others have insurance entry disabled and focus
						// on save.
						if (iBHYT == 1 || iBHYT == 2)
						{
							setEnableBH(true);
							txtBHMoi1.Focus();
						}
                        else if (htDoiTuong != null && htDoiTuong["cothe"] + "" == "1")
                        {
                            setEnableBH(true);
                            txtBH.BringToFront();
                            txtBH.Focus();
                        }
                        else
                        {
                            setEnableBH(false);
                            btnLuu.Focus();
                        }
                    }
                    else show_DMDoiTuong();
                }
                else
                {
                    show_DMDoiTuong();
                }
                // The fee button is enabled only while the typed code equals madtuong in the
                // loaded patient record htBenhNhan.
                txtCongKham.ButtonEnabled = htBenhNhan["madtuong"] + "" == txtMaDT.Text.Trim();
            }
        }
		/// <summary>
		/// Builds a query over active catalog rows with maloai and kho equal to 'KB' and shows it
		/// in FrmFind. On a pick, it re-reads the full record through GetCls rather than using the
		/// grid row, then writes the price matching pBH.
		/// </summary>
		private void show_TienCK(bool pBH)
		{
			string cauhoi = "";
			cauhoi += " select macls, tencls, dvt, ";
			// thongtu37 "1" reads the giabh03/giadan03 columns, "2" reads giabh07/giadan07, and
			// anything else reads the plain columns. The aliases keep the names giabh and giadan
			// fixed for the grid setup below.
			if (thongtu37 == "1")
			{
				cauhoi += " giabh03 as giabh, giadan03 as giadan, ";
			}
			else if (thongtu37 == "2")
			{
				cauhoi += " giabh07 as giabh, giadan07 as giadan, ";
			}
			else
			{
				cauhoi += " giabh, giadan, ";
			}
			cauhoi += " giausd, bhyt ";
			cauhoi += " from " + ClsTableName.tbl_dmcls;
			cauhoi += " where maloai = 'KB' and kho ='KB' and sudung = 1";

			// The tt37 filter follows the same choice: price sets "1" and "2" list rows with tt37
			// = 1, and every other value lists rows with tt37 = 0.
			if (thongtu37 == "1" || thongtu37 == "2")
			{
				cauhoi += " and tt37 = 1 ";
			}
			else
			{
				cauhoi += " and tt37 = 0 ";
			}

			cauhoi += "  order by macls";

			// The seven captions line up in order with the seven selected columns: macls, tencls,
			// dvt, giabh, giadan, giausd, bhyt.
			FrmFind f = new FrmFind(Janus.Windows.Common.VisualStyle.Standard, cauhoi, "Danh mục tiền công khám",
				new string[] { "Mã dịch vụ", "Tên dịch vụ", "Đvt", "Tiền CK BH", "Tiền CK Dân", "Tiền CK (USD)", "BHYT" }, ClsConnection.conn);

			f.AddRowCondition("macls", "Mã dịch vụ");
			f.AddRowCondition("tencls", "Tên dịch vụ");

			f.dgDanhMuc.RootTable.Columns["giabh"].FormatString = "n0";
			f.dgDanhMuc.RootTable.Columns["giabh"].TextAlignment = Janus.Windows.GridEX.TextAlignment.Far;
			f.dgDanhMuc.RootTable.Columns["giadan"].FormatString = "n0";
			f.dgDanhMuc.RootTable.Columns["giadan"].TextAlignment = Janus.Windows.GridEX.TextAlignment.Far;
			f.dgDanhMuc.RootTable.Columns["giausd"].FormatString = "n1";
			f.dgDanhMuc.RootTable.Columns["giausd"].TextAlignment = Janus.Windows.GridEX.TextAlignment.Far;

			f.dgDanhMuc.RootTable.Columns["macls"].Width = 40;
			f.dgDanhMuc.RootTable.Columns["dvt"].Width = 30;
			f.dgDanhMuc.RootTable.Columns["giabh"].Width = 50;
			f.dgDanhMuc.RootTable.Columns["giadan"].Width = 50;
			f.dgDanhMuc.RootTable.Columns["giausd"].Width = 50;

			// Exactly one price column is visible: the BH price when pBH is true, the giadan price
			// otherwise.
			f.dgDanhMuc.RootTable.Columns["giabh"].Visible = pBH;
			f.dgDanhMuc.RootTable.Columns["giadan"].Visible = !pBH;
			f.dgDanhMuc.RootTable.Columns["giausd"].Visible = false;
			f.dgDanhMuc.RootTable.Columns["bhyt"].Visible = false;

			f.ShowDialog();

			if (f.resultRow != null)
			{
				// htTienCK is replaced here, so later reads of the fee record see the picked
				// service rather than the object's default one.
				htTienCK = objBenhNhan.GetCls(f.resultRow.Cells["macls"].Value + "", thongtu37);
				if (pBH)
				{
					txtCongKham.Text = Convert.ToDouble("0" + htTienCK["giabh"]) + "";
				}
				else
				{
					txtCongKham.Text = Convert.ToDouble("0" + htTienCK["giadan"]) + "";
				}
			}
		}
        /// <summary>
        /// When KtCkDaThu reports the fee as already collected for this mabn/makb, it refuses the
        /// edit. Otherwise the picker shows the BH price for iBHYT 1 or 2 and the giadan price for
        /// the rest.
        /// </summary>
        private void btnCongKham_Click(object sender, EventArgs e)
        {
            if (objBenhNhan.KtCkDaThu(txtMabn.Text.Trim(), txtMakb.Text.Trim()))
            {
                MsgBoxAdv.Information("Tiền công khám đã thu không thể hiệu chỉnh.");
                return;
            }
            show_TienCK(iBHYT == 1 || iBHYT == 2);
        }
		private void chkCapCuu_CheckedChanged(object sender, EventArgs e)
		{
			// Route is recomputed only while bChinh is set.
			if (bChinh)
			{
                setTuyen();
			}
		}
        /// <summary>
        /// Runs only after an object is loaded. An age of 1 with unit "3" skips both the check and
        /// the recomputation. For bhyt 2 objects, unit "1" is rejected when parameter giahanthete
        /// is "0". Every other case recomputes the birth date from the age.
        /// </summary>
        private void mcboDvtuoi_Leave(object sender, EventArgs e)
        {
            if (htDoiTuong != null)
            {
                if (!(numTuoi.Value == 1 && (mcboDvtuoi.Value + "") == "3"))
                {
                    // Same "0" prefix rule as in txtMaDT_Leave: an empty bhyt reads as 0 and never
                    // matches 2.
                    if (Convert.ToInt16("0" + htDoiTuong["bhyt"]) == 2 && (mcboDvtuoi.Value + "") == "1" && ClsThamSo.GetThamSo("giahanthete") == "0")
                    {
                        MsgBoxAdv.Information("Đơn vị tính tuổi không phù hợp.");
                        mcboDvtuoi.Select();
                    }
                    else
                    {
                        tinhNgaySinh();
                    }
                }
            }
        }
        /// <summary>
        /// Only in edit mode with a date set. A birth date after the registration date dNgay is
        /// refused. Otherwise the age is recomputed unless the age limit below applies.
        /// </summary>
        private void ccboNgaySinh_Leave(object sender, EventArgs e)
        {
            if (bChinh && !ccboNgaySinh.IsNullDate)
            {
                if (ccboNgaySinh.Value > dNgay)
                {
                    MsgBoxAdv.Information("Ngày sinh không thể lớn hơn ngày đăng ký.");
                    ccboNgaySinh.Select();
                }
                else
                {
                    // Counts whole calendar months and ignores days. Birth 15/03/2018 with dNgay
                    // 01/04/2024 gives 1 + 6*12 = 73, which is over 72 and rejected for bhyt 2.
                    // Birth 31/03/2018 with dNgay 01/03/2024 gives 0 + 72 = 72, which is accepted.
                    int iSoThang = dNgay.Month - ccboNgaySinh.Value.Month + (dNgay.Year - ccboNgaySinh.Value.Year) * 12;
                    if (htDoiTuong != null && Convert.ToInt16("0" + htDoiTuong["bhyt"]) == 2 && iSoThang > 72 && ClsThamSo.GetThamSo("giahanthete") == "0")
                    {
                        MsgBoxAdv.Information("Ngày sinh không phù hợp với đối tượng.");
                        ccboNgaySinh.Select();
                    }
                    else tinhTuoi();
                }
            }
        }
        private void txtNamSinh_TextChanged(object sender, EventArgs e)
        {
            // Only the exact text "1" checks the box; any other text, including empty, unchecks
            // it.
            chkNamSinh.Checked = txtNamSinh.Text.Trim() == "1";
        }
		/// <summary>
		/// Runs on every keystroke. It refreshes htDoiTuong and iBHYT but only decides whether
		/// txtBH sits in front. Fee and focus changes are left to txtMaDT_Leave.
		/// </summary>
		private void txtMaDT_TextChanged(object sender, EventArgs e)
		{
			if (txtMaDT.Text.Trim() != "")
			{
				htDoiTuong = objBenhNhan.GetDoiTuong(txtMaDT.Text.Trim());
				if (htDoiTuong != null)
				{
					iBHYT = Convert.ToInt32("0" + htDoiTuong["bhyt"]);
					// The single card box comes forward only for non-insured objects whose cothe
					// is "1", the same case that txtMaDT_Leave sends to txtBH.
					if (iBHYT != 1 && iBHYT != 2 && htDoiTuong["cothe"] + "" == "1")
					{
						txtBH.BringToFront();
					}
					else
					{
						txtBH.SendToBack();
					}
				}
				else txtBH.SendToBack();
			}
		}
		private void txtBH_KeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Return)
			{
				ccboNgayBD.Focus();
			}
		}
        private void txtMaNoiGT_TextChanged(object sender, EventArgs e)
        {
            // Clearing the referral code clears its name. When btnChinh is hidden, any non-empty
            // code sets the transfer status to 2, the value mcboTTChuyenTuyen_ValueChanged reads.
            if (txtMaNoiGT.Text.Trim() == "")
            {
                txtNoiGT.Text = "";
            }
            else
            {
                if (!btnChinh.Visible)
                {
                    mcboTTChuyenTuyen.Value = 2;
                }
            }
        }
        private void btnBoqua_MouseHover(object sender, EventArgs e)
        {
            // bBoqua is true only while the pointer is over the cancel button; MouseLeave resets
            // it.
            bBoqua = true;
        }
        private void btnBoqua_MouseLeave(object sender, EventArgs e)
        {
            bBoqua = false;
        }
        private void mcboSS_Leave(object sender, EventArgs e)
        {
            // A chosen SS value at a hospital with iTuyenBv 2 forces same-route and locks the
            // route group. Any other case unlocks it.
            if ((mcboSS.Value + "") != "" && iTuyenBv == 2)
            {
                optCungTuyen.Checked = true;
                grpTuyen.Enabled = false;
            }
            else
            {
                grpTuyen.Enabled = true;
            }
        }
        private void mcboSS_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                btnLuu.Focus();
            }
        }
        private void txtMienChiTra_TextChanged(object sender, EventArgs e)
        {
            // Same "1"-only rule as the year-only box.
            chkMienGiam.Checked = txtMienChiTra.Text.Trim() == "1";
        }
        private void optCungTuyen_CheckedChanged(object sender, EventArgs e)
        {

        }
        private void txtCMND_KeyPress(object sender, KeyPressEventArgs e)
        {
        }
        private void lblSinhHieu_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link toggles the vital-signs panel; lblDong only ever hides it.
            palSinhHieu.Visible = !palSinhHieu.Visible;
        }
        private void lblDong_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            palSinhHieu.Visible = false;
        }
        private void btnCheckThongTuyen_Click(object sender, EventArgs e)
        {
            // It does nothing with no card number. Otherwise it passes the card, the full name,
            // the birth date (year only when txtNamSinh is "1"), "nam" or "nữ" from gender value
            // "1", the address, the registration code and the validity dates to clsThongTuyen,
            // then shows its form.
            if (txtBH.Text.Trim() != "")
            {
                clsThongTuyen.setCheckMaThe(txtBH.Text.Trim(), txtHoLot.Text.Trim() + " " + txtTen.Text.Trim(),
                    ccboNgaySinh.Value.ToString(txtNamSinh.Text.Trim() == "1" ? "yyyy" : "dd/MM/yyyy", CultureInfo.InvariantCulture),
                    (mcboGioiTinh.Value + "") == "1" ? "nam" : "nữ", txtDiaChi.Text.Trim(), txtMaBVDK.Text.Trim(), "",
                    ccboNgayBD.Value.Date.ToString("dd/MM/yyyy"), ccboNgayKT.Value.Date.ToString("dd/MM/yyyy"), "", false, "");
                clsThongTuyen.showFormThongTuyen(true, true);
            }
        }
        private void chkMienGiam_CheckedChanged(object sender, EventArgs e)
        {
            // The date box is editable only when the box is checked and bKetThuc is false. While
            // bKetThuc is true, the stored date is left untouched.
            cboNgayMien.Enabled = chkMienGiam.Checked && !bKetThuc;
            if (!bKetThuc)
            {
                if (chkMienGiam.Checked)
                {
                    // Checking loads ngaymienct from the grid's current row and falls back to
                    // dNgay when that cell is empty. Unchecking sets the date to null.
                    if ((dgBenhNhan.GetValue("ngaymienct") + "") != "")
                    {
                        cboNgayMien.IsNullDate = false;
                        // The cast needs the cell to hold a DateTime; the test above only ensures
                        // its text is non-empty.
                        cboNgayMien.Value = (DateTime)dgBenhNhan.GetValue("ngaymienct");
                    }
                    else
                    {
                        cboNgayMien.IsNullDate = false;
                        cboNgayMien.Value = dNgay;
                    }
                }
                else cboNgayMien.IsNullDate = true;
            }
        }
        private void txtMakb_TextChanged(object sender, EventArgs e)
        {
            // Every change to the visit code reloads the patient details.
            loadThongTin();
        }
        /// <summary>
        /// Needs both patient and visit codes. For bBANT it queries by the grid row's maba instead
        /// of makb. The fetch and getThongTin run between the wait indicator's start and stop.
        /// </summary>
        private void loadThongTin()
        {
            if (txtMabn.Text != "" && txtMakb.Text != "")
            {
                XWait.wait(this);
                dtThongTin = objBenhNhan.GetBenhNhanID(txtMabn.Text.Trim(), bBANT ? dgBenhNhan.GetValue("maba") + "" : txtMakb.Text.Trim(), false, bBANT, sMaKhoa, sThangkt, sNamkt);
                getThongTin();
                XWait.nowait();
            }
        }
        private void txtCMQH_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Lets through only digits and control keys such as Backspace; any other key press is
            // discarded.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar)) e.Handled = true;
        }
        private void txtSinhHieu_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Same filter as above, but also allows '.' for decimal vital signs.
            if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar) && e.KeyChar != '.') e.Handled = true;
        }
        private void chkAll_CheckedChanged(object sender, EventArgs e)
        {
            // Writes the header state into chon on every row.
            for (int i = 0; i < dtBenhNhan.Rows.Count; i++)
            {
                dtBenhNhan.Rows[i]["chon"] = chkAll.Checked;
            }
            // AcceptChanges marks the rows unchanged, so the selection is not held as pending
            // edits.
            dtBenhNhan.AcceptChanges();
        }
        /// <summary>
        /// After confirmation, it updates each checked row that has a card number. It sets the
        /// minimum wage fLuongTT, computes two amounts from it, attaches a log entry and calls
        /// UpdateLuongTT once per row.
        /// </summary>
        private void btnCapNhatLuongTT_Click(object sender, EventArgs e)
        {
            if (MsgBoxAdv.Confirm("Cập nhật lại mức lương tối thiểu hiện hành [" + fLuongTT + "]" + " cho danh sách bệnh nhân đang chọn?"))
            {
                // The percentage comes from parameter ptramthu; an empty value reads as 0, which
                // makes Tienthu 0.
                double dLecpTrainTram = double.Parse("0" + ClsThamSo.GetThamSo("ptramthu"));
                bool b = false;
                foreach (DataRow r in dtBenhNhan.Rows)
                {
                    // Equals(true) matches only a boxed true, so false and DBNull rows are
                    // skipped.
                    if (r["chon"].Equals(true))
                    {
                        string sMaThe = r["mathe"] + "";
                        if (sMaThe != "")
                        {
                            // The same benhnhan object is reused for every row; each field is
                            // overwritten before each UpdateLuongTT.
                            objBenhNhan.benhnhan.Mabn = r["mabn"] + "";
                            objBenhNhan.benhnhan.Makb = r["makb"] + "";
                            objBenhNhan.benhnhan.Luongtt = fLuongTT;
                            // Example: fLuongTT 1,800,000 with ptramthu 5 gives Tienthu 1,800,000
                            // * 0.05 = 90,000.
                            objBenhNhan.benhnhan.Tienthu = fLuongTT * (dLecpTrainTram / 100);
                            // A tuyen of "0" takes the month count from GetSotltt, keyed by the
                            // card's first two characters and its third character. Any other tuyen
                            // uses iSoThang_Ltt. With a count of 6 and fLuongTT 1,800,000,
                            // Tienthu_ktc is 10,800,000.
                            if ((r["tuyen"] + "") == "0")
                            {
                                objBenhNhan.benhnhan.Tienthu_ktc = fLuongTT * Convert.ToInt32("0" + objBenhNhan.GetSotltt(sMaThe.Substring(0, 2), sMaThe.Substring(2, 1)));
                            }
                            else
                            {
                                objBenhNhan.benhnhan.Tienthu_ktc = fLuongTT * iSoThang_Ltt;
                            }
                            Hashtable ht = new Hashtable();
                            ht.Add("taikhoan", taikhoan);
                            ht.Add("tenmay", tenmay);
                            ht.Add("module", module);
                            ht.Add("tacvu", "Cập nhật lương tối thiểu");
                            ht.Add("noidung", "Bệnh nhận: " + r["mabn"] + " - " + r["makb"] + " - " + r["holot"] + " " + r["ten"] + "-->" + fLuongTT);
                            objBenhNhan.benhnhan.Nhatky = ht;
                            objBenhNhan.UpdateLuongTT(bBANT);
                            b = true;
                        }
                    }
                }
                // b is true once at least one row was updated. Only then is the header box
                // unchecked; otherwise the user is asked to select rows.
                if (b)
                {
                    MsgBoxAdv.Information("Cập nhật thành công.");
                    chkAll.Checked = false;
                }
                else
                {
                    MsgBoxAdv.Warning("Vui lòng check chọn bệnh nhân cần cập nhật lại mức lương !");
                }
            }
        }
        private void txtTheTam_TextChanged(object sender, EventArgs e)
        {
            // Same "1"-only rule as the other mirrored check boxes.
            chkTheTam.Checked = txtTheTam.Text.Trim() == "1";
        }
        private void txtBHXH_ButtonClick(object sender, EventArgs e)
        {
            // Acts only when the box is editable. It needs either a scanned string or a card with
            // name and birth date typed on the form, then queries card history and fills the form
            // from the answer.
            if (!txtBHXH.ReadOnly)
            {
                string sMaThe = "", sHoTen = "", sNgaySinh = "", sGender = "", sDiaChi = "",
                    sMaDKBD = "", sMaKV = "", sGtTheTu = "", sGtTheDen = "";
                sMaThe = txtBHXH.Text.Trim();
                if (sMaThe == "")
                {
                    MsgBoxAdv.Information("Chưa có thông tin thẻ BHXH.");
                    txtBHXH.Focus();
                    return;
                }
                // Input longer than 12 characters is treated as a pipe-joined scan: field 0 is the
                // card, field 2 the name and field 3 the birth date as ddMMyyyy.
                if (sMaThe.Length > 12)
                {
                    // Thẻ chip: chuỗi được nối bằng dấu "|"
                    arrQR_CCCD = sMaThe.Split('|');
                    sMaThe = arrQR_CCCD[0].Trim();
                    sHoTen = arrQR_CCCD[2].Trim();
                    // Example: "01021990" becomes "01/02/1990".
                    sNgaySinh = arrQR_CCCD[3].Trim().Substring(0, 2) + "/" + arrQR_CCCD[3].Trim().Substring(2, 2) + "/" + arrQR_CCCD[3].Trim().Substring(4, 4);
                }
                else
                {
                    // Thẻ giấy: yêu cầu nhập đủ họ tên + ngày sinh
                    sHoTen = txtHoLot.Text.Trim() + " " + txtTen.Text.Trim();
                    if (sHoTen.Trim() == "")
                    {
                        MsgBoxAdv.Information("Chưa có họ tên.");
                        txtHoLot.Focus();
                        return;
                    }
                    if (ccboNgaySinh.IsNullDate)
                    {
                        MsgBoxAdv.Information("Chưa có ngày sinh.");
                        ccboNgaySinh.Focus();
                        return;
                    }
                    sNgaySinh = ccboNgaySinh.Text;
                }

                ECheckTheBHYT2018.KQNhanLichSuKCB2018 objTra = ACheckTheBHYT2018.NhanLichSuKCB(sMaThe, sHoTen, sNgaySinh);
                // A null answer leaves an empty card, which later selects object "06". An answer
                // without maTheMoi shows its result codes and stops before any field is written.
                if (objTra == null)
                {
                    sMaThe = "";
                }
                else
                {
                    if (objTra.maTheMoi == null)
                    {
                        MsgBoxAdv.Information(objTra.maKetQua + "-" + objTra.maKetQua_dg);
                        return;
                    }
                    sMaThe = objTra.maTheMoi;
                    sGender = objTra.gioiTinh;
                    sNgaySinh = objTra.ngaySinh;
                    sDiaChi = objTra.diaChi;
                    sMaDKBD = objTra.maDKBD;
                    sGtTheTu = objTra.gtTheTuMoi;
                    sGtTheDen = objTra.gtTheDenMoi;
                }

                txtBH.Text = sMaThe;
                // txtBHMoi1 is refilled from txtBH by split_BH through txtBH_TextChanged, so this
                // tests the new card's first two characters. "TE" selects "03", an empty card "06"
                // and any other card "01".
                if (txtBHMoi1.Text.Trim() == "TE")
                {
                    txtMaDT.Text = "03";
                }
                else
                {
                    if (sMaThe == "") txtMaDT.Text = "06";
                    else txtMaDT.Text = "01";
                }
                txtMaBVDK.Text = sMaDKBD;
                // Calling the Leave handlers directly recomputes fee, insurance state and
                // registration hospital as if the user had tabbed out of those boxes.
                txtMaDT_Leave(txtMaDT, e);
                txtMaBVDK_Leave(txtMaBVDK, e);
                ccboNgayBD.Text = sGtTheTu;
                // An end date of "-" becomes 31/12 of the registration year.
                ccboNgayKT.Text = sGtTheDen == "-" ? "31/12/" + dNgay.Year.ToString() : sGtTheDen;
                txtHoLot.Text = ClsChangeType.GetHoLot(sHoTen);
                txtTen.Text = ClsChangeType.GetTen(sHoTen);
                // A four-character birth value is a year only and becomes 01/01 of that year.
                if (sNgaySinh.Length == 4)
                    ccboNgaySinh.Text = "01/01/" + sNgaySinh;
                else ccboNgaySinh.Text = sNgaySinh;
                tinhTuoi();
                if (sGender == "1" || sGender.ToLower() == "nam") mcboGioiTinh.Value = 1;
                else mcboGioiTinh.Value = 0;
                // Parameter qr.diachi chooses the target: "1" fills the address, "2" fills
                // txtNoiCT and "3" fills both. Any other value leaves both unchanged.
                switch (ClsThamSo.GetThamSo("qr.diachi"))
                {
                    case "1":
                        txtDiaChi.Text = sDiaChi;
                        break;
                    case "2":
                        txtNoiCT.Text = sDiaChi;
                        break;
                    case "3":
                        txtDiaChi.Text = sDiaChi;
                        txtNoiCT.Text = sDiaChi;
                        break;
                }
            }
        }
        private void txtBH_TextChanged(object sender, EventArgs e)
        {
            split_BH(txtBH.Text.Trim());
        }
        /// <summary>
        /// Pads to 15 characters so every Substring stays in range, then cuts segments of 2, 1, 2,
        /// 3, 3 and 4 characters; characters past 15 are dropped. Example: "AB1234567890123" gives
        /// "AB", "1", "23", "456", "789" and "0123".
        /// </summary>
        private void split_BH(string bhyt)
        {
            if (bhyt != "")
            {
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
        private void txtMaBvDieuTriLao_KeyDown(object sender, KeyEventArgs e)
        {
            // Only in edit mode: F2 opens the tuberculosis hospital catalog, and Enter moves on to
            // the certificate date.
            if (bChinh)
            {
                if (e.KeyCode == Keys.F2)
                    show_DMBenhVienDTLao();
                else if (e.KeyCode == Keys.Return)
                    ccboNgayChungNhanLao.Focus();
            }
        }
        private void txtMaBvDieuTriLao_Leave(object sender, EventArgs e)
        {
            // A found code fills the hospital name and moves on, an unknown code opens the
            // catalog, and an empty code clears the name.
            if (bChinh)
            {
                if (txtMaBvDieuTriLao.Text.Trim() != "")
                {
                    Hashtable ht = new Hashtable();
                    ht = objBenhNhan.GetBenhVien(txtMaBvDieuTriLao.Text.Trim());
                    if (ht != null)
                    {
                        txtTenBvDieuTriLao.Text = ht["tenbv"] + "";
                        ccboNgayChungNhanLao.Focus();
                    }
                    else show_DMBenhVienDTLao();
                }
                else
                {
                    txtTenBvDieuTriLao.Text = "";
                }
            }
        }
        /// <summary>
        /// Accepts an empty string, exactly 9 or 12 digits, or 8 characters made of one letter
        /// followed by 7 digits. "A1234567" passes; "1234567" and "AB123456" fail.
        /// </summary>
        private bool KiemTraCCCD_HoChieu(string chuoi)
        {
            if (chuoi == "")
            {
                return true;
            }
            else if ((chuoi.Length == 9 || chuoi.Length == 12) && IsNumeric(chuoi))
            {
                return true;
            }
            else if (chuoi.Length == 8 && char.IsLetter(chuoi[0]) && IsNumeric(chuoi.Substring(1)))
            {
                return true;
            }

            return false;
        }
        /// <summary>
        /// Returns true for an empty string, since no character fails the test; callers check the
        /// length first.
        /// </summary>
        private bool IsNumeric(string value)
        {
            foreach (char c in value)
            {
                if (!char.IsDigit(c))
                {
                    return false;
                }
            }
            return true;
        }
        private void groupBox4_Click(object sender, EventArgs e)
        {

        }
        private void lblChuyenTuyen_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Opens the same tab index 3 that mcboTTChuyenTuyen_ValueChanged selects for the
            // referral code.
            palSinhHieu.Visible = !palSinhHieu.Visible;
            tabControl.SelectedIndex = 3;
        }
		private void btnGiayCv_Click(object sender, EventArgs e)
		{
            // Only the chosen file path is stored; cancelling leaves the previous path.
            OpenFileDialog choofdlog = new OpenFileDialog();
            choofdlog.Filter = "Bitmap Files (*.bmp, *.jpg, *.jpeg, *.png)|*.bmp;*.jpg;*.jpeg;*.png;";
            if (choofdlog.ShowDialog() == DialogResult.OK)
            {
                txtGiayLuuCv.Text = choofdlog.FileName;
            }
        }

        private void chkKhamLao_CheckedChanged(object sender, EventArgs e)
        {
        }

        private void chkXNGiayLuu_CheckedChanged(object sender, EventArgs e)
        {
            // Unchecking the confirmation clears the stored file path; checking it leaves the box
            // as it is.
            if (!chkXNGiayLuu.Checked)
                txtGiayLuu.Text = "";
        }

        private void btnGiayLuu_Click(object sender, EventArgs e)
        {
            OpenFileDialog choofdlog = new OpenFileDialog();
            choofdlog.Filter = "Bitmap Files (*.bmp, *.jpg, *.jpeg, *.png)|*.bmp;*.jpg;*.jpeg;*.png;";
            if (choofdlog.ShowDialog() == DialogResult.OK)
            {
                txtGiayLuu.Text = choofdlog.FileName;
            }
        }

        /// <summary>
        /// Clears both tuberculosis options first, then sets them from the status. Without a
        /// referral code, "6" selects lanh thuoc, "0" or empty passes, and any other status is
        /// refused and reset to 0. With a code, "4" selects kham lao and "6" selects lanh thuoc.
        /// </summary>
        private void mcboTTChuyenTuyen_ValueChanged(object sender, EventArgs e)
        {
            optKhamLao.Checked = false;
            optLaoLanhThuoc.Checked = false;
            string ltc = mcboTTChuyenTuyen.Value + "";
            if (txtMaNoiGT.Text.Trim() == "")
            {
                if (ltc == "6" && !optLaoLanhThuoc.Checked)
                {
                    optLaoLanhThuoc.Checked = true;
                }
                else if (ltc != "0" && ltc != "" && ltc != "6")
                {
                    // The refusal also jumps to tab 3 and focuses the referral code so it can be
                    // entered.
                    MsgBoxAdv.Information("Chưa nhập mã nơi giới thiệu");
                    mcboTTChuyenTuyen.Value = 0;
                    tabControl.SelectedIndex = 3;
                    txtMaNoiGT.Focus();
                    optLaoLanhThuoc.Checked = false;
                    optKhamLao.Checked = false;
                }
            }
            else
            {
                if (ltc == "4")
                {
                    optKhamLao.Checked = true;
                }
                else if (ltc == "6")
                {
                    optLaoLanhThuoc.Checked = true;
                }
                else
                {
                    optKhamLao.Checked = false;
                    optLaoLanhThuoc.Checked = false;
                }
            }
            // Only for hospitals with iTuyenBv 3. A referral code with status 2 to 5 sets
            // same-route. No code, or status 1 with a code, sets trai tuyen. Other cases leave the
            // route radios unchanged.
            if (iTuyenBv == 3)
            {
                if (txtMaNoiGT.Text.Trim() != "" && new string[] { "2", "3", "4", "5" }.Contains(ltc))
                {
                    optCungTuyen.Checked = true;
                }
                if (txtMaNoiGT.Text.Trim() == "" || (mcboTTChuyenTuyen.Value + "") == "1" && txtMaNoiGT.Text.Trim() != "")
                {
                    optTraiTuyen.Checked = true;
                }
            }
        }

        private void optLaoLanhThuoc_CheckedChanged(object sender, EventArgs e)
        {
            // While btnChinh is hidden, it maps the checked option back to status 4 or 6, the
            // reverse of the mapping in mcboTTChuyenTuyen_ValueChanged.
            if (!btnChinh.Visible)
            {
                if (optKhamLao.Checked)
                {
                    mcboTTChuyenTuyen.Value = 4;
                }
                else if (optLaoLanhThuoc.Checked)
                {
                    mcboTTChuyenTuyen.Value = 6;
                }
            }
        }

        private void txtNoiCap_ButtonClick(object sender, EventArgs e)
        {
            show_DM_NoiCapCCCD();
        }
    }
}
