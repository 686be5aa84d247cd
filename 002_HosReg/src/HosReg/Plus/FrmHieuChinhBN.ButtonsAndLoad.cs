/*
 * Handles the edit cycle of the patient-correction form: loading patients, starting an edit,
 * cancelling it and saving it. btnClick routes three buttons by control name. Edit runs a chain of
 * guards (schema column, discharge, receipts, printed payment slip, exam in progress), then
 * unlocks the fields and suspends grid binding. Cancel resumes binding, moves back to the row
 * keyed by strMaBN and refills the fields. Save checks referral data, configured vital signs and
 * ktInput before calling UpdateBenhNhan, then reloads. Shared state such as SOID, bKetThuc and
 * cophieuthu carries between these steps, so Edit must run before Save.
 */
using DH.XML4750;
using OTH;
using OTH.Adapter;
using Janus.Windows.GridEX.EditControls;
using LibraryApp;
using System.Data;
using System.Windows.Forms;
using OTH.XForms.HosBHXH;
using Exception = System.Exception;
using Janus.Windows.Common;
using OTH.Entity;
using System.Collections;
using System;

namespace HosReg.Plus
{
    public partial class FrmHieuChinhBN : Form
    {
        #region nut chuc nang

        /// <summary>
        /// Routes a click by the sender's control Name, so a button wired here under any other name
        /// does nothing. Any exception from the branches lands in the catch below.
        /// </summary>
        private void btnClick(object sender, EventArgs e)
        {
            try
            {
                Control btn = (sender as Control);
                switch (btn.Name)
                {
                    case "btnChinh":
                        // Stops the edit when the dmdoituong table lacks a cccd_required column.
                        if (!Common.HisObj.CheckExistTableCollumn("dmdoituong", "cccd_required"))
                        {
                            MsgBoxAdv.Warning("Vui lòng cập nhật cấu trúc đầy đủ trước khi thao tác.\nKhông tìm thấy cột cccd_required");
                            return;
                        }
                        if (Convert.ToString(dgBenhNhan.GetValue("ravien")) == "1")
                        {
                            MsgBoxAdv.Warning("Bệnh nhân đã ra viện không thể hiệu chỉnh.");
                            return;
                        }
                        // Picks the record key for the receipt checks. If maba is empty or bant is
                        // not "0", the key is the grid id when bant is "1", else the typed makb.
                        // Otherwise it is maba. For example, maba "" with bant "1" gives id; maba
                        // "X" with bant "0" gives "X"; maba "" with bant "0" gives txtMakb.
                        SOID = string.IsNullOrEmpty(Convert.ToString(dgBenhNhan.GetValue("maba"))) || Convert.ToString(dgBenhNhan.GetValue("bant")) != "0" ? Convert.ToString(dgBenhNhan.GetValue("bant")) == "1" ? Convert.ToString(dgBenhNhan.GetValue("id")) : txtMakb.Text.Trim() : Convert.ToString(dgBenhNhan.GetValue("maba"));
                        // The ngoaitru.phieuthu setting picks how an existing receipt is handled.
                        // "0" asks the user to confirm, while "1" and "2" block the edit. Mode "2"
                        // passes an empty string instead of SOID to KtThuNgoaiTru.
                        if (ClsThamSo.GetThamSo("ngoaitru.phieuthu") == "0" && objBenhNhan.KtThuNgoaiTru(txtMabn.Text.Trim(), SOID, true))
                        {
                            if (!MsgBoxAdv.Confirm("Bệnh nhân đã in phiếu thu tiền.\nAnh/Chị muốn chỉnh thông tin?")) return;
                        }
                        if (ClsThamSo.GetThamSo("ngoaitru.phieuthu") == "1" && objBenhNhan.KtThuNgoaiTru(txtMabn.Text.Trim(), SOID, true))
                        {
                            MsgBoxAdv.Information("Bệnh nhân đã in phiếu thu tiền không thể hiệu chỉnh.");
                            return;
                        }
                        if (ClsThamSo.GetThamSo("ngoaitru.phieuthu") == "2" && objBenhNhan.KtThuNgoaiTru(txtMabn.Text.Trim(), "", true))
                        {
                            MsgBoxAdv.Information("Bệnh nhân đã in phiếu thu tiền không thể hiệu chỉnh.");
                            return;
                        }
                        // The printed-slip check and the in-exam check below are both skipped when
                        // bBANT is set.
                        if (!bBANT && objBenhNhan.KtInPhieu(txtMabn.Text.Trim(), txtMakb.Text.Trim()))
                        {
                            MsgBoxAdv.Information("Bệnh nhân đã in phiếu thanh toán nên không thể hiệu chỉnh.");
                            return;
                        }
                        if (!bBANT && objBenhNhan.KtDangKham(txtMabn.Text.Trim(), txtMakb.Text.Trim(), dNgay))
                        {
                            MsgBoxAdv.Information("Bệnh nhân đang khám không thể hiệu chỉnh.");
                            return;
                        }
                        // Binding is suspended before ttChinh fills the fields, so the typed edits
                        // stay in the form instead of moving with the grid's current row.
                        statusControl(true);
                        BindingContext[dtBenhNhan].SuspendBinding();
                        ttChinh(iRow);
                        setReadOnly(false);
                        // The issuing-hospital code can be edited only when a birth-certificate
                        // number is present and no card number is entered.
                        txtMaBVCap.ReadOnly = txtGiayKS.Text == "" || txtThe.Text != "";
                        txtHoLot.Focus();
                        // bKetThuc false marks the form as mid-edit. Cancel and a successful save
                        // set it back to true.
                        bKetThuc = false;
                        break;
                    case "btnBoqua":
                        bKetThuc = true;
                        statusControl(!bKetThuc);
                        // The card number is cleared before loadThongTin refills it from the data.
                        // The branch below then reads the reloaded value.
                        txtThe.Text = "";
                        BindingContext[dtBenhNhan].ResumeBinding();
                        // Resuming binding alone leaves the grid wherever it was, so viTriBinding
                        // moves it back to the row whose mabn equals strMaBN.
                        viTriBinding(dtBenhNhan, "mabn", strMaBN);
                        loadThongTin();                        
                        // With no card, txtMaBV is shown as the issuing hospital and the
                        // registered hospital is blanked. With a card, it is shown as the
                        // registered hospital and the issuing fields are blanked.
                        if (txtThe.Text.Trim() == "")
                        {
                            txtMaBVCap.Text = txtMaBV.Text;
                            txtTenBVCap.Text = txtTenBV.Text;
                            txtMaBVDK.Text = "";
                            txtTenBVDK.Text = "";
                        }
                        else
                        {
                            txtMaBVDK.Text = txtMaBV.Text;
                            txtTenBVDK.Text = txtTenBV.Text;
                            txtMaBVCap.Text = "";
                            txtTenBVCap.Text = "";
                        }
                        setReadOnly(true);
                        
                        break;
                    case "btnLuu":
                        {
                            // setTuyen and setDmBenhNhan run before any validation, so they have
                            // already run even when a later check stops the save.
                            setTuyen();
                            setDmBenhNhan();
                            // ValidateCMND is always called, but its failure only stops the save
                            // when the ID text is non-empty, so a blank ID is allowed.
                            if (!Helper.ValidateCMND(txtCMND.Text.Trim(), this, "Số CMND, CCCD, Hộ chiếu") && txtCMND.Text.Trim() != "")
                            {
                                txtCMND.Focus();
                                return;
                            }
                            // The referral checks apply only when a referring-place code is
                            // entered. Transfer statuses 5 and 6 are exempt from the
                            // transfer-number and date checks. Each failure shows the vital-signs
                            // panel and tab 3 so the missing field can take focus.
                            if (txtMaNoiGT.Text != "" && txtSoChuyenTuyenTD.Text.Trim() == "" && (mcboTTChuyenTuyen.Value.ToString() != "5" && mcboTTChuyenTuyen.Value.ToString() != "6"))
                            {
                                MsgBoxAdv.Information("Chưa cập nhật số chuyển tuyến.");
                                palSinhHieu.Visible = true;
                                tabControl.SelectedIndex = 3;
                                txtSoChuyenTuyenTD.Focus();
                                return; }
                            // Status 0 is the blank first row that load_TTChuyenTuyen adds, so it
                            // counts as no status chosen.
                            if (txtMaNoiGT.Text != "" && (mcboTTChuyenTuyen.Value.ToString() == "0" || mcboTTChuyenTuyen.Value.ToString() == ""))
                            {
                                MsgBoxAdv.Information("Chưa chọn trạng thái chuyển tuyến.");
                                palSinhHieu.Visible = true;
                                tabControl.SelectedIndex = 3;
                                mcboTTChuyenTuyen.Focus();
                                return;
                            }
                            if (txtMaNoiGT.Text != "" && cboDTTuNgay.IsNullDate && mcboTTChuyenTuyen.Value.ToString() != "5" && mcboTTChuyenTuyen.Value.ToString() != "6")
                            {
                                MsgBoxAdv.Information("Chưa cập nhật ngày bắt đầu điền trị.");
                                palSinhHieu.Visible = true;
                                tabControl.SelectedIndex = 3;
                                cboDTTuNgay.Focus();
                                return;
                            }
                            if (txtMaNoiGT.Text != "" && cboDTDenNgay.IsNullDate && mcboTTChuyenTuyen.Value.ToString() != "5" && mcboTTChuyenTuyen.Value.ToString() != "6")
                            {
                                MsgBoxAdv.Information("Chưa cập nhật ngày kết thúc điền trị.");
                                palSinhHieu.Visible = true;
                                tabControl.SelectedIndex = 3;
                                cboDTDenNgay.Focus();
                                return;
                            }
                            // Once form 01 is printed, a changed patient type stops the save.
                            if (sMaDt != txtMaDT.Text && Convert.ToString(dgBenhNhan.GetValue("dain"))=="1")
                            {
                                LibraryApp.MsgBoxAdv.Information("Bệnh nhân đã in phiếu 01. Không thể thay đổi đối tượng !.");
                                return;
                            }
                            // Vital-sign checks run only when ktsinhhieu.customize is non-empty
                            // and iBHYT is 1 or 2. Each field is checked when its keyword appears
                            // anywhere in the setting, since IndexOf matches substrings.
                            string sShs = ClsThamSo.GetThamSo("ktsinhhieu.customize");
                            if(sShs!="" && (iBHYT == 1 || iBHYT == 2))
                            {
                                // Prefixing "0" turns an empty box into "0", which reads as zero.
                                // For example, "" becomes 0 and "12.5" becomes "012.5", which is
                                // 12.5. Text that still cannot be parsed throws into the catch
                                // block.
                                if(sShs.IndexOf("chieucao") != -1 && Convert.ToDecimal("0" + numChieuCao.Text) == 0)
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số chiều cao.");
                                    numChieuCao.Select();
                                    return;
                                }
                                if (sShs.IndexOf("cannang") != -1 && Convert.ToDecimal("0" + numCanNang.Text) == 0)
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số cân nặng.");
                                    numCanNang.Select();
                                    return;
                                }
                                if (sShs.IndexOf("vongnguc") != -1 && Convert.ToDecimal("0" + numVongNguc.Text) == 0)
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số vòng ngực.");
                                    numVongNguc.Select();
                                    return;
                                }
                                if (sShs.IndexOf("vongdau") != -1 && Convert.ToDecimal("0" + numVongDau.Text) == 0)
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số vòng đầu.");
                                    numVongDau.Select();
                                    return;
                                }
                                // An untouched blood-pressure box reads as "/", so that text is
                                // treated as not entered.
                                if (sShs.IndexOf("huyetap") != -1 && numHuyetAp.Text.Trim() == "/")
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số huyết áp.");
                                    numHuyetAp.Select();
                                    return;
                                }
                                if (sShs.IndexOf("nhietdo") != -1 && Convert.ToDecimal("0" + numNhietDo.Text) == 0)
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số nhiệt độ.");
                                    numNhietDo.Select();
                                    return;
                                }
                                if (sShs.IndexOf("mach") != -1 && numMach.Text.Trim() == "")
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số mạch.");
                                    numMach.Select();
                                    return;
                                }
                                if (sShs.IndexOf("nhiptho") != -1 && numNhipTho.Text.Trim() == "")
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số nhịp thở.");
                                    numNhipTho.Select();
                                    return;
                                }
                                if (sShs.IndexOf("hb") != -1 && txtHb.Text.Trim() == "")
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số Hb.");
                                    txtHb.Select();
                                    return;
                                }
                                if (sShs.IndexOf("fio2") != -1 && txtFio2.Text.Trim() == "")
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số Fio2.");
                                    txtFio2.Select();
                                    return;
                                }
                                if (sShs.IndexOf("nhommau") != -1 && cboNhomMau.Text.Trim() == "")
                                {
                                    MsgBoxAdv.Information("Bệnh nhân chưa nhập chỉ số nhóm máu.");
                                    cboNhomMau.Select();
                                    return;
                                }
                            }
                            // The save continues only when ktInput returns true. Nothing is shown
                            // here when it returns false.
                            if (ktInput())
                            {
                                string canhbao = "";
                                bool exist = false; ;
                                // Builds one warning listing every document already printed. Each
                                // hit appends a name and sets exist, and the warning is shown
                                // without stopping the save.
                                canhbao = "Bệnh nhân đã có in: ";
                                if (objBenhNhan.KtInCls()) { canhbao += "Kết quả CLS, "; exist = true; }
                                if (objBenhNhan.KtInToa()) { canhbao += "Toa Thuốc, "; exist = true; }
                                if (objBenhNhan.KtInNhapVien()) { canhbao += "Giấy nhập viện,"; exist = true; }
                                if (objBenhNhan.KtInChuyenVien()) { canhbao += "Giấy chuyển viện, "; exist = true; }
                                if (exist)
                                {
                                    // Strips the trailing comma and space left by the last
                                    // appended item. For example, "…: Kết quả CLS, Toa Thuốc, "
                                    // becomes "…: Kết quả CLS, Toa Thuốc".
                                    canhbao = canhbao.TrimEnd(' ', ',');
                                    canhbao += ".\nVui lòng in lại nếu thông tin thay đổi có liên quan.";
                                    MsgBoxAdv.Warning(canhbao);
                                }
                                // Reset on every save so a yes from an earlier save does not carry
                                // over. It is set again only when a receipt exists and the user
                                // agrees to go on.
                                cophieuthu = false;
                                // Uses the same key rule as the Edit check: SOID, or an empty
                                // string in mode "2". The last argument is false here, while the
                                // Edit-time checks pass true.
                                if (objBenhNhan.KtThuNgoaiTru(txtMabn.Text.Trim(), ClsThamSo.GetThamSo("ngoaitru.phieuthu") != "2" ? SOID : "", false))
                                {
                                    cophieuthu = MsgBoxAdv.Confirm("Bệnh nhân đã có phiếu thu tiền.\n\nNếu tiếp tục vui lòng thông báo đến bộ phận viện phí để cập nhật thông tin phiếu thu và Hoá đơn điện tử nếu có!\nTiếp tục thực hiện?");
                                    if (!cophieuthu) return;
                                }
                                // The note goes to the log when the user went on over a receipt.
                                if (cophieuthu) objBenhNhan.benhnhan.Nhatky["noidung"] += "\nChỉnh thông tin khi đã có phiếu thu.";
                                // Prefixing "0" makes a null or empty bant read as 0. For example,
                                // "1" becomes "01", which is 1, so UpdateBenhNhan gets true.
                                int iBant = Convert.ToInt32("0" + dgBenhNhan.GetValue("bant"));
                                if (objBenhNhan.UpdateBenhNhan(iBant > 0, thongtu37, bOpc))
                                {
                                    // Runs only after a successful update over an existing
                                    // receipt, passing the patient code and SOID with true.
                                    if (cophieuthu) OTH.Adapter.HosFees.ApiHddt.SET_HDDT_THAYTHE("",txtMabn.Text,SOID, true);
                                    statusControl(false);
                                    bKetThuc = true;
                                    // loadBenhNhan already calls XWait.nowait inside its try, so
                                    // the nowait that follows it closes the wait again.
                                    // Repositioning then returns the grid to the row for strMaBN.
                                    XWait.wait(this);
                                    loadBenhNhan();
                                    XWait.nowait();
                                    viTriBinding(dtBenhNhan, "mabn", strMaBN);
                                    setReadOnly(true);
                                }
                                else
                                {
                                    MsgBoxAdv.Error("Lỗi khi cập nhật dữ liệu.");
                                }
                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Exceptions whose message mentions cccd_required are shown as a plain warning.
                // Any other exception shows its full text, including the stack trace.
                if (ex.Message.Contains("cccd_required"))
                {
                    MsgBoxAdv.Warning(ex.Message);
                    return;
                }
                MsgBoxAdv.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Fills the lookup lists and locks the fields first. Patient rows are loaded only when
        /// iMaBN is non-empty, and focus then goes to the Edit button.
        /// </summary>
        private void FrmHieuChinhBN_Load(object sender, EventArgs e)
        {
            // Creates the card-check helper and hands it this form.
            clsThongTuyen = new ECheckMaThe2018(this);
            loadDVTuoi();
            loadGioiTinh();
            loadQuocGia();
            load_SS();
            setReadOnly(true);
            load_TTChuyenTuyen();
            if (iMaBN != "")
            {
                loadBenhNhan();
                loadThongTin();
                btnChinh.Select();
            }
        }
        #endregion
        #region phu tro
        /// <summary>
        /// Builds the transfer-status list for the combo, with values 0 to 6. Value 0 is the blank
        /// default that Save reads as no status, and values 5 and 6 are the statuses Save exempts
        /// from the number and date checks. AcceptChanges after each add leaves every row in the
        /// Unchanged state.
        /// </summary>
        private void load_TTChuyenTuyen()
        {
            dtTTChuyenTuyen = new DataTable("chuyentuyen");
            dtTTChuyenTuyen.Columns.Add(new DataColumn("trangthaichuyentuyen", typeof(int)));
            dtTTChuyenTuyen.Columns.Add(new DataColumn("diengiai", typeof(string)));

            DataRow dr1 = dtTTChuyenTuyen.NewRow();
            dr1["trangthaichuyentuyen"] = 0;
            dr1["diengiai"] = "";
            dtTTChuyenTuyen.Rows.Add(dr1);
            dtTTChuyenTuyen.AcceptChanges();

            DataRow dr2 = dtTTChuyenTuyen.NewRow();
            dr2["trangthaichuyentuyen"] = 1;
            dr2["diengiai"] = "Chuyển tuyến theo yêu cầu";
            dtTTChuyenTuyen.Rows.Add(dr2);
            dtTTChuyenTuyen.AcceptChanges();

            DataRow dr3 = dtTTChuyenTuyen.NewRow();
            dr3["trangthaichuyentuyen"] = 2;
            dr3["diengiai"] = "Chuyển tuyến đúng quy định";
            dtTTChuyenTuyen.Rows.Add(dr3);
            dtTTChuyenTuyen.AcceptChanges();

            DataRow dr4 = dtTTChuyenTuyen.NewRow();
            dr4["trangthaichuyentuyen"] = 3;
            dr4["diengiai"] = "Hẹn tái khám";
            dtTTChuyenTuyen.Rows.Add(dr4);
            dtTTChuyenTuyen.AcceptChanges();

            DataRow dr5 = dtTTChuyenTuyen.NewRow();
            dr5["trangthaichuyentuyen"] = 4;
            dr5["diengiai"] = "Chuyển tuyến người bệnh khám và điều trị bệnh lao";
            dtTTChuyenTuyen.Rows.Add(dr5);
            dtTTChuyenTuyen.AcceptChanges();

            DataRow dr6 = dtTTChuyenTuyen.NewRow();
            dr6["trangthaichuyentuyen"] = 5;
            dr6["diengiai"] = "Giấy hẹn lãnh thuốc";
            dtTTChuyenTuyen.Rows.Add(dr6);
            dtTTChuyenTuyen.AcceptChanges();

            DataRow dr7 = dtTTChuyenTuyen.NewRow();
            dr7["trangthaichuyentuyen"] = 6;
            dr7["diengiai"] = "Giấy hẹn lãnh thuốc (Lao)";
            dtTTChuyenTuyen.Rows.Add(dr7);
            dtTTChuyenTuyen.AcceptChanges();

            mcboTTChuyenTuyen.DataSource = dtTTChuyenTuyen;
            mcboTTChuyenTuyen.ValueMember = "trangthaichuyentuyen";
            mcboTTChuyenTuyen.DisplayMember = "diengiai";
            // Starts on the blank row, so a referral cannot be saved until a real status is
            // picked.
            mcboTTChuyenTuyen.Value = 0;
        }

        /// <summary>
        /// Fills the combo with a blank entry plus K1, K2 and K3. Value and display are the same
        /// string column, so the selected Value is the text itself, and the blank string is the
        /// default.
        /// </summary>
        private void load_SS()
        {
            DataTable dt = new DataTable("sinhsong");
            dt.Columns.Add(new DataColumn("sinhsong", typeof(string)));

            DataRow dr0 = dt.NewRow();
            dr0["sinhsong"] = "";
            dt.Rows.Add(dr0);
            dt.AcceptChanges();

            DataRow dr1 = dt.NewRow();
            dr1["sinhsong"] = "K1";
            dt.Rows.Add(dr1);
            dt.AcceptChanges();

            DataRow dr2 = dt.NewRow();
            dr2["sinhsong"] = "K2";
            dt.Rows.Add(dr2);
            dt.AcceptChanges();

            DataRow dr3 = dt.NewRow();
            dr3["sinhsong"] = "K3";
            dt.Rows.Add(dr3);
            dt.AcceptChanges();

            mcboSS.DataSource = dt;
            mcboSS.ValueMember = "sinhsong";
            mcboSS.DisplayMember = "sinhsong";
            mcboSS.Value = "";
        }

        /// <summary>
        /// Queries patients by the date range, iMaBN, BANT_TheoMoDule, sMaKhoa, sThangkt and
        /// sNamkt, then makes the result the grid source. It rebinds the header fields and
        /// refreshes the details. Any error is shown as a message and not thrown further.
        /// </summary>
        private void loadBenhNhan()
        {
            try
            {
                dtBenhNhan = objBenhNhan.GetBenhNhan(ccboTuNgay.Value, ccboDenNgay.Value, iMaBN, BANT_TheoMoDule, sMaKhoa, 0,sThangkt,sNamkt);
                
                dgBenhNhan.DataSource = dtBenhNhan;                
                bindData();
                loadThongTin();
                // Closes the wait indicator that Save opens before calling this method.
                XWait.nowait();
            }
            catch (Exception exx)
            {
                MsgBoxAdv.Error("Lỗi khi load dữ liệu.\n" + exx.ToString());
            }
        }


        /// <summary>
        /// With no grid rows, the five header boxes are blanked and left unbound. Otherwise their
        /// old bindings are cleared first, because WinForms throws when a second binding targets
        /// the same Text property. The boxes are then bound to the grid's source, so they follow
        /// its current row.
        /// </summary>
        private void bindData()
        {
            if (dgBenhNhan.RowCount <= 0)
            {
                txtMabn.Text = "";
                txtMakb.Text = "";
                txtId.Text = "";
                txtHoLot.Text = "";
                txtTen.Text = "";
                return;
            }
            else
            {
                txtMabn.DataBindings.Clear();
                txtMakb.DataBindings.Clear();
                txtId.DataBindings.Clear();
                txtHoLot.DataBindings.Clear();
                txtTen.DataBindings.Clear();
                txtMabn.DataBindings.Add("Text", dgBenhNhan.DataSource, "mabn");
                txtMakb.DataBindings.Add("Text", dgBenhNhan.DataSource, "makb");
                txtId.DataBindings.Add("Text", dgBenhNhan.DataSource, "id");
                txtHoLot.DataBindings.Add("Text", dgBenhNhan.DataSource, "holot");
                txtTen.DataBindings.Add("Text", dgBenhNhan.DataSource, "ten");
            }
        }
        #endregion
        /// <summary>
        /// The Down arrow moves focus from the search box to the patient grid.
        /// </summary>
        private void txtTim_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Down)
            {
                dgBenhNhan.Select();
            }
        }
        /// <summary>
        /// The code-to-name lookups act only while bChinh is set. A blank code skips the lookup. A
        /// known code fills the name box, and an unknown code (a null result) opens the picker via
        /// show_DMDanToc.
        /// </summary>
        private void txtMaDToc_Leave(object sender, EventArgs e)
        {
            if (bChinh)
            {
                if (txtMaDToc.Text.Trim() != "")
                {
                    Hashtable ht = new Hashtable();
                    ht = objBenhNhan.GetDanToc(txtMaDToc.Text.Trim());
                    if (ht != null)
                        txtTenDToc.Text = ht["tendt"].ToString();
                    else
                        show_DMDanToc();
                }
            }
        }
        /// <summary>
        /// Clearing the ethnicity code also clears its name, so a stale name is never left beside
        /// an empty code.
        /// </summary>
        private void txtMaDToc_TextChanged(object sender, EventArgs e)
        {
            if (txtMaDToc.Text.Trim() == "")
                (txtTenDToc.Text) = "";
        }
        /// <summary>
        /// Same lookup pattern for religion: the code is resolved through GetTonGiao into the tentg
        /// column, and show_DMTonGiao opens when no row is found.
        /// </summary>
        private void txtMaTG_Leave(object sender, EventArgs e)
        {
            if (bChinh)
            {
                if (txtMaTG.Text.Trim() != "")
                {
                    Hashtable ht = new Hashtable();
                    ht = objBenhNhan.GetTonGiao(txtMaTG.Text.Trim());
                    if (ht != null)
                        txtTenTG.Text = ht["tentg"].ToString();
                    else
                        show_DMTonGiao();
                }
            }
        }
        /// <summary>
        /// Clearing the religion code also clears its name.
        /// </summary>
        private void txtMaTG_TextChanged(object sender, EventArgs e)
        {
            if (txtMaTG.Text.Trim() == "")
                (txtTenTG.Text) = "";
        }
        /// <summary>
        /// Same pattern for occupation: GetNghe fills the name from tennghe, and show_DMNghe opens
        /// on a null result.
        /// </summary>
        private void txtMaNghe_Leave(object sender, EventArgs e)
        {
            if (bChinh)
            {
                if (txtMaNghe.Text.Trim() != "")
                {
                    Hashtable ht = new Hashtable();
                    ht = objBenhNhan.GetNghe(txtMaNghe.Text.Trim());
                    if (ht != null)
                        txtTenNghe.Text = ht["tennghe"].ToString();
                    else
                        show_DMNghe();
                }
            }
        }
        /// <summary>
        /// Clearing the occupation code also clears its name.
        /// </summary>
        private void txtMaNghe_TextChanged(object sender, EventArgs e)
        {
            if (txtMaNghe.Text.Trim() == "")
                (txtTenNghe.Text) = "";
        }
        /// <summary>
        /// Same pattern for position: GetChucVu fills the name from tencv, and show_DMChucVu opens
        /// when the code is not found.
        /// </summary>
        private void txtMaCV_Leave(object sender, EventArgs e)
        {
            if (bChinh)
            {
                if (txtMaCV.Text.Trim() != "")
                {
                    Hashtable ht = new Hashtable();
                    ht = objBenhNhan.GetChucVu(txtMaCV.Text.Trim());
                    if (ht != null)
                        txtTenCV.Text = ht["tencv"].ToString();
                    else
                        show_DMChucVu();
                }
            }
        }
        /// <summary>
        /// Clearing the position code also clears its name.
        /// </summary>
        private void txtMaCV_TextChanged(object sender, EventArgs e)
        {
            if (txtMaCV.Text.Trim() == "")
                (txtTenCV.Text) = "";
        }
    }
}
