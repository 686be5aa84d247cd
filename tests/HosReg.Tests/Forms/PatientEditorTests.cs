/*
 * Exercises the patient editor FrmHieuChinhBN as reached from FrmHieuChinh, through its shared
 * button handler and the Leave handlers of its boxes, and checks what ends up in the database. The
 * constructor clears Q5 rows and seeds one patient, Q5001, with one visit, Q5K1. That visit has an
 * insured registration with a card, an examination row and a 30000 exam-fee order, plus the
 * catalogue rows they reference. Open finds the editor in the main form's panel, loads the list
 * and moves to Q5001; OpenAndEdit then presses "Chỉnh". bKetThuc reads false while an edit is open
 * or refused, and true once save or cancel completes.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using HosReg.Plus;
using LibraryApp;
using Xunit;
using static HosReg.Tests.Forms.Reflect;

namespace HosReg.Tests.Forms
{
    /// <summary>
    /// Correcting a patient in FrmHieuChinhBN, opened by FrmHieuChinh as the start does.
    /// Codes start with "Q5".
    /// </summary>
    public class PatientEditorTests : IDisposable
    {
        private readonly List<string> boxes = new List<string>();
        private readonly DateTime dNgay = DateTime.Today;
        private readonly string sThang = DateTime.Today.Month.ToString(), sNam = DateTime.Today.Year.ToString();

        public PatientEditorTests()
        {
            Db.Open();
            MsgBoxAdv.Show = (text, caption, buttons, icon, def) => { boxes.Add(text); return DialogResult.Yes; };
            foreach (string t in new[] { "psdangky", "khambenh", "chidinhcls", "dmthebhyt", "dmbenhnhan" })
                Db.Exec("delete from current." + t + " where mabn like 'Q5%'");
            // Log texts name the visit, so entries are cleared by Q5K1 rather than by patient
            // code.
            Db.Exec("delete from current.nhatky where noidung like '%Q5K1%'");
            Db.Exec("delete from current.dmdoituong where madt like 'Q5%'");
            Db.Exec("delete from current.dmchucai where macc = 'Q5'");
            Db.Exec("delete from current.dmbenhvien where mabv like 'Q5%'");
            Db.Exec("delete from current.dmcls where macls like 'Q5%'");
            Db.Exec("delete from current.dmquocgia where maqg = 'Q5'");
            Db.MonthRow(dNgay);
            Db.Exec("insert into current.dmquocgia values ('Q5', 'Quốc gia Q5')");
            // Q5B is the insured category that requires a card, and Q5T is fee-paying. Both use
            // exam service Q5KB, whose insured price is 30000 and full price 50000.
            Db.Exec("insert into current.dmdoituong (madt, tendt, bhyt, cothe, xoa, macls) values ('Q5B', 'BHYT Q5', 1, 1, 0, 'Q5KB'), ('Q5T', 'Thu phí Q5', 0, 0, 0, 'Q5KB')");
            // The card numbers used here begin with Q5, the macc of this row. Letters without a
            // row, such as ZQ, are refused.
            Db.Exec("insert into current.dmchucai (macc, madt, maql, moi, ptthu, ptngansach, vanchuyen, sotltt_ktc) values ('Q5', '01', '4', 1, 80, 0, 0, 0)");
            Db.Exec("insert into current.dmbenhvien (mabv, tenbv, matinh, tuyencmkt, cskcb, xoa, bhyt) values ('Q5BV', 'Bệnh viện Q5', '79', 3, '1', 0, 1)");
            Db.Exec("insert into current.dmcls (macls, tencls, kho, maloai, giabh, giadan, sudung, tt37, bhyt) values ('Q5KB', 'Khám Q5', 'KB', 'KB', 30000, 50000, 1, 0, 1)");
            // '\x0102' is a bytea literal. It gives the patient a stored photo so the save test
            // can check it is kept.
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, ngaysinh, gioitinh, maqg, diachi, maxa, madt, matg, manghe, macv, hinh) values " +
                "('Q5001', 'PHẠM VĂN', 'NĂM', '1985-03-01', 1, 'Q5', '1 Đường Q5', 'Q5X', 'Q5', 'Q5', 'Q5', 'Q5', '\\x0102')");
            // The card runs from 1 January to 31 December of the current year, so it is in force
            // today. The transfer paper also gets stored bytes.
            Db.Exec("insert into current.psdangky (mabn, makb, ngaydk, thangkt, namkt, tuoi, dvttuoi, madt, mathe, ngaybd, ngaykt, mabvdk, mabvkb, tuyen, maphong, bant, dain, tienck, giayluuchuyentuyen) " +
                "values ('Q5001', 'Q5K1', now(), :p0, :p1, 40, 1, 'Q5B', 'Q54797900000001', :p2, :p3, 'Q5BV', 'Q5BV', 0, 'Q5P', 0, 0, 30000, '\\x0304')",
                sThang, sNam, new DateTime(dNgay.Year, 1, 1), new DateTime(dNgay.Year, 12, 31));
            Db.Exec("insert into current.khambenh (mabn, makb, maphong, dakham, xoa, dain, ngaykcb, thangkt, namkt) values ('Q5001', 'Q5K1', 'Q5P', 0, 0, 0, now(), :p0, :p1)", sThang, sNam);
            // The exam-fee order at the insured price, which a category change is expected to
            // replace.
            Db.Exec("insert into current.chidinhcls (mabn, makb, macls, madt, maphong, soluong, dongia, giabh, thanhtien, xoa, dathu, dain, ngaykcb) " +
                "values ('Q5001', 'Q5K1', 'Q5KB', 'Q5B', 'Q5P', 1, 30000, 30000, 30000, 0, 0, 0, now())");
        }

        public void Dispose()
        {
            MsgBoxAdv.Show = MessageBox.Show;
        }

        private static void Text(Form f, string box, string text)
        {
            ((Control)F(f, box)).Text = text;
        }

        private static void Press(Form f, string button)
        {
            // All buttons go through the form's one btnClick handler, with the named button passed
            // as sender. Pending messages are then pumped.
            Invoke(f, "btnClick", F(f, button), EventArgs.Empty);
            Application.DoEvents();
        }

        // The start: FrmHieuChinh as Program.cs makes it, its first sub-screen is the patient
        // editor; "Cập nhật" lists the day's patients, the Q5 patient is picked and "Chỉnh" pressed.
        private FrmHieuChinhBN OpenAndEdit()
        {
            FrmHieuChinhBN f = Open();
            Press(f, "btnChinh");
            // After "Chỉnh" the editor is open, not finished.
            Assert.False(f.bKetThuc);
            return f;
        }

        private FrmHieuChinhBN Open()
        {
            FrmHieuChinh main = new FrmHieuChinh("Hiệu chỉnh thông tin bệnh nhân", dNgay, "", true, true, true, Environment.UserName, Environment.MachineName,
                "HosReg", false, "", true, sThang, sThang + "/" + sNam, sNam, false);
            main.Show();
            Application.DoEvents();
            FrmHieuChinhBN f = (FrmHieuChinhBN)((Panel)F(main, "panel1")).Controls[0];
            // Loads the day's list the way "Cập nhật" does.
            Invoke(f, "btnCapNhat_Click", null, EventArgs.Empty);
            Janus.Windows.GridEX.GridEX g = (Janus.Windows.GridEX.GridEX)F(f, "dgBenhNhan");
            // Moving the current row to Q5001 is what fills the edit boxes. The two checks below
            // confirm they were filled.
            g.Row = g.Rows.Cast<DataGridViewRow>().First(r => ((DataRowView)r.DataBoundItem)["mabn"] + "" == "Q5001").Index;
            Application.DoEvents();
            Assert.Equal("Q5K1", ((Control)F(f, "txtMakb")).Text);
            Assert.Equal("1 Đường Q5", ((Control)F(f, "txtDiaChi")).Text);
            return f;
        }

        [Fact]
        public void EditAndSave_WritesThePatientTheVisitAndTheLog()
        {
            FrmHieuChinhBN f = OpenAndEdit();
            Text(f, "txtDiaChi", "99 Nguyễn Huệ");
            Text(f, "txtTen", "SÁU");
            Text(f, "numMach", "80");
            Press(f, "btnLuu");
            // If saving did not finish, the failure message shows every box raised.
            Assert.True(f.bKetThuc, string.Join("\n", boxes));
            Assert.Equal("99 Nguyễn Huệ|SÁU", Db.Value("select diachi || '|' || ten from current.dmbenhnhan where mabn = 'Q5001'"));
            Assert.Equal(80m, Db.Value("select mach from current.khambenh where makb = 'Q5K1'"));
            // The log line records the change as old -> new under the visit number.
            Assert.Equal(1L, Db.Value("select count(*) from current.nhatky where noidung like '%(Q5K1)%Địa chỉ (1 Đường Q5 -> 99 Nguyễn Huệ)%'"));
            Assert.Equal(0L, Db.Value("select count(*) from current.nhatky where noidung like '%(Q5K1)%phiếu thu%'")); // no receipt: no receipt note
            // The stored photo and transfer paper, which the editor does not touch, are kept.
            Assert.NotNull(Db.Value("select hinh from current.dmbenhnhan where mabn = 'Q5001'") as byte[]);
            Assert.NotNull(Db.Value("select giayluuchuyentuyen from current.psdangky where makb = 'Q5K1'") as byte[]);
            // The paper box shows a name built from the visit number, not file content.
            Assert.Equal("giaycv_Q5K1", ((Control)F(f, "txtGiayLuuCv")).Text);
        }

        [Fact]
        public void CommuneAbbreviationAndResidencePaper_AreSaved()
        {
            Db.Exec("delete from current.dmxa4750 where id = 'Q5X'");
            // The commune's province is taken from the system table's matinh, so it lies in the
            // hospital's own province.
            Db.Exec("insert into current.dmxa4750 (id, maxa, tenxa, matinh, tentinh, viettat, loai) select 'Q5X', 'Q5X', 'Xã Q5', giatri, 'Tỉnh Q5', 'Q5V', 0 from current.system where tents = 'matinh' limit 1");
            string sFile = System.IO.Path.GetTempFileName();
            // A three-byte temporary file serves as the residence paper, so the stored bytes can
            // be compared exactly.
            System.IO.File.WriteAllBytes(sFile, new byte[] { 7, 8, 9 });
            FrmHieuChinhBN f = OpenAndEdit();
            Text(f, "txtVietTat", "Q5V");
            // Leaving the abbreviation box resolves Q5V to the commune and province names.
            Invoke(f, "txtVietTat_Leave", null, EventArgs.Empty);
            Assert.Equal("Xã Q5, Tỉnh Q5", ((Control)F(f, "txtPhuongXa")).Text);
            ((CheckBox)F(f, "chkXNGiayLuu")).Checked = true;
            Text(f, "txtGiayLuu", sFile);
            Press(f, "btnLuu");
            Assert.True(f.bKetThuc, string.Join("\n", boxes));
            Assert.Equal("Q5X", Db.Value("select maxa from current.dmbenhnhan where mabn = 'Q5001'"));
            Assert.Equal(new byte[] { 7, 8, 9 }, Db.Value("select giayluu from current.psdangky where makb = 'Q5K1'"));
            Assert.Equal("giayluu_Q5K1", ((Control)F(f, "txtGiayLuu")).Text);
        }

        [Fact]
        public void CardCategoryChosen_WritesTheCardRow()
        {
            // Turns the visit into a fee-paying one with no card, so choosing Q5B must create the
            // card.
            Db.Exec("update current.psdangky set madt = 'Q5T', mathe = '' where makb = 'Q5K1'");
            Db.Exec("delete from current.dmnoicapthe where manoicap = 'Q5'");
            Db.Exec("insert into current.dmnoicapthe values ('Q5', 'Nơi cấp Q5')");
            FrmHieuChinhBN f = OpenAndEdit();
            Text(f, "txtMaDT", "Q5B");
            Invoke(f, "txtMaDT_Leave", null, EventArgs.Empty);
            Text(f, "txtBH", "Q54Q57900000009");
            Text(f, "txtMaBVDK", "Q5BV");
            Invoke(f, "txtMaBVDK_Leave", null, EventArgs.Empty);
            Press(f, "btnLuu");
            Assert.True(f.bKetThuc, string.Join("\n", boxes));
            Assert.Equal("Q5B|Q54Q57900000009", Db.Value("select madt || '|' || mathe from current.psdangky where makb = 'Q5K1'"));
            // The card row gets the card letters Q5 and the current year.
            Assert.Equal("Q54Q57900000009|Q5|" + sNam, Db.Value("select mathe || '|' || macc || '|' || namkt from current.dmthebhyt where mabn = 'Q5001'"));
        }

        // The QR payload is split on '|' and sent to the portal; with no portal address the lookup
        // fails, its result is shown and the patient's boxes stay as they were.
        [Fact]
        public void InsuranceLookup_WithoutThePortal_LeavesThePatientAsItWas()
        {
            string[] names = { "txtBH", "txtHoLot", "txtTen", "ccboNgaySinh", "txtMaDT", "txtMaBVDK", "ccboNgayBD", "ccboNgayKT" };
            FrmHieuChinhBN f = OpenAndEdit();
            // Snapshots every box the lookup could fill, plus the gender value, as one joined
            // string.
            Func<string> shown = () => string.Join("|", names.Select(b => ((Control)F(f, b)).Text)) + "|" + ((Janus.Windows.GridEX.EditControls.MultiColumnCombo)F(f, "mcboGioiTinh")).Value;
            string before = shown();
            Text(f, "txtBHXH", "Q54797900000009|079|TRẦN VĂN BẢY|15031990");
            Invoke(f, "txtBHXH_ButtonClick", null, EventArgs.Empty);
            // The lookup's failure result, starting "-1-", is shown in a box.
            Assert.StartsWith("-1-", boxes.Last());
            Assert.Equal(before, shown());
        }

        [Fact]
        public void MinimumWageUpdate_WritesTheTickedVisit()
        {
            Db.Exec("update current.dmchucai set sotltt_ktc = 2 where macc = 'Q5'");
            FrmHieuChinhBN f = Open();
            // The minimum wage is set to 1000 through its private field, skipping however the form
            // would load it.
            f.GetType().GetField("fLuongTT", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(f, 1000f);
            ((DataTable)F(f, "dtBenhNhan")).Select("mabn = 'Q5001'")[0]["chon"] = true;
            Invoke(f, "btnCapNhatLuongTT_Click", null, EventArgs.Empty);
            Assert.Equal("Cập nhật thành công.", boxes.Last());
            // tienthu_ktc is the wage times sotltt_ktc: 1000 × 2 = 2000.
            Assert.Equal("1000|2000", Db.Value("select luongtt || '|' || tienthu_ktc from current.psdangky where makb = 'Q5K1'"));
            Assert.Equal(1L, Db.Value("select count(*) from current.nhatky where tacvu = 'Cập nhật lương tối thiểu' and noidung like '%Q5K1%-->1000'"));
        }

        [Fact]
        public void Cancel_RestoresTheShownRecord()
        {
            FrmHieuChinhBN f = OpenAndEdit();
            Text(f, "txtDiaChi", "khác");
            Press(f, "btnBoqua");
            Assert.True(f.bKetThuc);
            // Cancelling puts the stored address back in the box.
            Assert.Equal("1 Đường Q5", ((Control)F(f, "txtDiaChi")).Text);
        }

        [Fact]
        public void EmptyFamilyOrGivenName_IsRefused()
        {
            FrmHieuChinhBN f = OpenAndEdit();
            Text(f, "txtHoLot", "");
            Press(f, "btnLuu");
            Text(f, "txtHoLot", "PHẠM VĂN");
            // A lone space is refused too, so a blank given name counts as empty.
            Text(f, "txtTen", " ");
            Press(f, "btnLuu");
            Assert.Equal(new[] { "Họ lót không thể rỗng.", "Tên không thể rỗng." }, boxes);
            // After both refusals the edit is still open and the stored name is unchanged.
            Assert.False(f.bKetThuc);
            Assert.Equal("NĂM", Db.Value("select ten from current.dmbenhnhan where mabn = 'Q5001'"));
        }

        [Fact]
        public void InvalidCardLetters_AreRefused()
        {
            FrmHieuChinhBN f = OpenAndEdit();
            Text(f, "txtBHMoi1", "ZQ");
            Press(f, "btnLuu");
            Assert.Contains("Mã chữ cái không đúng.\nKiểm tra lại.", boxes);
            Assert.Equal("Q54797900000001", Db.Value("select mathe from current.psdangky where makb = 'Q5K1'"));
        }

        [Fact]
        public void CategoryChange_ReplacesTheExamFeeRow()
        {
            FrmHieuChinhBN f = OpenAndEdit();
            Text(f, "txtMaDT", "Q5T");
            Invoke(f, "txtMaDT_Leave", null, EventArgs.Empty);
            // Leaving the category box shows the new category's full price, 50000.
            Assert.Equal("50000", ((Control)F(f, "txtCongKham")).Text);
            Press(f, "btnLuu");
            Assert.True(f.bKetThuc, string.Join("\n", boxes));
            Assert.Equal("Q5T", Db.Value("select madt from current.psdangky where makb = 'Q5K1'"));
            // The old fee row is kept but flagged deleted (xoa 1), and a new Q5T row at 50000 is
            // added.
            Assert.Equal("1:Q5B:30000|0:Q5T:50000", Db.Value("select string_agg(xoa || ':' || madt || ':' || dongia, '|' order by xoa desc) from current.chidinhcls where makb = 'Q5K1'"));
        }

        [Fact]
        public void CategoryChange_AfterForm01IsPrinted_IsRefused()
        {
            // Marks form 01 as printed, after which the category may no longer change.
            Db.Exec("update current.psdangky set dain = 1 where makb = 'Q5K1'");
            FrmHieuChinhBN f = OpenAndEdit();
            Text(f, "txtMaDT", "Q5T");
            Invoke(f, "txtMaDT_Leave", null, EventArgs.Empty);
            Press(f, "btnLuu");
            Assert.False(f.bKetThuc);
            Assert.Contains("Bệnh nhân đã in phiếu 01. Không thể thay đổi đối tượng !.", boxes);
            Assert.Equal("Q5B", Db.Value("select madt from current.psdangky where makb = 'Q5K1'"));
        }
    }
}
