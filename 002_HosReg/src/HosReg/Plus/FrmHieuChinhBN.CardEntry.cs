/*
 * Handles the insurance-card part of the patient-editing form: lookup dialogs, keyboard flow
 * through the card-number boxes, and the route options. Each lookup opens a DanhMucB.FrmFind
 * dialog over a SQL query. A chosen row fills a code box and its name box; a cancelled dialog
 * clears both. The six boxes txtBHMoi1 to txtBHMoi6 share one KeyPress, one KeyDown and one
 * TextChanged handler. These pick their behaviour from the sender's Name, so focus moves across
 * box boundaries as a single card number. setTuyen combines ClsThamSo parameters with the hospital
 * row from objBenhNhan.GetBenhVienBH to set optCungTuyen, grpTuyen and its caption. All handlers
 * share form fields such as bChinh, htDoiTuong, iTuyenCMKT, sMaBvKb and dNgay.
 */
using DataAccess;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using DanhMucB;
using LibraryApp;
using Janus.Windows.Common;
using Janus.Windows.UI.Dock;
using Janus.Windows.GridEX.EditControls;
using Janus.Windows.GridEX;
using System.Linq;

namespace HosReg.Plus
{
    public partial class FrmHieuChinhBN : Form
    {
        /// <summary>
        /// Opens a search over the card-issuer table, ordered by code and filterable by name. A
        /// chosen row fills txtMaNoiCap and txtTenNoiCap. Closing without a choice clears both, so
        /// a name never stays beside a different code.
        /// </summary>
        private void show_DMNoiCapThe()
        {
            DanhMucB.FrmFind frm = new DanhMucB.FrmFind(Janus.Windows.Common.VisualStyle.Standard, "select manoicap, tennoicap from " + ClsTableName.tbl_dmnoicapthe + "  order by manoicap",
                "Danh mục nơi cấp thẻ", new string[] { "Mã nơi cấp thẻ", "Tên nơi cấp thẻ" }, ClsConnection.conn);
            frm.AddRowCondition("tennoicap", "Tên nơi cấp thẻ");
            frm.ShowDialog();
            if (frm.resultRow != null)
            {
                // Prefixing "" turns a null cell value into an empty string rather than throwing
                // on ToString.
                txtMaNoiCap.Text = "" + frm.resultRow.Cells["manoicap"].Value;
                txtTenNoiCap.Text = "" + frm.resultRow.Cells["tennoicap"].Value;
            }
            else
            {
                txtMaNoiCap.Text = "";
                txtTenNoiCap.Text = "";
            }
        }

        /// <summary>
        /// Keeps the code and name pair consistent: blanking the code, including typing only
        /// spaces, also blanks the name. A non-blank edit leaves the old name until the lookup on
        /// Leave replaces it.
        /// </summary>
        private void txtMaBVDK_TextChanged(object sender, EventArgs e)
        {
            if (txtMaBVDK.Text.Trim() == "")
                txtTenBVDK.Text = "";
        }

        /// <summary>
        /// Same pairing rule for txtMaBVKB and txtTenBVKB.
        /// </summary>
        private void txtMaBVKB_TextChanged(object sender, EventArgs e)
        {
            if (txtMaBVKB.Text.Trim() == "")
                txtTenBVKB.Text = "";
        }

        /// <summary>
        /// Same pairing rule for the issuer code and name. It also fires when show_DMNoiCapThe
        /// clears the code after a cancelled search.
        /// </summary>
        private void txtMaNoiCap_TextChanged(object sender, EventArgs e)
        {
            if (txtMaNoiCap.Text.Trim() == "")
                txtTenNoiCap.Text = "";
        }

        /// <summary>
        /// Setting Handled to true drops the character, so spaces and slashes can never be typed
        /// into txtBH. Pasted text is not filtered here.
        /// </summary>
        private void txtBH_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (e.KeyChar == ' ' || e.KeyChar == '/')
                e.Handled = true;
        }

        /// <summary>
        /// The Name is read by reflection, so any sender type with a Name property works. Box 1
        /// accepts only letters and every other box only digits. Control characters such as
        /// Backspace pass in both cases, so deleting still works. Example: '5' typed into txtBHMoi1
        /// is dropped, and 'A' typed into txtBHMoi4 is dropped.
        /// </summary>
        private void txtBHMoi_KeyPress(object sender, KeyPressEventArgs e)
        {
            string name = "" + sender.GetType().GetProperty("Name").GetValue(sender, null);
            if (name == "txtBHMoi1")
            {
                if (!char.IsLetter(e.KeyChar) && !char.IsControl(e.KeyChar))
                    e.Handled = true;
            }
            else
            {
                if (!char.IsDigit(e.KeyChar) && !char.IsControl(e.KeyChar))
                    e.Handled = true;
            }
        }

