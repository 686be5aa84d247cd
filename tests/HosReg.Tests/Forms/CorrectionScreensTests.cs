/*
 * Drives FrmHieuChinh and its correction screens by calling their private click handlers, then
 * checks both the database rows written and the message-box texts raised. The constructor clears
 * every row keyed 'Q6%' in the tables these tests touch, along with log entries mentioning Q6, and
 * then inserts two patients, Q61 and Q62. Each test therefore starts from the same state and can
 * be repeated. Message boxes are captured into boxes and answered Yes, so any Yes/No prompt takes
 * the Yes path and the exact texts can be asserted in order; Dispose puts the real MessageBox.Show
 * back. Select and Click stand in for a user picking grid rows and pressing a button, and Log
 * counts matching nhatky entries.
 */
using System;
using System.Collections;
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
    /// The jobs of FrmHieuChinh's button bar (insurance cards, record-number change, unlock a
    /// stuck examination, ICD change) and the start. Codes start with "Q6".
    /// </summary>
    public class CorrectionScreensTests : IDisposable
    {
        /// <summary>
        /// Holds the text of every message box in the order it was shown. Some tests compare the
        /// whole list, so any extra box fails them.
        /// </summary>
        private readonly List<string> boxes = new List<string>();
        private readonly DateTime dNgay = DateTime.Today;
        /// <summary>
        /// Month and year are not zero-padded: month 3 gives "3", and screens that take a period
        /// get "3/" followed by the year.
        /// </summary>
        private readonly string sThang = DateTime.Today.Month.ToString(), sNam = DateTime.Today.Year.ToString();

        public CorrectionScreensTests()
        {
            Db.Open();
            // Every box is answered "Yes" and its text kept.
            MsgBoxAdv.Show = (text, caption, buttons, icon, def) => { boxes.Add(text); return DialogResult.Yes; };
            // The soba table is keyed by maba rather than mabn, which is why the filter column is
            // switched for that one table.
            foreach (string t in new[] { "dmthebhyt", "bnnoitru", "psdangky", "khambenh", "chungtu", "chidinhcls", "qtdieutri", "soba" })
                Db.Exec("delete from current." + t + " where " + (t == "soba" ? "maba" : "mabn") + " like 'Q6%'");
            // Log texts embed the codes, so entries from earlier runs must go before Log counts
            // are asserted as exact numbers such as 1, 2 or 5.
            Db.Exec("delete from current.nhatky where noidung like '%Q6%'");
            Db.Exec("delete from current.dmbenhnhan where mabn like 'Q6%'");
            Db.Exec("delete from current.dmicd where maicd like 'Q6%'");
            Db.Exec("delete from current.dmcls where macls like 'Q6%'");
            Db.Exec("delete from current.dmdonvihd where madvhd like 'Q6%'");
            Db.MonthRow(dNgay);
            // Q61 and Q62 are the only patients; every other row these tests insert hangs off one
            // of them.
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, gioitinh) values ('Q61', 'NGUYỄN', 'MỘT', 1), ('Q62', 'TRẦN', 'HAI', 0)");
        }

        public void Dispose()
        {
            // MsgBoxAdv.Show is assigned globally, so it is restored here to keep the capturing
            // hook from outliving this class's tests.
            MsgBoxAdv.Show = MessageBox.Show;
        }

        /// <summary>
        /// Calls the named private handler directly with a null sender and empty event args,
        /// instead of clicking the control.
        /// </summary>
        private static void Click(Form f, string handler)
        {
            Invoke(f, handler, null, EventArgs.Empty);
        }

        // Selects the grid rows whose column holds one of the values.
        private static void Select(Form f, string col, params string[] values)
        {
            Janus.Windows.GridEX.GridEX g = (Janus.Windows.GridEX.GridEX)F(f, "dgBenhNhan");
            // Values are compared as text (value + ""), so a null cell becomes "" and numbers
            // match by their printed form. If nothing matches, rows[0] throws and the test fails
            // at this point.
            List<DataGridViewRow> rows = g.Rows.Cast<DataGridViewRow>().Where(r => values.Contains(((DataRowView)r.DataBoundItem)[col] + "")).ToList();
            g.Row = rows[0].Index;    // moving the current row clears the selection, so it goes first
            foreach (DataGridViewRow r in rows) r.Selected = true;
        }

        /// <summary>
        /// Shows the form and pumps pending messages once, so work queued by showing it has run
        /// before the test reads controls.
        /// </summary>
        private static T Show<T>(T f) where T : Form
        {
            f.Show();
            Application.DoEvents();
            return f;
        }

        private static long Log(string like)
        {
            // count(*) comes back as a bigint, hence the cast to long and the 1L comparisons in
            // the tests.
            return (long)Db.Value("select count(*) from current.nhatky where noidung like :p0", like);
        }

        [Fact]
        public void Start_EachButtonBarItemOpensItsScreenInPanel1()
        {
            FrmHieuChinh f = Show(new FrmHieuChinh("Hiệu chỉnh thông tin bệnh nhân", dNgay, "", true, true, true, Environment.UserName, Environment.MachineName,
                "HosReg", false, "", true, sThang, sThang + "/" + sNam, sNam, false));
            Janus.Windows.ButtonBar.ButtonBar bar = (Janus.Windows.ButtonBar.ButtonBar)F(f, "btnBar");
            Panel panel1 = (Panel)F(f, "panel1");
            // Before any button is pressed, panel1 already holds the patient editor.
            Assert.IsType<FrmHieuChinhBN>(panel1.Controls[0]);
            var items = new Dictionary<string, Type> { { "mokhoadangkham", typeof(FrmMoKhoaDangKham) }, { "bhyt", typeof(FrmBHYT) },
                { "thaymaba", typeof(FrmChuyenBA) }, { "thaymaicd", typeof(FrmChuyenICD) }, { "benhnhan", typeof(FrmHieuChinhBN) } };
            foreach (var it in items)
            {
                Janus.Windows.ButtonBar.ButtonBarItem item = bar.Groups["Group1"].Items[it.Key];
                ((Button)typeof(Janus.Windows.ButtonBar.ButtonBarItem).GetField("button", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(item)).PerformClick();
                // Each press replaces the panel's content rather than stacking screens, and
                // pressing "benhnhan" last brings the editor back.
                Assert.Single(panel1.Controls);
                Assert.IsType(it.Value, panel1.Controls[0]);
                Assert.True(panel1.Controls[0].Visible);
            }
            f.Dispose();
        }

        [Fact]
        public void InsuranceCards_DuplicatesListedAndCancelled()
        {
            string sql = "insert into current.dmthebhyt (mabn, mathe, ngaybd, ngaykt) values (:p0, :p1, :p2, :p3)";
            // Q6DUP is held by both patients. Q6OLD belongs only to Q62 and ran out at the end of
            // 2021, so it is the only expired Q6 card.
            Db.Exec(sql, "Q61", "Q6DUP", new DateTime(2020, 1, 1), new DateTime(2030, 12, 31));
            Db.Exec(sql, "Q62", "Q6DUP", new DateTime(2020, 1, 1), new DateTime(2030, 12, 31));
            Db.Exec(sql, "Q62", "Q6OLD", new DateTime(2020, 1, 1), new DateTime(2021, 12, 31));
            FrmBHYT f = Show(new FrmBHYT(dNgay, "q6user", "q6pc", "HosReg"));
            ((CheckBox)F(f, "chkTrung")).Checked = true;      // the filter reloads the list
            DataTable dt = (DataTable)F(f, "dtBenhNhan");
            // The duplicate filter lists both holders of the shared card and leaves out the
            // single-holder card.
            Assert.Equal(2, dt.Select("mathe = 'Q6DUP'").Length);
            Assert.Empty(dt.Select("mathe = 'Q6OLD'"));
            ((CheckBox)F(f, "chkTrung")).Checked = false;
            ((CheckBox)F(f, "ckhHetHan")).Checked = true;     // expired only
            dt = (DataTable)F(f, "dtBenhNhan");
            Assert.Single(dt.Select("mathe like 'Q6%'"));
            Assert.Single(dt.Select("mathe = 'Q6OLD'"));
            Janus.Windows.GridEX.EditControls.CheckedComboBox cboNam = (Janus.Windows.GridEX.EditControls.CheckedComboBox)F(f, "cboNam");
            // The year list offers 2021, the year Q6OLD expired.
            Assert.Contains("2021", ((DataTable)cboNam.DropDownDataSource).Rows.Cast<DataRow>().Select(r => r["nam"] + ""));
            cboNam.CheckedValues = new object[] { "2022" };  // no card ran out in 2022
            Assert.Empty(((DataTable)F(f, "dtBenhNhan")).Select("mathe like 'Q6%'"));
            // Clearing the year filter before unticking "expired" leaves the list unfiltered for
            // the cancellation step.
            cboNam.CheckedValues = null;
            ((CheckBox)F(f, "ckhHetHan")).Checked = false;

            // Every row whose mabn is Q62 is selected, meaning both of that patient's cards.
            Select(f, "mabn", "Q62");
            Click(f, "btnHuy_Click");
            // Only Q61's card survives: both Q62 cards are removed, including the expired one,
            // while the other holder of the duplicate keeps theirs.
            Assert.Equal("Q61Q6DUP", Db.Value("select string_agg(mabn || mathe, ',') from current.dmthebhyt where mabn like 'Q6%'"));
            // Two entries mean the handler writes one log line per cancelled card.
            Assert.Equal(2, Log("Hủy thẻ: Q6% (Q62)"));
            Assert.Empty(((DataTable)F(f, "dtBenhNhan")).Select("mabn = 'Q62'"));  // gone from the list too
            f.Dispose();
        }

        private void Record(string mabn, string makb, string maba, string maicd)
        {
            // Inserts one inpatient record for the current year with the given visit, record
            // number and diagnosis; the secondary diagnosis is left empty.
            Db.Exec("insert into current.bnnoitru (mabn, makb, maba, namkt, namvien, ngaykcb, maicd, maicdp) values (:p0, :p1, :p2, :p3, 1, :p4, :p5, '')",
                mabn, makb, maba, sNam, dNgay, maicd);
        }

        [Fact]
        public void RecordNumber_ChangedEverywhereAndLogged()
        {
            Record("Q61", "Q6KB1", "Q6BA1", "");
            Record("Q62", "Q6KB2", "Q6BA2", "");
            // The examination and treatment rows carry the same record number, so the change can
            // be checked in all three tables.
            Db.Exec("insert into current.khambenh (mabn, makb, maphong, maba) values ('Q61', 'Q6KB1', '101', 'Q6BA1')");
            Db.Exec("insert into current.qtdieutri (mabn, makb, maba) values ('Q61', 'Q6KB1', 'Q6BA1')");
            FrmChuyenBA f = Show(new FrmChuyenBA(dNgay, "q6user", "q6pc", "HosReg", sNam));
            Click(f, "btnThongKe_Click");
            Select(f, "mabn", "Q61");
            // Selecting a row fills the old-number box from that row.
            Assert.Equal("Q6BA1", ((Control)F(f, "txtMaBaCu")).Text);
            ((Control)F(f, "txtMaBaMoi")).Text = "Q6BA9";
            Click(f, "btnChuyen_Click");
            // The new number replaces the old one in bnnoitru, khambenh and qtdieutri alike.
            Assert.Equal("Q6BA9", Db.Value("select maba from current.bnnoitru where mabn = 'Q61'"));
            Assert.Equal("Q6BA9", Db.Value("select maba from current.khambenh where mabn = 'Q61'"));
            Assert.Equal("Q6BA9", Db.Value("select maba from current.qtdieutri where mabn = 'Q61'"));
            Assert.Equal(1L, Log("Bệnh nhân: [Q61][Q6KB1] chuyển mã bệnh án từ [Q6BA1] thành [Q6BA9]"));
            Assert.Equal("Q61", ((Control)F(f, "txtMaBn")).Text);   // the list is reloaded on the patient
            f.Dispose();
        }

        [Fact]
        public void RecordNumber_RefusesEmptyAndExistingNumbers()
        {
            Record("Q61", "Q6KB1", "Q6BA1", "");
            Record("Q62", "Q6KB2", "Q6BA2", "");
            FrmChuyenBA f = Show(new FrmChuyenBA(dNgay, "q6user", "q6pc", "HosReg", sNam));
            Click(f, "btnThongKe_Click");
            Select(f, "mabn", "Q61");
            // The first press runs with the new-number box still empty. The second uses Q62's
            // existing record number.
            Click(f, "btnChuyen_Click");
            ((Control)F(f, "txtMaBaMoi")).Text = "Q6BA2";
            Click(f, "btnChuyen_Click");
            // Exactly these two boxes, in this order, show that neither refused attempt raised a
            // confirmation prompt.
            Assert.Equal(new[] { "Mã bệnh án mới không hợp lệ.", "Mã bệnh án mới đã tồn tại." }, boxes);
            Assert.Equal("Q6BA1", Db.Value("select maba from current.bnnoitru where mabn = 'Q61'"));
            f.Dispose();
        }

        private void Visit(string mabn, string makb, int dakham, string maicd, string maba)
        {
            // Inserts a registration and its examination row for the same visit. dakham sets the
            // examination state, and maba ties the visit to an inpatient record.
            Db.Exec("insert into current.psdangky (mabn, makb, ngaydk, thangkt, maicd, maicdp) values (:p0, :p1, :p2, :p3, :p4, '')", mabn, makb, dNgay, sThang, maicd);
            Db.Exec("insert into current.khambenh (mabn, makb, maphong, dakham, dain, xoa, thangkt, ngaykcb, maicd, maba) values (:p0, :p1, '101', :p2, 0, 0, :p3, :p4, :p5, :p6)",
                mabn, makb, dakham, sThang, dNgay, maicd, maba);
        }

        [Fact]
        public void Unlock_StuckVisitListedAndFixed()
        {
            // State 4 with no diagnosis is the stuck case. Q62 at state 1 with diagnosis J00 must
            // not be listed.
            Visit("Q61", "Q6KB1", 4, "", "");
            Visit("Q62", "Q6KB2", 1, "J00", "");   // not stuck
            Db.Exec("insert into current.dmdonvihd (madvhd, tendvhd, khoa) values ('Q6HD', 'Mở', false), ('Q6HK', 'Khóa', true)");
            FrmMoKhoaDangKham f = Show(new FrmMoKhoaDangKham(dNgay, "q6user", "q6pc", "HosReg", sThang, sThang + "/" + sNam));
            DataTable dv = (DataTable)((Janus.Windows.GridEX.EditControls.CheckedComboBox)F(f, "cboDonVi")).DropDownDataSource;
            Assert.Equal(new[] { "Q6HD" }, dv.Select("madvhd like 'Q6%'").Select(r => r["madvhd"] + ""));   // the locked unit is left out
            // Pressing unlock before anything is listed yields exactly one box and changes
            // nothing.
            Click(f, "btnMoKhoa_Click");
            Assert.Equal("Chưa chọn bệnh nhân cần mở khóa.", boxes.Single());
            Click(f, "btnThongKe_Click");
            DataTable dt = (DataTable)F(f, "dtBenhNhan");
            Assert.Equal(new[] { "Q61" }, dt.Select("mabn like 'Q6%'").Select(r => r["mabn"] + ""));
            Select(f, "mabn", "Q61");
            Click(f, "btnMoKhoa_Click");
            // The examination state goes back to 0. The value arrives as a decimal, hence 0m.
            Assert.Equal(0m, Db.Value("select dakham from current.khambenh where mabn = 'Q61'"));
            Assert.Equal(1L, Log("Bệnh nhân: [Q61][Q6KB1] phòng [101]"));
            // After the reload Q61 no longer qualifies, so it drops out of the list.
            Assert.Empty(((DataTable)F(f, "dtBenhNhan")).Select("mabn like 'Q6%'"));   // reloaded: no longer stuck
            f.Dispose();
        }

        [Fact]
        public void FixSuCo_SetsEachState()
        {
            // Q6XN belongs to store XN, while Q6KB belongs to store KB. Visit Q6E shows that a KB
            // (exam-fee) order alone does not count as a service order.
            Db.Exec("insert into current.dmcls (macls, kho) values ('Q6XN', 'XN'), ('Q6KB', 'KB')");
            Visit("Q61", "Q6A", 4, "", "Q6BA1");     // admitted from this room (its record number) -> 5
            Record("Q61", "Q6A", "Q6BA1", "");
            Visit("Q61", "Q6B", 4, "", "");     // prescription -> 3, diagnosis copied
            Db.Exec("insert into current.chungtu (mabn, makh, maphong, xoa, maicd, kqcdoan) values ('Q61', 'Q6B', '101', 0, 'J06', 'Nhiễm trùng')");
            // This document belongs to visit Q6Z. Its diagnosis must not be copied into Q6B.
            Db.Exec("insert into current.chungtu (mabn, makh, maphong, xoa, maicd, kqcdoan) values ('Q61', 'Q6Z', '101', 0, 'A00', 'Tả')");  // another visit's
            Visit("Q61", "Q6C", 4, "", "");     // service orders -> 2
            Db.Exec("insert into current.chidinhcls (mabn, makb, maphong, macls, xoa) values ('Q61', 'Q6C', '101', 'Q6XN', 0)");
            Visit("Q61", "Q6D", 4, "J00", "");  // diagnosis -> 1
            Visit("Q61", "Q6E", 4, "", "");     // only the exam fee: nothing -> 0
            Db.Exec("insert into current.chidinhcls (mabn, makb, maphong, macls, xoa) values ('Q61', 'Q6E', '101', 'Q6KB', 0)");
            ClsBDmBenhNhan obj = new ClsBDmBenhNhan();
            // FixSuCo is called directly on each of the five visits and must return true each
            // time. The hashtable's noidung, "Q6 " plus the visit, becomes the log text counted
            // below.
            foreach (string kb in new[] { "Q6A", "Q6B", "Q6C", "Q6D", "Q6E" })
                Assert.True(obj.FixSuCo("Q61", kb, "101", new Hashtable { { "taikhoan", "q6" }, { "tenmay", "q6" }, { "module", "q6" }, { "tacvu", "q6" }, { "noidung", "Q6 " + kb } }));
            // Traced per visit (makb, dakham, diagnosis, conclusion): Q6A 5 because its record
            // number has an inpatient record; Q6B 3 with J06 and the conclusion copied from its
            // own document; Q6C 2; Q6D 1 keeping J00; Q6E 0.
            Assert.Equal("Q6A5 Q6B3J06Nhiễm trùng Q6C2 Q6D1J00 Q6E0",
                Db.Value("select string_agg(makb || dakham || coalesce(maicd, '') || coalesce(kqcdoan, ''), ' ' order by makb) from current.khambenh where mabn = 'Q61'"));
            Assert.Equal(5L, Log("Q6 Q6%"));
        }

        [Fact]
        public void Icd_ListedCheckedAndReplaced()
        {
            // Q6X exists in the catalogue but is flagged deleted (xoa 1), so it must be refused
            // like an unknown code.
            Db.Exec("insert into current.dmicd (maicd, tenviet, xoa) values ('Q6A', 'Cũ', 0), ('Q6B', 'Mới', 0), ('Q6X', 'Đã xóa', 1)");
            Visit("Q61", "Q6KB1", 1, "Q6A", "");
            Db.Exec("insert into current.chungtu (mabn, makh, maphong, xoa, maicd) values ('Q61', 'Q6KB1', '101', 0, 'Q6A')");
            Record("Q62", "Q6KB2", "Q6BA2", "Q6A");
            FrmChuyenICD f = Show(new FrmChuyenICD(dNgay, "q6user", "q6pc", "HosReg"));
            ((Control)F(f, "txtMaIcdCu")).Text = "Q6A";
            Click(f, "btnThongKe_Click");
            // By default only outpatient visits are listed, so Q62's inpatient record is absent
            // until mcboLoai is switched.
            Assert.Equal(new[] { "Q61" }, ((DataTable)F(f, "dtBenhNhan")).Rows.Cast<DataRow>().Select(r => r["mabn"] + ""));
            Select(f, "mabn", "Q61");
            // An empty code, an unknown code and a deleted code are each refused with the same
            // message.
            foreach (string code in new[] { "", "Q6Z", "Q6X" })
            {
                ((Control)F(f, "txtMaIcdMoi")).Text = code;
                Click(f, "btnChuyen_Click");
            }
            Assert.Equal(3, boxes.Count(b => b == "Mã ICD mới không có trong danh mục."));
            ((Control)F(f, "txtMaIcdMoi")).Text = "Q6B";
            Click(f, "btnChuyen_Click");
            // The new code lands in psdangky, khambenh and chungtu for the visit.
            Assert.Equal("Q6B Q6B Q6B", Db.Value("select (select maicd from current.psdangky where mabn = 'Q61') || ' ' || (select maicd from current.khambenh where mabn = 'Q61')"
                + " || ' ' || (select maicd from current.chungtu where mabn = 'Q61')"));
            Assert.Equal(1L, Log("Bệnh nhân: [Q61][Q6KB1] đổi mã ICD từ [Q6A] thành [Q6B]"));
            Assert.Empty(((DataTable)F(f, "dtBenhNhan")).Rows);   // reloaded: no visit carries Q6A now
            ((Control)F(f, "txtMaIcdMoi")).Text = "Q6B";
            Click(f, "btnChuyen_Click");
            // After the reload no row is selected, so a further press is refused.
            Assert.Equal("Chưa chọn bệnh nhân.", boxes.Last());

            ((Janus.Windows.GridEX.EditControls.MultiColumnCombo)F(f, "mcboLoai")).Value = "1";   // inpatient records
            Click(f, "btnThongKe_Click");
            Select(f, "mabn", "Q62");
            ((Control)F(f, "txtMaIcdMoi")).Text = "Q6B";
            Click(f, "btnChuyen_Click");
            // With the inpatient type chosen, the replacement is written to bnnoitru.
            Assert.Equal("Q6B", Db.Value("select maicd from current.bnnoitru where mabn = 'Q62'"));
            f.Dispose();
        }
    }
}
