// Editable catalog of one table (add, edit, delete, save), opened as a picker when v_BtnChon is
// set: "Chọn" or a double-click hands back the current row in resultRow.
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using Npgsql;
using NpgsqlTypes;

namespace DanhMucB
{
    public class FrmDanhMuc : Form
    {
        public GridEX dgDanhMuc = new GridEX();
        /// <summary>
        /// Holds the row chosen through chon(); it stays null when the form is closed another way.
        /// </summary>
        public GridEXRow resultRow;
        /// <summary>
        /// Set when building the adapter or filling the grid throws, so the caller can tell the
        /// catalog did not load.
        /// </summary>
        public bool ErrorCode;
        public event EventHandler LinkClicked;
        /// <summary>
        /// The adapter fills the table and later writes every change back in luu().
        /// </summary>
        private readonly NpgsqlDataAdapter da;
        private readonly Button btnChon = new Button { Text = "Chọn", Visible = false };

        /// <summary>
        /// pType must follow the select's column order. pIdColumn must be one of those columns, or
        /// IndexOf gives -1, the array read throws, and the catch sets ErrorCode.
        /// </summary>
        public FrmDanhMuc(string pSchema, string pTable, string pSql, string pDieuKien, string pCaption, string pIdColumn, string pCodeColumn,
            NpgsqlDbType[] pType, int[] pWidth, string[] pHeader, string pSort, NpgsqlConnection pConn)
        {
            Text = pCaption;
            Size = new Size(500, 500);
            StartPosition = FormStartPosition.CenterParent;
            dgDanhMuc.Dock = DockStyle.Fill;
            dgDanhMuc.ColumnAutoResize = true;
            dgDanhMuc.LinkClicked += delegate { if (LinkClicked != null) LinkClicked(this, EventArgs.Empty); };
            dgDanhMuc.DoubleClick += delegate { if (btnChon.Visible) chon(); };
            try
            {
                da = new NpgsqlDataAdapter(pSql, pConn);
                DataTable dt = new DataTable("DanhMuc");
                da.Fill(dt);
                // The grid's changes go back to pSchema.pTable, rows found by pIdColumn; the select's columns come in pType's order.
                string sTable = pSchema + "." + pTable, sCot = "", sGiaTri = "", sSet = "";
                da.InsertCommand = new NpgsqlCommand("", pConn);
                da.UpdateCommand = new NpgsqlCommand("", pConn);
                da.DeleteCommand = new NpgsqlCommand("delete from " + sTable + " where " + pIdColumn + " = :o_id", pConn);
                // The commands are built from the columns. For example, columns ma and ten give
                // "insert into s.t (ma, ten) values (:ma, :ten)" and "set ma = :ma, ten = :ten".
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    string c = dt.Columns[i].ColumnName;
                    sCot += (i == 0 ? "" : ", ") + c;
                    sGiaTri += (i == 0 ? ":" : ", :") + c;
                    sSet += (i == 0 ? "" : ", ") + c + " = :" + c;
                    // Size 0 plus the source column makes the adapter read each parameter from the
                    // row's current value.
                    da.InsertCommand.Parameters.Add(c, pType[i], 0, c);
                    da.UpdateCommand.Parameters.Add(c, pType[i], 0, c);
                }
                da.InsertCommand.CommandText = "insert into " + sTable + " (" + sCot + ") values (" + sGiaTri + ")";
                da.UpdateCommand.CommandText = "update " + sTable + " set " + sSet + " where " + pIdColumn + " = :o_id";
                // o_id reads the Original version, so a row whose id was edited is still updated
                // under its old id.
                da.UpdateCommand.Parameters.Add("o_id", pType[dt.Columns.IndexOf(pIdColumn)], 0, pIdColumn).SourceVersion = DataRowVersion.Original;
                da.DeleteCommand.Parameters.Add("o_id", pType[dt.Columns.IndexOf(pIdColumn)], 0, pIdColumn).SourceVersion = DataRowVersion.Original;
                dgDanhMuc.DataSource = dt;
                // pWidth is indexed like pHeader, so it needs at least as many entries as the
                // headers actually applied.
                for (int i = 0; i < pHeader.Length && i < dgDanhMuc.RootTable.Columns.Count; i++)
                {
                    dgDanhMuc.RootTable.Columns[i].Caption = pHeader[i];
                    dgDanhMuc.RootTable.Columns[i].Width = pWidth[i];
                }
            }
            catch (Exception ex)
            {
                ErrorCode = true;
                LibraryApp.MsgBoxAdv.Error(ex.Message);
            }
            FlowLayoutPanel palNut = new FlowLayoutPanel { Dock = DockStyle.Bottom, AutoSize = true };
            Button btnThem = new Button { Text = "Thêm" }, btnXoa = new Button { Text = "Xóa" }, btnLuu = new Button { Text = "Lưu" }, btnDong = new Button { Text = "Đóng" };
            // The new row is appended to the table, then made the grid's current row as the last
            // record.
            btnThem.Click += delegate { DataTable t = bang(); if (t != null) { t.Rows.Add(t.NewRow()); dgDanhMuc.Row = dgDanhMuc.RecordCount - 1; } };
            // Delete only marks an existing row; the database row goes away at the next save
            // through DeleteCommand.
            btnXoa.Click += delegate { GridEXRow r = dgDanhMuc.GetRow(); if (r != null && LibraryApp.MsgBoxAdv.Confirm("Xóa dòng đang chọn?")) ((DataRowView)r.DataRow).Row.Delete(); };
            btnLuu.Click += delegate { luu(); };
            btnChon.Click += delegate { chon(); };
            btnDong.Click += delegate { Close(); };
            palNut.Controls.AddRange(new Control[] { btnThem, btnXoa, btnLuu, btnChon, btnDong });
            Controls.Add(dgDanhMuc);
            Controls.Add(palNut);
        }

        // True: the columns share the grid's width.
        public bool MakeEqualColumn
        {
            set { dgDanhMuc.ColumnAutoResize = value; }
        }

        public bool v_BtnChon
        {
            // The same flag also decides whether a double-click picks the row.
            set { btnChon.Visible = value; }
        }

        private DataTable bang()
        {
            return dgDanhMuc.DataSource as DataTable;
        }

        private void luu()
        {
            try
            {
                // This commits the grid's pending cell edit into the DataTable first; without it,
                // da.Update would miss the row being edited.
                dgDanhMuc.UpdateData();
                // bang() is null when loading failed, so the adapter is never used on an empty
                // form.
                if (bang() != null) da.Update(bang());
                LibraryApp.MsgBoxAdv.Information("Đã lưu.");
            }
            catch (Exception ex)
            {
                LibraryApp.MsgBoxAdv.Error(ex.Message);
            }
        }

        private void chon()
        {
            resultRow = dgDanhMuc.GetRow();
            // With no current row the form stays open.
            if (resultRow != null) Close();
        }
    }
}