        /// <summary>
        /// On Backspace in an already empty box, focus moves to the previous box, so the user can
        /// keep deleting back across the split number.
        /// </summary>
        private void keyBSBH(EditBox txt1, EditBox txt2)
        {
            if (txt1.Text.Length == 0)
                txt2.Focus();
        }

        /// <summary>
        /// Left arrow with the caret at position 0 jumps to the previous box instead of stopping at
        /// the edge.
        /// </summary>
        private void keyLeftBH(EditBox start, EditBox end)
        {
            if (start.SelectionStart == 0)
                end.Focus();
        }

        /// <summary>
        /// Right arrow with the caret after the last character jumps to the next box.
        /// </summary>
        private void keyRightBH(EditBox start, EditBox end)
        {
            if (start.SelectionStart == start.Text.Length)
                end.Focus();
        }

        /// <summary>
        /// Links the boxes in order 1 to 6. Return always advances, and box 6 hands over to
        /// ccboNgayBD. Back and Left step backwards only at the start or when the box is empty, and
        /// Right steps forward only at the end. Box 1 has no Back or Left case and box 6 has no
        /// Right case, because nothing lies beyond them.
        /// </summary>
        private void keyDownBH(object sender, KeyEventArgs e)
        {
            string name = "" + sender.GetType().GetProperty("Name").GetValue(sender, null);
            switch (name)
            {
                case "txtBHMoi6":
                    if (e.KeyCode == Keys.Back)
                        keyBSBH(txtBHMoi6, txtBHMoi5);
                    else if (e.KeyCode == Keys.Left)
                        keyLeftBH(txtBHMoi6, txtBHMoi5);
                    else if (e.KeyCode == Keys.Return)
                        ccboNgayBD.Focus();
                    break;
                case "txtBHMoi5":
                    if (e.KeyCode == Keys.Back)
                        keyBSBH(txtBHMoi5, txtBHMoi4);
                    else if (e.KeyCode == Keys.Left)
                        keyLeftBH(txtBHMoi5, txtBHMoi4);
                    else if (e.KeyCode == Keys.Right)
                        keyRightBH(txtBHMoi5, txtBHMoi6);
                    else if (e.KeyCode == Keys.Return)
                        txtBHMoi6.Focus();
                    break;
                case "txtBHMoi4":
                    if (e.KeyCode == Keys.Back)
                        keyBSBH(txtBHMoi4, txtBHMoi3);
                    else if (e.KeyCode == Keys.Left)
                        keyLeftBH(txtBHMoi4, txtBHMoi3);
                    else if (e.KeyCode == Keys.Right)
                        keyRightBH(txtBHMoi4, txtBHMoi5);
                    else if (e.KeyCode == Keys.Return)
                        txtBHMoi5.Focus();
                    break;
                case "txtBHMoi3":
                    if (e.KeyCode == Keys.Back)
                        keyBSBH(txtBHMoi3, txtBHMoi2);
                    else if (e.KeyCode == Keys.Left)
                        keyLeftBH(txtBHMoi3, txtBHMoi2);
                    else if (e.KeyCode == Keys.Right)
                        keyRightBH(txtBHMoi3, txtBHMoi4);
                    else if (e.KeyCode == Keys.Return)
                        txtBHMoi4.Focus();
                    break;
                case "txtBHMoi2":
                    if (e.KeyCode == Keys.Back)
                        keyBSBH(txtBHMoi2, txtBHMoi1);
                    else if (e.KeyCode == Keys.Left)
                        keyLeftBH(txtBHMoi2, txtBHMoi1);
                    else if (e.KeyCode == Keys.Right)
                        keyRightBH(txtBHMoi2, txtBHMoi3);
                    else if (e.KeyCode == Keys.Return)
                        txtBHMoi3.Focus();
                    break;
                case "txtBHMoi1":
                    if (e.KeyCode == Keys.Right)
                        keyRightBH(txtBHMoi1, txtBHMoi2);
                    else if (e.KeyCode == Keys.Return)
                        txtBHMoi2.Focus();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Advances only when the caret sits at the end of the trimmed text and that trimmed length
        /// equals MaxLength. Example: with MaxLength 2, typing "4" stays put. Typing a second digit
        /// leaves length 2 with the caret at 2, so focus jumps to the next box.
        /// </summary>
        private void inputBH(EditBox txt1, EditBox txt2)
        {
            if (txt1.SelectionStart == txt1.Text.Trim().Length && txt1.Text.Trim().Length == txt1.MaxLength)
                txt2.Focus();
        }

        /// <summary>
        /// Auto-advance dispatcher fed by every text change, including programmatic ones such as
        /// txtBHMoi2 being filled from GetQuyenLoi. Box 6 checks only the length, not the caret,
        /// before moving on to the start-date picker.
        /// </summary>
        private void textChangedBH(object sender, EventArgs e)
        {
            string name = "" + sender.GetType().GetProperty("Name").GetValue(sender, null);
            switch (name)
            {
                case "txtBHMoi1":
                    inputBH(txtBHMoi1, txtBHMoi2);
                    break;
                case "txtBHMoi2":
                    inputBH(txtBHMoi2, txtBHMoi3);
                    break;
                case "txtBHMoi3":
                    inputBH(txtBHMoi3, txtBHMoi4);
                    break;
                case "txtBHMoi4":
                    inputBH(txtBHMoi4, txtBHMoi5);
                    break;
                case "txtBHMoi5":
                    inputBH(txtBHMoi5, txtBHMoi6);
                    break;
                case "txtBHMoi6":
                    if (txtBHMoi6.Text.Trim().Length == txtBHMoi6.MaxLength)
                        ccboNgayBD.Focus();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only a trimmed value of exactly "0" selects optCungTuyen. Any other text, including an
        /// empty box, selects optTraiTuyen.
        /// </summary>
        private void txtTuyen_TextChanged(object sender, EventArgs e)
        {
            if (txtTuyen.Text.Trim() == "0")
                optCungTuyen.Checked = true;
            else
                optTraiTuyen.Checked = true;
        }

        /// <summary>
        /// Running the lookup on Leave rather than on TextChanged resolves the hospital and route
        /// once per edit, not once per keystroke.
        /// </summary>
        private void txtMaBVDK_Leave(object sender, EventArgs e)
        {
            setTuyen();
        }

        /// <summary>
        /// Does nothing unless bChinh is set and a code is entered. An unknown code opens the
        /// hospital search. A known code has its code and name normalised from the table, then the
        /// first matching rule sets the route. The first rule is that the code equals sMaBvKb or
        /// the row's cungtuyen is "1". The next is that the row's tuyencmkt is "0", which gives a
        /// message and refocus. Otherwise a province test picks one of two parameter-driven
        /// branches, and the chuyenTuyen rule at the end can override the result.
        /// </summary>
        private void setTuyen()
        {
            string tuyencmkt = ClsThamSo.GetThamSo("tuyencmkt");
            string thetrongtinh = ClsThamSo.GetThamSo("thetrongtinh");
            string mabvbh = ClsThamSo.GetThamSo("mabvbh");
            string tuyenbv = ClsThamSo.GetThamSo("tuyenbv");
            // Int32.Parse throws FormatException if the "cap" parameter is not an integer. All
            // five parameters are read before the bChinh check.
            int cap = Int32.Parse(ClsThamSo.GetThamSo("cap"));
            if (bChinh && txtMaBVDK.Text.Trim() != "")
            {
                Hashtable ht = new Hashtable();
                ht = this.objBenhNhan.GetBenhVienBH(txtMaBVDK.Text.Trim(), chkTheTam.Checked);
                if (ht != null)
                {
                    // Replaces the typed code with the stored one, so every later comparison,
                    // including the Contains and Substring tests, uses the table's form.
                    txtMaBVDK.Text = "" + ht["mabv"];
                    txtTenBVDK.Text = "" + ht["tenbv"];

                    string matinh = "" + ht["matinh"];
                    // A substring test: true when the code occurs anywhere inside the
                    // "mabv.chuyentuyen" parameter text. Example: parameter "A1,B2" with code "B2"
                    // gives true.
                    bool chuyenTuyen = ClsThamSo.GetThamSo("mabv.chuyentuyen").Contains(txtMaBVDK.Text);
                    // With || the second GetBenhVienBH call is made only when the code differs
                    // from sMaBvKb.
                    if (txtMaBVDK.Text.Trim() == sMaBvKb || this.objBenhNhan.GetBenhVienBH(txtMaBVDK.Text.Trim(), chkTheTam.Checked)["cungtuyen"] + "" == "1")
                    {
                        optCungTuyen.Checked = true;
                        grpTuyen.Text = "";
                    }
                    else if ("" + ht["tuyencmkt"] == "0")
                    {
                        MsgBoxAdv.Information("Cơ sở KCB chưa xác định tuyến chuyên môn kỹ thuật.\nKiểm tra lại.");
                        txtMaBVDK.Focus();
                    }
                    else
                    {
                        // Nếu cùng tỉnh/ngoại tỉnh
                        if (thetrongtinh == "1" && txtMaBVDK.Text.Substring(0, 2) == mabvbh.Substring(0, 2) ||
                            thetrongtinh == "2" && txtBHMoi3.Text == mabvbh.Substring(0, 2) ||
                            thetrongtinh == "3" && sMaBvKb.Substring(0, 2) == matinh)
                        {
                            // Reached when the thetrongtinh test above matched. That test compares
                            // the first two characters of the hospital code with mabvbh when the
                            // parameter is "1". It compares box 3 with mabvbh when the parameter
                            // is "2", and the start of sMaBvKb with the row's matinh when it is
                            // "3". Any other parameter value takes the outer else. When the own
                            // tuyencmkt is "3" or "4", the row's tuyencmkt locks grpTuyen for "1"
                            // to "4" and unlocks it otherwise.
                            if (tuyencmkt == "3" || tuyencmkt == "4")
                            {
                                if ("" + ht["tuyencmkt"] == "3" || "" + ht["tuyencmkt"] == "4")
                                {
                                    grpTuyen.Enabled = false;
                                    optCungTuyen.Checked = true;
                                    grpTuyen.Text = "Thông tuyến";
                                }
                                else if ("" + ht["tuyencmkt"] == "2" || "" + ht["tuyencmkt"] == "1")
                                {
                                    grpTuyen.Enabled = false;
                                    optCungTuyen.Checked = true;
                                    // With the row's tuyencmkt "1" or "2", the option stays
                                    // same-route. The caption reads "Trái tuyến" only when
                                    // iTuyenBv is 2.
                                    if (iTuyenBv == 2)
                                    {
                                        grpTuyen.Text = "Trái tuyến";
                                    }
                                    else
                                    {
                                        grpTuyen.Text = "";
                                    }
                                }
                                else
                                {
                                    grpTuyen.Enabled = true;
                                    grpTuyen.Text = "";
                                }
                            }
                            else
                            {
                                grpTuyen.Enabled = true;
                                grpTuyen.Text = "";
                            }
                        }
                        else
                        {
                            // The caption becomes "Trái tuyến" unless chkXNGiayLuu is ticked, the
                            // mcboTTChuyenTuyen value is in arr, or chkCapCuu is ticked.
                            // grpTuyen.Enabled is left as it was.
                            if (tuyencmkt == "3" || tuyencmkt == "4") {
                                var arr = new List<int>{2, 3, 4, 5, 6}; // các đối tượng đúng tuyến
                                // Prefixing "0" turns a null or empty combo value into 0, which is
                                // not in arr. Example: value "3" becomes "03", then 3, which is in
                                // the list, so the caption is cleared.
                                var doituong = Convert.ToInt16("0" + mcboTTChuyenTuyen.Value);
                                grpTuyen.Text = (chkXNGiayLuu.Checked || arr.Contains(doituong)) ? "" : "Trái tuyến";
                                if (chkCapCuu.Checked)
                                {
                                    grpTuyen.Text = "";
                                }
                            }
                            else
                            {
                                grpTuyen.Enabled = true;
                                grpTuyen.Text = "";
                            }
                        }
                    }

                    // Runs after every branch above, including the one that showed the tuyencmkt
                    // message, so it overrides them. When tuyenbv is "3", cap is at least 2 and
                    // chuyenTuyen holds, the result is forced to same-route with "Thông tuyến".
                    // The single & evaluates both sides; neither side has side effects.
                    if ((tuyenbv == "3" && cap >= 2) & chuyenTuyen)
                    {
                        optCungTuyen.Checked = true;
                        grpTuyen.Text = "Thông tuyến";
                    }
                }
                else
                    show_DMBenhVien(true, chkTheTam.Checked);
            }
        }

        /// <summary>
        /// Return continues the entry order from box 6: start date, end date, then txtMaBVDK.
        /// </summary>
        private void ccboNgayBD_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                ccboNgayKT.Focus();
        }

        private void ccboNgayKT_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
                txtMaBVDK.Focus();
        }

        /// <summary>
        /// When bChinh is set and box 3 is not blank, box 3's value is the issuer lookup key. A hit
        /// fills the issuer code and name; a miss opens the issuer search. A blank box does
        /// nothing.
        /// </summary>
        private void txtBHMoi3_Leave(object sender, EventArgs e)
        {
            if (bChinh)
            {
                if (txtBHMoi3.Text.Trim() != "")
                {
                    Hashtable ht = new Hashtable();
                    ht = this.objBenhNhan.GetNoiCap(txtBHMoi3.Text.Trim());
                    if (ht != null)
                    {
                        txtMaNoiCap.Text = "" + ht["manoicap"];
                        txtTenNoiCap.Text = "" + ht["tennoicap"];
                    }
                    else
                        show_DMNoiCapThe();
                }
            }
        }

        /// <summary>
        /// All keys are ignored unless bChinh is set. F2, or Return on an empty box, opens the
        /// hospital search with false as its first argument. Return with a code, or Down, moves to
        /// txtDienThoai, and Up moves to txtGiayKS.
        /// </summary>
        private void txtMaBVCap_KeyDown(object sender, KeyEventArgs e)
        {
            if (bChinh)
            {
                if (e.KeyCode == Keys.Return)
                {
                    if (txtMaBVCap.Text.Trim() == "")
                    {
                        show_DMBenhVien(false, chkTheTam.Checked);
                    }
                    else
                        txtDienThoai.Focus();
                }
                else if (e.KeyCode == Keys.Down)
                    txtDienThoai.Focus();
                else if (e.KeyCode == Keys.Up)
                    txtGiayKS.Focus();
                else if (e.KeyCode == Keys.F2)
                    show_DMBenhVien(false, chkTheTam.Checked);
            }
        }

        /// <summary>
        /// On a hit the code is normalised. optCungTuyen is chosen only when the code equals
        /// sMaBvKb and txtThe is empty; every other hit selects optTraiTuyen. A miss opens the
        /// hospital search.
        /// </summary>
        private void txtMaBVCap_Leave(object sender, EventArgs e)
        {
            if (bChinh)
            {
                if (txtMaBVCap.Text.Trim() != "")
                {
                    Hashtable ht = new Hashtable();
                    ht = this.objBenhNhan.GetBenhVienBH(txtMaBVCap.Text.Trim(), chkTheTam.Checked);
                    if (ht != null)
                    {
                        txtMaBVCap.Text = "" + ht["mabv"];
                        txtTenBVCap.Text = "" + ht["tenbv"];
                        if (txtMaBVCap.Text.Trim() == sMaBvKb && txtThe.Text == "")
                            optCungTuyen.Checked = true;
                        else
                            optTraiTuyen.Checked = true;
                    }
                    else
                        show_DMBenhVien(false, chkTheTam.Checked);
                }
            }
        }

        /// <summary>
        /// Reloads patient data on each option change, showing the wait indicator around the call.
        /// </summary>
        private void opt_CheckedChanged(object sender, EventArgs e)
        {
            XWait.wait(this);
            loadBenhNhan();
            XWait.nowait();
        }

        /// <summary>
        /// Only when box 1 is editable and not blank. Box 1's text is looked up with GetQuyenLoi.
        /// On a hit box 2 gets maql and focus skips to box 3. On a miss focus goes to box 2 for
        /// manual entry.
        /// </summary>
        private void txtBHMoi1_Leave(object sender, EventArgs e)
        {
            if (!txtBHMoi1.ReadOnly)
            {
                if (txtBHMoi1.Text.Trim() != "")
                {
                    Hashtable ht = new Hashtable();
                    ht = this.objBenhNhan.GetQuyenLoi(txtBHMoi1.Text.Trim());
                    if (ht != null)
                    {
                        txtBHMoi2.Text = "" + ht["maql"];
                        txtBHMoi3.Focus();
                    }
                    else
                    {
                        txtBHMoi2.Focus();
                    }
                }
            }
        }

        /// <summary>
        /// The "cv.thongtu14" parameter picks the list: "0" opens the referral-place search, and
        /// any other value opens the hospital search. Return opens it only when the code is empty,
        /// the two hospital codes differ and optCungTuyen is checked; otherwise focus moves on to
        /// txtLoaiQH.
        /// </summary>
        private void txtMaNoiGT_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2)
            {
                if (ClsThamSo.GetThamSo("cv.thongtu14") == "0")
                    show_DMNoiGT();
                else
                    show_DMBenhVien();
            }
            else if (e.KeyCode == Keys.Return)
            {
                if (txtMaNoiGT.Text == "" && txtMaBVDK.Text.Trim() != txtMaBVKB.Text.Trim() && optCungTuyen.Checked)
                {
                    if (ClsThamSo.GetThamSo("cv.thongtu14") == "0")
                        show_DMNoiGT();
                    else
                        show_DMBenhVien();
                }
                else
                    txtLoaiQH.Focus();
            }
        }

