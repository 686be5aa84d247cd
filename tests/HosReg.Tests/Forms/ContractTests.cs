/*
 * Drives the contract health-check form FrmKSKHopDong through the Reflect helpers and checks what
 * ClsKSKHopDong saves in pskhamkskhd. The constructor removes every Q7 row and then seeds a
 * department, four staff (Q74 inactive) and two contract units, Q7A open and Q7B settled.
 * MsgBoxAdv.Show is replaced so that confirmation boxes record their text and return the answer
 * field; Dispose restores MessageBox.Show and closes the form. Helpers read grid columns through
 * each row's bound DataRowView and select rows as a user would before a handler runs.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using LibraryApp;
using LORDELIX.HospitalLib.Forms;
using Xunit;
using static HosReg.Tests.Forms.Reflect;

namespace HosReg.Tests.Forms
{
    /// <summary>
    /// The contract health-check window FrmKSKHopDong ("HosReg.exe ksk") with
    /// ClsKSKHopDong on the shared connection. Codes start with "Q7".
    /// </summary>
    public class ContractTests : IDisposable
    {
        /// <summary>
        /// Every message box text shown during a test is collected here in order, so a test can
        /// assert exactly which boxes appeared.
        /// </summary>
        private readonly List<string> boxes = new List<string>();
        /// <summary>
        /// Every box returns this value; it defaults to Yes, and a test sets it before opening the
        /// form to take the other branch.
        /// </summary>
        private DialogResult answer = DialogResult.Yes;
        private FrmKSKHopDong f;

        public ContractTests()
        {
            Db.Open();
            MsgBoxAdv.Show = (text, caption, buttons, icon, def) => { boxes.Add(text); return answer; };
            // Rows under the Q7 codes are removed from all six tables before seeding, so each test
            // starts from the same contracts and staff.
            Db.Exec("delete from current.pskhamkskhd where madvhd like 'Q7%' or manv like 'Q7%'");
            Db.Exec("delete from current.psdangky where mabn like 'Q7%'");
            Db.Exec("delete from current.dmbenhnhan where mabn like 'Q7%'");
            Db.Exec("delete from current.dmdonvihd where madvhd like 'Q7%'");
            Db.Exec("delete from current.dmnhanvien where manv like 'Q7%'");
            Db.Exec("delete from current.dmdonvi where madv like 'Q7%'");
            Db.Exec("insert into current.dmdonvi (madv, tendv, xoa) values ('Q7K', 'Khoa Q7', 0)");
            Db.Exec("insert into current.dmnhanvien (manv, holot, ten, trangthai, madv) values ('Q71', 'Nguyễn', 'Một', 1, 'Q7K'), ('Q72', 'Trần', 'Hai', 1, 'Q7K'), ('Q73', 'Lê', 'Ba', 1, 'Q7K'), ('Q74', 'Phạm', 'Bốn', 0, 'Q7K')");
            Db.Exec("insert into current.dmdonvihd (madvhd, tendvhd, khoa) values ('Q7A', 'Công ty Q7A', false), ('Q7B', 'Công ty Q7B', true)");
        }

        public void Dispose()
        {
            // The form is null in tests that never open it, such as the direct Luu test.
            if (f != null && !f.IsDisposed) f.Dispose();
            MsgBoxAdv.Show = MessageBox.Show;
        }

        // Presses a button: btnClick routes by the sender's Name.
        private void Press(string button)
        {
            Invoke(f, "btnClick", F(f, button), EventArgs.Empty);
        }

        private GridEX Grid(string name)
        {
            return (GridEX)F(f, name);
        }

        private static List<string> Col(GridEX g, string col)
        {
            // Appending an empty string turns DBNull and numeric cells into comparable strings.
            return g.Rows.Cast<DataGridViewRow>().Select(r => ((DataRowView)r.DataBoundItem)[col] + "").ToList();
        }

        // Makes the row whose column holds the first value current and selects the rows of all values.
        private static void Select(GridEX g, string col, params string[] values)
        {
            List<DataGridViewRow> rows = g.Rows.Cast<DataGridViewRow>().Where(r => values.Contains(((DataRowView)r.DataBoundItem)[col] + "")).ToList();
            // Setting g.Row makes the first match current before the rows are marked selected,
            // since handlers can read both.
            g.Row = rows[0].Index;
            foreach (DataGridViewRow r in rows) r.Selected = true;
        }

        private void Open()
        {
            f = new FrmKSKHopDong();
            f.Show();
            // DoEvents lets the form's load and bind events run, so the grids are filled before
            // the test reads them.
            Application.DoEvents();
        }

        private List<string> Saved(string madvhd)
        {
            List<string> l = new List<string>();
            // Results are ordered by manv, so saved lists compare in a stable order.
            Npgsql.NpgsqlCommand cmd = new Npgsql.NpgsqlCommand("select manv from current.pskhamkskhd where madvhd = :p0 order by manv", Db.Open());
            cmd.Parameters.AddWithValue("p0", madvhd);
            using (Npgsql.NpgsqlDataReader r = cmd.ExecuteReader()) while (r.Read()) l.Add(r.GetString(0));
            return l;
        }

        [Fact]
        public void AssignStaffSaveSettleAndReopen()
        {
            Open();
            Assert.DoesNotContain("Q74", Col(Grid("dgNhanVien"), "manv"));   // inactive staff are not offered
            Select(Grid("dgHopDong"), "madvhd", "Q7A");
            // Choosing a contract copies its code into txtMaHd, and btnCapNhat then starts
            // editing.
            Assert.Equal("Q7A", ((Control)F(f, "txtMaHd")).Text);
            Press("btnCapNhat");
            Select(Grid("dgNhanVien"), "manv", "Q71", "Q72");
            // Q71 and Q72 are added with the arrow button and Q73 by double-click, and then Q72 is
            // moved back, so Q71 and Q73 are saved.
            Press("btnRight");
            Select(Grid("dgNhanVien"), "manv", "Q73");
            Invoke(f, "dgNhanVien_DoubleClick", null, EventArgs.Empty);
            Select(Grid("dgNhanVienThamGia"), "manv", "Q72");
            Press("btnLeft");
            Press("btnLuu");
            Assert.Equal(new[] { "Q71", "Q73" }, Saved("Q7A"));
            // After saving, btnCapNhat is shown again for the next edit.
            Assert.True(((Control)F(f, "btnCapNhat")).Visible);

            // Settle: the contract leaves the open list and shows in the settled one.
            Select(Grid("dgHopDong"), "madvhd", "Q7A");
            // Settling asks one confirmation, checked by Single, and on Yes sets khoa true and
            // moves the contract to the settled tab at index 1.
            Invoke(f, "dgHopDong_LinkClicked", null, null);
            Assert.Equal("Bạn muốn thanh lý hợp đồng?", boxes.Single());
            Assert.Equal(true, Db.Value("select khoa from current.dmdonvihd where madvhd = 'Q7A'"));
            Assert.DoesNotContain("Q7A", Col(Grid("dgHopDong"), "madvhd"));
            ((Janus.Windows.UI.Tab.UITab)F(f, "tabHopDong")).SelectedIndex = 1;
            Assert.Contains("Q7A", Col(Grid("dgHopDongThanhLy"), "madvhd"));

            // Reopen from the settled list.
            Select(Grid("dgHopDongThanhLy"), "madvhd", "Q7A");
            // Reopening from the settled list sets khoa back to false and takes the contract off
            // that list.
            Invoke(f, "dgHopDongThanhLy_LinkClicked", null, null);
            Assert.Equal(false, Db.Value("select khoa from current.dmdonvihd where madvhd = 'Q7A'"));
            Assert.DoesNotContain("Q7A", Col(Grid("dgHopDongThanhLy"), "madvhd"));
        }

        [Fact]
        public void UpdateWithNoContractChosenIsRefused()
        {
            Open();
            Invoke(f, "Rong");
            Press("btnCapNhat");
            // With no contract chosen, the move buttons stay disabled and btnCapNhat stays
            // visible.
            Assert.False(((Control)F(f, "btnRight")).Enabled);
            Assert.True(((Control)F(f, "btnCapNhat")).Visible);
            Press("btnRight");   // does nothing, throws nothing
        }

        [Fact]
        public void CancelDropsUnsavedChanges()
        {
            Db.Exec("insert into current.pskhamkskhd (madvhd, manv) values ('Q7A', 'Q71')");
            Open();
            Select(Grid("dgHopDong"), "madvhd", "Q7A");
            Press("btnCapNhat");
            // Moving everyone out empties only the grid; btnBoQua reloads the saved participant
            // and nothing reaches the table.
            Press("btnLeftAll");
            Assert.Empty(Col(Grid("dgNhanVienThamGia"), "manv"));
            Press("btnBoQua");
            Assert.Equal(new[] { "Q71" }, Col(Grid("dgNhanVienThamGia"), "manv"));
            Assert.Equal(new[] { "Q71" }, Saved("Q7A"));
        }

        [Fact]
        public void AddingStaffAlreadyTakingPartAddsNoSecondRow()
        {
            Db.Exec("insert into current.pskhamkskhd (madvhd, manv) values ('Q7A', 'Q71')");
            Open();
            Select(Grid("dgHopDong"), "madvhd", "Q7A");
            Press("btnCapNhat");
            // Adding all twice keeps one row per staff member, and inactive Q74 never appears
            // among them.
            Press("btnRightAll");
            Press("btnRightAll");
            List<string> l = Col(Grid("dgNhanVienThamGia"), "manv");
            Assert.Equal(l.Distinct().Count(), l.Count);
            Assert.Equal(new[] { "Q71", "Q72", "Q73" }, l.Where(m => m.StartsWith("Q7")));
        }

        [Fact]
        public void SettleAnsweredNoLeavesTheContractOpen()
        {
            // Answering No leaves khoa false and keeps the contract in the open list.
            answer = DialogResult.No;
            Open();
            Select(Grid("dgHopDong"), "madvhd", "Q7A");
            Invoke(f, "dgHopDong_LinkClicked", null, null);
            Assert.Equal(false, Db.Value("select khoa from current.dmdonvihd where madvhd = 'Q7A'"));
            Assert.Contains("Q7A", Col(Grid("dgHopDong"), "madvhd"));
        }

        [Fact]
        public void SettledTabOffersNoUpdate()
        {
            Open();
            ((Janus.Windows.UI.Tab.UITab)F(f, "tabHopDong")).SelectedIndex = 1;
            // On the settled tab, updating is disabled, and Q7B, seeded as settled, is listed
            // there.
            Assert.False(((Control)F(f, "btnCapNhat")).Enabled);
            Assert.Contains("Q7B", Col(Grid("dgHopDongThanhLy"), "madvhd"));
        }

        [Fact]
        public void PatientsTabListsTheContractsPatients()
        {
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten) values ('Q7P', 'NGUYỄN', 'KHÁM')");
            Db.Exec("insert into current.psdangky (mabn, madvhd) values ('Q7P', 'Q7A')");
            Open();
            Select(Grid("dgHopDong"), "madvhd", "Q7A");
            ((Janus.Windows.UI.Tab.UITab)F(f, "tabThongTin")).SelectedIndex = 1;
            Assert.Equal(new[] { "Q7P" }, Col(Grid("dgBenhNhan"), "mabn"));
        }

        [Fact]
        public void LuuReplacesTheRowsAndAFailureKeepsThem()
        {
            Db.Exec("insert into current.pskhamkskhd (madvhd, manv) values ('Q7A', 'Q74')");
            ClsKSKHopDong objKsk = new ClsKSKHopDong(ClsConnection.conn);
            DataTable dt = new DataTable();
            dt.Columns.Add("manv");
            dt.Rows.Add("Q71");
            // Luu replaces the unit's existing participants, so the earlier Q74 row is gone and
            // only Q71 remains.
            Assert.True(objKsk.Luu("Q7A", dt));
            Assert.Equal(new[] { "Q71" }, Saved("Q7A"));
            // A table without a manv column makes Luu throw, and the previously saved Q71 row
            // survives, so a failed replace keeps the old rows.
            Assert.ThrowsAny<Exception>(() => objKsk.Luu("Q7A", new DataTable { Columns = { "ma" }, Rows = { { "Q72" } } }));
            Assert.Equal(new[] { "Q71" }, Saved("Q7A"));
        }
    }
}
