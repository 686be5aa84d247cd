/*
 * Lists rows from `objKsk.GetHopDong(0)` on the first tab and `GetHopDong(1)` on the second, and
 * binds `dtNhanVien` to the left grid. Selecting a row copies its `madvhd` and `tendvhd` into
 * `txtMaHd` and `txtTenDv`. Changing `txtMaHd` reloads `dtNhanVienTG` into `dgNhanVienThamGia`, so
 * the selected code drives everything shown on the right. In Edit mode the arrow buttons and
 * double-clicks copy rows into or remove rows from `dtNhanVienTG` in memory. `btnLuu` passes the
 * code and that table to `objKsk.Luu`, and `btnBoQua` discards the changes by reloading.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Janus.Windows.UI.Tab;
using LibraryApp;

namespace LORDELIX.HospitalLib.Forms
{
    public partial class FrmKSKHopDong : Form
    {
        #region public
        #region khai bao
        private System.Data.DataTable dtNhanVien;
        /// <summary>
        /// Working table for the current `txtMaHd`, bound to `dgNhanVienThamGia` so adds and
        /// removes show at once. Each `loadNhanVienTG` call replaces it, which drops any unsaved
        /// edits.
        /// </summary>
        private System.Data.DataTable dtNhanVienTG;
        private System.Data.DataTable dtBenhNhan;
        /// <summary>
        /// Every data read and write in this form goes through this one instance and the connection
        /// it was built with.
        /// </summary>
        ClsKSKHopDong objKsk = new ClsKSKHopDong(ClsConnection.conn);
        enum StatusEnum { Xem, Edit }
        #endregion
        #region code

        public FrmKSKHopDong()
        {
            InitializeComponent();
        }

        StatusEnum status;
        /// <summary>
        /// Assigning this reconfigures the controls. In Edit, `tabHopDong` and `dgHopDong` are
        /// disabled so the selected code cannot change mid-edit, and `pagBenhNhan` is disabled
        /// after switching to `pagNhanVien`. Where a button's visibility is set twice, the last
        /// assignment wins: Xem ends with `btnCapNhat` and `btnDong` shown, Edit with both hidden.
        /// </summary>
        StatusEnum statusForm
        {
            get { return status; }
            set
            {
                status = value;
                if (status == StatusEnum.Xem)
                {
                    tabHopDong.Enabled = true;
                    tabThongTin.Enabled = true;
                    dgHopDong.Enabled = true;
                    btnRight.Enabled = false;
                    btnRightAll.Enabled = false;
                    btnLeft.Enabled = false;
                    btnLeftAll.Enabled = false;
                    btnCapNhat.Visible = false;
                    btnDong.Visible = false;

                    btnCapNhat.Visible = true;
                    btnDong.Visible = true;

                    pagBenhNhan.Enabled = true;
                }
                else if (status == StatusEnum.Edit)
                {
                    tabHopDong.Enabled = false;
                    dgHopDong.Enabled = false;
                    btnRight.Enabled = true;
                    btnRightAll.Enabled = true;
                    // The left arrows start enabled only if participants exist.
                    // `dgNhanVienThamGia_RowCountChanged` keeps them in sync afterwards.
                    btnLeft.Enabled = dgNhanVienThamGia.RowCount > 0;
                    btnLeftAll.Enabled = dgNhanVienThamGia.RowCount > 0;
                    btnCapNhat.Visible = true;
                    btnDong.Visible = true;
                    btnCapNhat.Visible = false;
                    btnDong.Visible = false;
                    tabThongTin.SelectedTab = pagNhanVien;
                    pagBenhNhan.Enabled = false;
                }
            }
        }

        /// <summary>
        /// `statusForm` is set before any data loads, so the arrows are disabled before grids fill.
        /// Any exception from loading is reported as full text instead of closing the form.
        /// </summary>
        private void FrmKSKHopDong_Load(object sender, EventArgs e)
        {

            try
            {
                statusForm = StatusEnum.Xem;
                loadHopDong();

                dtNhanVien = objKsk.GetNhanVien();
                dgNhanVien.DataSource = dtNhanVien;
            }
            catch (Exception ex)
            {

                MsgBoxAdv.Error(ex.ToString());
            }
        }

        /// <summary>
        /// Loads the list for flag 0. When it is empty, `Rong` clears the selected code and the
        /// participant grid, so no stale code from an earlier selection remains.
        /// </summary>
        private void loadHopDong()
        {
            dgHopDong.DataSource = null;
            dgHopDong.DataSource = objKsk.GetHopDong(0);
            if (dgHopDong.RowCount == 0) Rong();
        }

        /// <summary>
        /// Dispatches by reading each sender's `Name` through reflection. A sender whose name
        /// matches no case does nothing.
        /// </summary>
        private void btnClick(object sender, EventArgs e)
        {
            switch (((sender.GetType().GetProperty("Name")).GetValue(sender, null) ?? "").ToString())
            {
                case "btnRight":
                    addNhanVien();
                    break;
                case "btnRightAll":
                    addAllNhanVien();
                    break;
                case "btnLeft":
                    delNhanVien();
                    break;
                case "btnLeftAll":
                    delAllNhanVien();
                    break;
                case "btnCapNhat":
                    // Edit mode is entered only when a code is selected, because saving and
                    // loading both key on `txtMaHd`.
                    if (txtMaHd.Text.Trim() != "") statusForm = StatusEnum.Edit;
                    break;
                case "btnLuu":
                    // The form stays in Edit when `Luu` returns false, so the user can retry or
                    // press Bỏ qua.
                    if (objKsk.Luu(txtMaHd.Text.Trim(), dtNhanVienTG))
                        statusForm = StatusEnum.Xem;
                    break;
                case "btnBoQua":
                    statusForm = StatusEnum.Xem;
                    // Reloading replaces `dtNhanVienTG` from storage, discarding in-memory adds
                    // and removes.
                    loadNhanVienTG();
                    break;
                case "btnDong":
                    Dispose(true);
                    this.Close();
                    break;
            }
        }
        /// <summary>
        /// Takes the rows `dgNhanVien` currently shows, after filtering, and copies those not yet
        /// present. For example, 10 source rows filtered to 3 visible adds at most 3. Rows are
        /// copied positionally via `ItemArray`, so both tables need the same column order. Column 0
        /// is treated as `manv`.
        /// </summary>
        private void addAllNhanVien()
        {
            System.Data.DataTable dt = ConvertGridEXRow(dgNhanVien, (System.Data.DataTable)dgNhanVien.DataSource);
            int i = 0;
            int iCnt = dt.Rows.Count;
            if (iCnt > 0)
            {
                System.Data.DataRow dr;
                System.Data.DataRow[] dtrow = new System.Data.DataRow[iCnt];
                i = 0;
                foreach (System.Data.DataRow drs in dt.Rows)
                {
                    dr = drs;
                    dtrow[i] = dr;
                    i++;
                }
                for (i = 0; i < iCnt; i++)
                {
                    // Single quotes are doubled for the `Select` expression, so an id of `O'Ha` is
                    // matched as `'O''Ha'`. A match means the row is already present and is
                    // skipped, which keeps duplicates out.
                    if (dtNhanVienTG.Select("manv = '" + dtrow[i].ItemArray[0].ToString().Replace("'", "''") + "'").GetLength(0) == 0)
                    {
                        dtNhanVienTG.Rows.Add(dtrow[i].ItemArray);
                        dtNhanVienTG.AcceptChanges();
                    }
                }
            }
        }
        /// <summary>
        /// Copies only the selected rows, and only when the current row is a data record rather
        /// than a group header. It uses the same duplicate check on column 0 as `addAllNhanVien`.
        /// </summary>
        private void addNhanVien()
        {
            if (dgNhanVien.RowCount > 0)
            {
                if (dgNhanVien.GetRow().RowType == Janus.Windows.GridEX.RowType.Record)
                {
                    int i = 0;
                    int iCount = dgNhanVien.SelectedItems.Count;
                    if (iCount > 0)
                    {
                        System.Data.DataRow drRow;
                        System.Data.DataRow[] dtrows = new System.Data.DataRow[iCount];
                        foreach (Janus.Windows.GridEX.GridEXSelectedItem items in dgNhanVien.SelectedItems)
                        {
                            drRow = ((System.Data.DataRowView)items.GetRow().DataRow).Row;
                            dtrows[i] = drRow;
                            i++;
                        }
                        i = 0;
                        for (i = 0; i < iCount; i++)
                        {
                            if (dtNhanVienTG.Select("manv = '" + dtrows[i].ItemArray[0].ToString().Replace("'", "''") + "'").GetLength(0) == 0)
                            {
                                dtNhanVienTG.Rows.Add(dtrows[i].ItemArray);
                                dtNhanVienTG.AcceptChanges();
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Selected rows are gathered into an array first, so the loop over `SelectedItems`
        /// finishes before any row leaves the bound table.
        /// </summary>
        private void delNhanVien()
        {
            int i = 0;
            int iCount = dgNhanVienThamGia.SelectedItems.Count;
            if (iCount > 0)
            {
                System.Data.DataRow drRow;
                System.Data.DataRow[] dtrows = new System.Data.DataRow[iCount];
                foreach (Janus.Windows.GridEX.GridEXSelectedItem items in dgNhanVienThamGia.SelectedItems)
                {
                    drRow = ((System.Data.DataRowView)items.GetRow().DataRow).Row;
                    dtrows[i] = drRow;
                    i++;
                }

                i = 0;
                for (i = 0; i < iCount; i++)
                {
                    dtNhanVienTG.Rows.Remove(dtrows[i]);
                    dtNhanVienTG.AcceptChanges();
                }
            }
        }
        private void delAllNhanVien()
        {
            // Empties the working table. The resulting row-count change disables the left arrows.
            dtNhanVienTG.Clear();
        }

        /// <summary>
        /// Shared by both list grids and reads whichever grid the active tab shows. Writing
        /// `txtMaHd` fires `txtMaHd_TextChanged`, which reloads participants. A blank `madvhd` or a
        /// non-record row clears the selection instead.
        /// </summary>
        private void dgSelectionChanged(object sender, EventArgs e)
        {
            if (tabHopDong.SelectedIndex == 0)
            {
                if (dgHopDong.RowCount > 0 && dgHopDong.GetRow().RowType == Janus.Windows.GridEX.RowType.Record)
                {
                    if (((dgHopDong.GetValue("madvhd")) ?? "").ToString() != "")
                    {
                        txtMaHd.Text = ((dgHopDong.GetValue("madvhd")) ?? "").ToString();
                        txtTenDv.Text = ((dgHopDong.GetValue("tendvhd")) ?? "").ToString();
                    }
                    else Rong();
                }
                else Rong();
            }
            else
            {
                if (dgHopDongThanhLy.RowCount > 0 && dgHopDongThanhLy.GetRow().RowType == Janus.Windows.GridEX.RowType.Record)
                {
                    if (((dgHopDongThanhLy.GetValue("madvhd")) ?? "").ToString() != "")
                    {
                        txtMaHd.Text = ((dgHopDongThanhLy.GetValue("madvhd")) ?? "").ToString();
                        txtTenDv.Text = ((dgHopDongThanhLy.GetValue("tendvhd")) ?? "").ToString();
                    }
                    else Rong();
                }
                else Rong();
            }
        }
        private void txtMaHd_TextChanged(object sender, EventArgs e)
        {
            // Whitespace-only codes count as empty, so the participant grid is unbound rather than
            // queried.
            if (txtMaHd.Text.Trim() != "")
                loadNhanVienTG();
            else
                dgNhanVienThamGia.DataSource = null;
        }
        private void loadNhanVienTG()
        {
            dgNhanVienThamGia.DataSource = null;
            dtNhanVienTG = objKsk.GetNhanVienThamGia(txtMaHd.Text.Trim());
            dgNhanVienThamGia.DataSource = dtNhanVienTG;
        }
        private void loadBenhNhan()
        {
            dgBenhNhan.DataSource = null;
            dtBenhNhan = objKsk.GetBenhNhan(txtMaHd.Text.Trim());
            dgBenhNhan.DataSource = dtBenhNhan;
        }

        /// <summary>
        /// Reads the `status` field directly. Both left arrows are usable only in Edit with at
        /// least one participant row.
        /// </summary>
        private void dgNhanVienThamGia_RowCountChanged(object sender, EventArgs e)
        {
            btnLeft.Enabled = (status == StatusEnum.Edit && dgNhanVienThamGia.RowCount > 0);
            btnLeftAll.Enabled = (status == StatusEnum.Edit && dgNhanVienThamGia.RowCount > 0);
        }

        /// <summary>
        /// Each tab switch reloads that tab's list. `btnCapNhat` is disabled on tab 1, so rows
        /// listed there cannot enter Edit mode.
        /// </summary>
        private void tabHopDong_SelectedTabChanged(object sender, TabEventArgs e)
        {
            if (tabHopDong.SelectedIndex == 1)
            {
                btnCapNhat.Enabled = false;
                loadHopDongThanhLy();
            }
            else
            {
                btnCapNhat.Enabled = true;
                loadHopDong();
            }
        }
        private void loadHopDongThanhLy()
        {
            dgHopDongThanhLy.DataSource = null;
            // Flag 1 here versus 0 in `loadHopDong` is the only difference between the two lists.
            dgHopDongThanhLy.DataSource = objKsk.GetHopDong(1);
            if (dgHopDongThanhLy.RowCount == 0) Rong();
        }

        /// <summary>
        /// The code passed to `ThanhLy` comes from `txtMaHd`, which `dgSelectionChanged` filled
        /// from the current row. The call uses flag 1, and the list refreshes only on success.
        /// </summary>
        private void dgHopDong_LinkClicked(object sender, Janus.Windows.GridEX.ColumnActionEventArgs e)
        {
            if (dgHopDong.GetRow().RowType == Janus.Windows.GridEX.RowType.Record)
            {
                if (((dgHopDong.GetValue("madvhd")) ?? "").ToString() != "")
                {
                    if (MsgBoxAdv.Confirm("Bạn muốn thanh lý hợp đồng?", false))
                    {
                        if (objKsk.ThanhLy(txtMaHd.Text.Trim(), 1))
                            loadHopDong();
                    }
                }
            }
        }

        private void dgHopDongThanhLy_LinkClicked(object sender, Janus.Windows.GridEX.ColumnActionEventArgs e)
        {
            if (dgHopDongThanhLy.GetRow().RowType == Janus.Windows.GridEX.RowType.Record)
            {
                if (((dgHopDongThanhLy.GetValue("madvhd")) ?? "").ToString() != "")
                {
                    if (MsgBoxAdv.Confirm("Bạn muốn hủy thanh lý hợp đồng?", false))
                    {
                        // Flag 0 reverses the `dgHopDong_LinkClicked` action, then this list is
                        // refreshed.
                        if (objKsk.ThanhLy(txtMaHd.Text.Trim(), 0))
                            loadHopDongThanhLy();
                    }
                }
            }
        }

        private void dgHopDong_RowCountChanged(object sender, EventArgs e)
        {
            if (dgHopDong.RowCount == 0)
            {
                Rong();
            }
        }
        /// <summary>
        /// Clearing `txtMaHd` also fires its `TextChanged` handler, which unbinds the participant
        /// grid again.
        /// </summary>
        private void Rong()
        {
            txtMaHd.Text = "";
            txtTenDv.Text = "";
            dgNhanVienThamGia.DataSource = null;
        }

        private void dgHopDongThanhLy_RowCountChanged(object sender, EventArgs e)
        {
            if (dgHopDongThanhLy.RowCount == 0)
            {
                Rong();
            }
        }
        /// <summary>
        /// Returns a table with `dataSource`'s schema holding the grid's data rows in display
        /// order. Zero records gives an empty clone. Records present but no rows from `GetDataRows`
        /// returns a full copy of `dataSource`. The caller's table is never modified.
        /// </summary>
        public System.Data.DataTable ConvertGridEXRow(Janus.Windows.GridEX.GridEX dg, System.Data.DataTable dataSource)
        {
            System.Data.DataTable dt = dataSource.Copy();
            Janus.Windows.GridEX.GridEXRow[] gr;
            gr = dg.GetDataRows();
            if (dg.RecordCount > 0)
            {
                if (gr.GetLength(0) > 0)
                {
                    dt.Clear();
                    dt = dataSource.Clone();
                    foreach (Janus.Windows.GridEX.GridEXRow row in gr)
                    {
                        System.Data.DataRow dr = dt.NewRow();
                        dr.ItemArray = ((System.Data.DataRowView)row.DataRow).Row.ItemArray;
                        dt.Rows.Add(dr);
                    }
                }
            }
            else
            {
                dt.Clear();
                dt = (System.Data.DataTable)dataSource.Clone();
            }
            return dt;
        }

        private void dgNhanVien_MouseClick(object sender, MouseEventArgs e)
        {
            // A right-click on a non-empty grid opens the group menu at the screen cursor
            // position.
            if (e.Button == MouseButtons.Right)
                if (dgNhanVien.RowCount > 0)
                    ClsKSKHopDong.showGroupMenu(MousePosition.X, MousePosition.Y, dgNhanVien);
        }

        private void dgNhanVien_DoubleClick(object sender, EventArgs e)
        {
            // Double-click adds employees only in Edit, matching the arrow buttons' state.
            if (statusForm == StatusEnum.Edit)
                addNhanVien();
        }

        private void dgNhanVienThamGia_DoubleClick(object sender, EventArgs e)
        {
            if (statusForm == StatusEnum.Edit)
                delNhanVien();
        }

        /// <summary>
        /// Index 1 loads the `GetBenhNhan` rows for the current code. Any other tab reloads
        /// participants, which discards unsaved edits.
        /// </summary>
        private void tabThongTin_SelectedTabChanged(object sender, TabEventArgs e)
        {
            if (tabThongTin.SelectedIndex == 1)
            {
                loadBenhNhan();
            }
            else
            {
                loadNhanVienTG();
            }
        }
        #endregion
        #endregion
    }
}