        /// <summary>
        /// Referral-place search, filterable by name and by code. A selection moves focus to
        /// btnLuu; a cancel clears both fields and returns focus to the code box.
        /// </summary>
        private void show_DMNoiGT()
        {
            DanhMucB.FrmFind frm = new DanhMucB.FrmFind(Janus.Windows.Common.VisualStyle.Standard, "select manoigt, noigt from " + ClsTableName.tbl_dmnoigt + " order by manoigt",
                "Danh mục nơi giới thiệu", new string[] { "Mã nơi giới thiệu", "Tên nơi giới thiệu" }, ClsConnection.conn);
            frm.AddRowCondition("noigt", "Tên nơi giới thiệu");
            frm.AddRowCondition("manoigt", "Mã nơi giới thiệu");
            frm.ShowDialog();
            if (frm.resultRow != null)
            {
                txtMaNoiGT.Text = "" + frm.resultRow.Cells["manoigt"].Value;
                txtNoiGT.Text = "" + frm.resultRow.Cells["noigt"].Value;
                btnLuu.Focus();
            }
            else
            {
                txtMaNoiGT.Text = "";
                txtNoiGT.Text = "";
                txtMaNoiGT.Focus();
            }
        }

        /// <summary>
        /// bBANT flips the meaning of the txtTinhTrang code. With it set, "1" ticks chkCapCuu;
        /// without it, "0" does. Any other value, including empty, unticks it. Example: bBANT false
        /// and text "0" gives a ticked box.
        /// </summary>
        private void txtTinhTrang_TextChanged(object sender, EventArgs e)
        {
            if (bBANT)
                chkCapCuu.Checked = txtTinhTrang.Text.Trim() == "1";
            else
                chkCapCuu.Checked = txtTinhTrang.Text.Trim() == "0";
        }

