// Catalog picker: lists the rows of a query, filters them by the search fields the caller adds,
// and hands back the row picked (double-click, Enter or "Chọn"); resultRow stays null otherwise.
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using Janus.Windows.GridEX;
using Npgsql;

namespace DanhMucB
{
    public class FrmFind : Form
    {
        public GridEX dgDanhMuc = new GridEX();
        public GridEXRow resultRow;
        /// <summary>
        /// Filled once in the constructor; the grid shows its DefaultView, so the search filter
        /// narrows the list without querying again.
        /// </summary>
        private readonly DataTable dt = new DataTable();
        private readonly FlowLayoutPanel palTim = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };

        public FrmFind(Janus.Windows.Common.VisualStyle pStyle, string pSql, string pCaption, string[] pHeader, NpgsqlConnection pConn, params NpgsqlParameter[] pParams)
        {
            Text = pCaption;
            Size = new Size(700, 500);
            StartPosition = FormStartPosition.CenterParent;
            KeyPreview = true;
            NpgsqlDataAdapter da = new NpgsqlDataAdapter(pSql, pConn);
            da.SelectCommand.Parameters.AddRange(pParams);
            da.Fill(dt);
            dgDanhMuc.Dock = DockStyle.Fill;
            dgDanhMuc.ColumnAutoResize = true;
            dgDanhMuc.AllowEdit = InheritableBoolean.False;
            dgDanhMuc.DataSource = dt.DefaultView;
            // Captions go to the columns in query order and stop at whichever of headers or
            // columns runs out first.
            for (int i = 0; i < pHeader.Length && i < dgDanhMuc.RootTable.Columns.Count; i++)
                dgDanhMuc.RootTable.Columns[i].Caption = pHeader[i];
            dgDanhMuc.DoubleClick += delegate { chon(); };
            Button btnChon = new Button { Text = "Chọn", Dock = DockStyle.Bottom };
            btnChon.Click += delegate { chon(); };
            // Docked controls are laid out starting from the last one added, so the grid, added
            // first, fills the space the search panel and button leave.
            Controls.Add(dgDanhMuc);
            Controls.Add(palTim);
            Controls.Add(btnChon);
            // KeyPreview lets the form see Enter before the grid does, and Handled keeps the grid
            // from acting on it too; Escape closes with resultRow still null.
            KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.Handled = true; chon(); } else if (e.KeyCode == Keys.Escape) Close(); };
        }

        // A search box on pColumn: the list keeps the rows whose value contains the text typed.
        public void AddRowCondition(string pColumn, string pCaption)
        {
            // The box's Name carries the column, which timKiem reads back into the filter.
            TextBox txt = new TextBox { Name = pColumn, Width = 150 };
            txt.TextChanged += delegate { timKiem(); };
            palTim.Controls.Add(new Label { Text = pCaption, AutoSize = true, Margin = new Padding(3, 6, 0, 0) });
            palTim.Controls.Add(txt);
        }

        private void timKiem()
        {
            string s = "";
            foreach (Control c in palTim.Controls)
                if (c is TextBox && c.Text.Trim() != "")
                    s += (s == "" ? "" : " and ") + "convert([" + c.Name + "], 'System.String') like '%" + c.Text.Trim().Replace("'", "''").Replace("[", "[[]").Replace("%", "[%]").Replace("*", "[*]") + "%'";
            // With every box blank the filter is empty and all rows show again.
            dt.DefaultView.RowFilter = s;
        }

        private void chon()
        {
            resultRow = dgDanhMuc.GetRow();
            // When the grid gives no current row the form stays open and nothing is picked.
            if (resultRow != null) Close();
        }
    }
}