        /// <summary>
        /// Validates only when btnLuu is visible, bBoqua is false and a code is entered. The same
        /// "cv.thongtu14" switch as the key handler chooses which table to look up.
        /// setReadOnly(false) runs after either branch, including after a search dialog has closed.
        /// </summary>
        private void txtMaNoiGT_Leave(object sender, EventArgs e)
        {
            if (btnLuu.Visible && !bBoqua && txtMaNoiGT.Text.Trim() != "")
            {
                if (ClsThamSo.GetThamSo("cv.thongtu14") == "0")
                {
                    Hashtable ht = new Hashtable();
                    ht = this.objBenhNhan.GetNoiGT(txtMaNoiGT.Text.Trim());
                    if (ht != null)
                        txtNoiGT.Text = "" + ht["noigt"];
                    else
                        show_DMNoiGT();
                }
                else
                {
                    Hashtable ht = new Hashtable();
                    ht = this.objBenhNhan.GetBenhVienTT(txtMaNoiGT.Text.Trim());
                    if (ht != null)
                    {
                        txtNoiGT.Text = "" + ht["tenbv"];
                        // Stores the referral hospital's tuyencmkt in the form field iTuyenCMKT;
                        // show_DMBenhVien fills the same field.
                        iTuyenCMKT = Convert.ToInt32("" + ht["tuyencmkt"]);
                    }
                    else
                        show_DMBenhVien();
                }
                setReadOnly(false);
            }
        }

        /// <summary>
        /// Hospital search that writes into the referral fields txtMaNoiGT and txtNoiGT, not into
        /// txtMaBVDK. The tuyencmkt column is shown and copied into iTuyenCMKT. An empty or
        /// non-numeric tuyencmkt cell throws inside the try. The full exception text then appears
        /// after the code and name are already filled, and before btnLuu is selected.
        /// </summary>
        private void show_DMBenhVien()
        {
            try
            {
                DanhMucB.FrmFind frm = new DanhMucB.FrmFind(Janus.Windows.Common.VisualStyle.Standard, "select mabv, tenbv, tuyencmkt, cskcb from " + ClsTableName.tbl_dmbenhvien + " order by mabv",
                    "Danh mục bệnh viện", new string[] { "Mã bệnh viện", "Tên bệnh viện", "Tuyến CMKT", "KCB" }, ClsConnection.conn);
                frm.AddRowCondition("tenbv", "Tên bệnh viện");
                frm.AddRowCondition("mabv", "Mã bệnh viện");
                frm.ShowDialog();
                if (frm.resultRow != null)
                {
                    txtMaNoiGT.Text = "" + frm.resultRow.Cells["mabv"].Value;
                    txtNoiGT.Text = "" + frm.resultRow.Cells["tenbv"].Value;
                    iTuyenCMKT = Convert.ToInt32(frm.resultRow.Cells["tuyencmkt"].Value + "");
                    btnLuu.Select();
                }
                else
                {
                    txtMaNoiGT.Text = "";
                    txtNoiGT.Text = "";
                    txtMaNoiGT.Focus();
                }
            }
            catch (Exception ex)
            {
                MsgBoxAdv.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Checks the age only when bChinh is set. A zero age gives a message, and so does a
        /// missing htDoiTuong. With bhyt 2 and unit "1", an age under 6 passes. An age of 6 or more
        /// passes if "giahanthete" is "1", and exactly 6 passes if dNgay is on or before
        /// ccboNgayKT. Units "2" and "3" always pass. Example: age 7, unit "1", giahanthete "0" is
        /// rejected. Other bhyt values than 0, 3 and 4 reject ages under 6 whatever the unit.
        /// tinhNgaySinh runs on acceptance.
        /// </summary>
        private void numTuoi_Leave(object sender, EventArgs e)
        {
            if (bChinh)
            {
                if (numTuoi.Value > 0)
                {
                    if (htDoiTuong == null)
                    {
                        MsgBoxAdv.Information("Chưa nhập đối tượng bệnh nhân.\nKiểm tra lại.");
                        txtMaDT.Focus();
                    }
                    else
                    {
                        // Prefixing "0" makes a missing bhyt read as 0, which falls through to the
                        // branch that accepts any positive age.
                        if (Convert.ToInt16("0" + htDoiTuong["bhyt"]) == 2)
                        {
                            if ((numTuoi.Value < 6 && mcboDvtuoi.Value + "" == "1")
                                || (numTuoi.Value >= 6 && mcboDvtuoi.Value + "" == "1" && ClsThamSo.GetThamSo("giahanthete") == "1")
                                || (numTuoi.Value == 6 && mcboDvtuoi.Value + "" == "1" && dNgay <= ccboNgayKT.Value)
                                || mcboDvtuoi.Value + "" == "2" || mcboDvtuoi.Value + "" == "3")
                            {
                                tinhNgaySinh();
                            }
                            else
                            {
                                MsgBoxAdv.Information("Tuổi bệnh nhân không phù hợp.");
                                numTuoi.Select();
                            }
                        }
                        else
                        {
                            if (Convert.ToInt16("0" + htDoiTuong["bhyt"]) != 0 && Convert.ToInt16("0" + htDoiTuong["bhyt"]) != 3 && Convert.ToInt16("0" + htDoiTuong["bhyt"]) != 4)
                            {
                                if (numTuoi.Value < 6)
                                {
                                    MsgBoxAdv.Information("Tuổi bệnh nhân không phù hợp.");
                                    numTuoi.Select();
                                }
                                else
                                {
                                    tinhNgaySinh();
                                }
                            }
                            else
                            {
                                tinhNgaySinh();
                            }
                        }
                    }
                }
                else
                {
                    MsgBoxAdv.Information("Tuổi bệnh nhân không hợp lệ.");
                    numTuoi.Select();
                }
            }
            mcboDvtuoi.Focus();
        }

        /// <summary>
        /// Works only when txtMaDT is editable. F2, or Return on an empty box, opens the subject
        /// search; Return with a code moves to btnLuu.
        /// </summary>
        private void txtMaDT_KeyDown(object sender, KeyEventArgs e)
        {
            if (!txtMaDT.ReadOnly)
            {
                if (e.KeyCode == Keys.F2)
                    show_DMDoiTuong();
                else if (e.KeyCode == Keys.Return)
                {
                    if (txtMaDT.Text == "")
                        show_DMDoiTuong();
                    else
                        btnLuu.Focus();
                }
            }
        }

        /// <summary>
        /// Lists only rows whose xoa is null or 0. The bhyt and cothe columns are fetched but
        /// hidden. A selection loads htDoiTuong, then htTienCK via GetCls with its macls and
        /// thongtu37. Codes "01" and "03" enable the card fields and focus box 1; other codes
        /// disable and clear them and focus txtHoLot.
        /// </summary>
        private void show_DMDoiTuong()
        {
            DanhMucB.FrmFind frm = new DanhMucB.FrmFind(Janus.Windows.Common.VisualStyle.Standard, "select madt,tendt, cast (bhyt as int), cast(cothe as int) from " + ClsTableName.tbl_dmdoituong + " where COALESCE(xoa, 0) = 0 order by madt",
                "Danh mục đối tượng KCB", new string[] { "Mã đối tượng", "Tên đối tượng", "BHYT", "Có thẻ" }, ClsConnection.conn);
            frm.dgDanhMuc.RootTable.Columns["bhyt"].Visible = false;
            frm.dgDanhMuc.RootTable.Columns["cothe"].Visible = false;
            frm.AddRowCondition("tendt", "Tên đối tượng");
            frm.ShowDialog();
            if (frm.resultRow != null)
            {
                txtMaDT.Text = "" + frm.resultRow.Cells["madt"].Value;
                txtTenDT.Text = "" + frm.resultRow.Cells["tendt"].Value;
                htDoiTuong = this.objBenhNhan.GetDoiTuong(txtMaDT.Text.Trim());
                htTienCK = this.objBenhNhan.GetCls(htDoiTuong["macls"]+"", thongtu37);
                if (txtMaDT.Text == "01" || txtMaDT.Text == "03")
                {
                    setEnableBH(true);
                    txtBHMoi1.Focus();
                }
                else
                {
                    setEnableBH(false);
                    txtHoLot.Focus();
                }
            }
            else
            {
                txtMaDT.Text = "";
                txtTenDT.Text = "";
                txtMaDT.Focus();
            }
        }

        /// <summary>
        /// Switches all card-related controls together. Enabling gives the dates a value again: the
        /// start is 1 January of dNgay's year. For code "03" the end is that start plus six years;
        /// otherwise it is 31 December of the same year. Example: dNgay in year Y with code "03"
        /// gives an end of 1 January, Y+6.
        /// </summary>
        private void setEnableBH(bool flag)
        {
            palBHMoi.Enabled = flag;
            ccboNgayBD.Enabled = flag;
            ccboNgayKT.Enabled = flag;
            txtMaBVDK.Enabled = flag;
            mcboSS.Enabled = flag;
            chkMienGiam.Enabled = flag;
            chkTheTam.Enabled = flag;
            if (flag)
            {
                ccboNgayBD.IsNullDate = false;
                ccboNgayKT.IsNullDate = false;
                if (txtMaDT.Text.Trim() == "03")
                {
                    ccboNgayBD.Value = new DateTime(dNgay.Year, 1, 1);
                    ccboNgayKT.Value = ccboNgayBD.Value.AddYears(6);
                }
                else
                {
                    ccboNgayBD.Value = new DateTime(dNgay.Year, 1, 1);
                    ccboNgayKT.Value = new DateTime(dNgay.Year, 12, 31);
                }
            }
            else
            {
                // Disabling wipes every card box and shows both dates as empty. Clearing txtMaBVDK
                // also clears txtTenBVDK through its TextChanged handler.
                txtBHMoi1.Text = "";
                txtBHMoi2.Text = "";
                txtBHMoi3.Text = "";
                txtBHMoi4.Text = "";
                txtBHMoi5.Text = "";
                txtBHMoi6.Text = "";
                ccboNgayBD.IsNullDate = true;
                ccboNgayKT.IsNullDate = true;
                txtMaBVDK.Text = "";
            }
        }
    }
}
