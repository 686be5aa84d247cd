/*
 * Opens a lookup dialog over current.dmnoicapcccd so the user can pick an issue place for
 * txtNoiCap, and lets them reorder its entries from inside that dialog. show_DM_NoiCapCCCD builds
 * the shared frmNoiCap field, adds "up" and "down" image columns and shows it modally. While it is
 * open, clicks on its links go through linkNoiCap to moveUpDownNoiCap, which sends the selected
 * row and its neighbour to objBenhNhan.moveUpDownNoiCap and rebinds the grid to the result. The
 * class also warns on an excessive weight entry and disposes designer components.
 */
using System;
using System.Drawing;
using System.Linq;
using LibraryApp;
using DanhMucB;
using Janus.Windows.GridEX;
using System.Windows.Forms;
using OTH.Adapter;
namespace HosReg.Plus
{
    public partial class FrmHieuChinhBN : Form
    {
        #region Nơi cấp
        private void show_DM_NoiCapCCCD()
        {
            // Rows are ordered by stt, so adjacent grid rows are the neighbours that
            // moveUpDownNoiCap pairs when reordering.
            string v_temp = " select id, noicap, stt ";
            v_temp += " from current.dmnoicapcccd ";
            v_temp += " order by stt";

            // These three arrays are positional and must stay aligned with the selected columns
            // id, noicap and stt.
            NpgsqlTypes.NpgsqlDbType[] v_NpgsqlDbType = { NpgsqlTypes.NpgsqlDbType.Numeric, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric };
            int[] v_ColumnsWidth = { 10, 255, 3};
            string[] v_HeaderName = { "id", "Nơi Cấp", "Stt" };
            frmNoiCap = new FrmDanhMuc(
                "current",
                "dmnoicapcccd",
                v_temp,      //Exceute Query
                "",
                "Danh mục nơi cấp",            //Window's caption
                "id",             //Id Column
                "id",             //Code
                v_NpgsqlDbType,           //Dbtype of v_Columns
                v_ColumnsWidth,           //Width of v_Columns
                v_HeaderName,     //Column Header name of list
                "stt",            //Sort string
                ClsConnection.conn);
            // The handler is attached before ShowDialog so link clicks made while the modal dialog
            // is open reach linkNoiCap.
            frmNoiCap.LinkClicked += new EventHandler(linkNoiCap);
            // The grid is customised only when the dialog reports no error, but the dialog is
            // still shown in either case.
            if (!frmNoiCap.ErrorCode)
            {
                frmNoiCap.MakeEqualColumn = false;   //To make column's width equal
                frmNoiCap.dgDanhMuc.ImageList = imgList;
                // The arrow column is unbound and not editable, so it acts only as a click target
                // with image 7 from the imgList assigned above.
                frmNoiCap.dgDanhMuc.RootTable.Columns.Add("up");
                frmNoiCap.dgDanhMuc.RootTable.Columns["up"].Caption = "";
                frmNoiCap.dgDanhMuc.RootTable.Columns["up"].Width = 20;
                frmNoiCap.dgDanhMuc.RootTable.Columns["up"].AllowSize = false;
                frmNoiCap.dgDanhMuc.RootTable.Columns["up"].AllowSort = false;
                frmNoiCap.dgDanhMuc.RootTable.Columns["up"].CellToolTip = CellToolTip.UseCellToolTipText;
                frmNoiCap.dgDanhMuc.RootTable.Columns["up"].CellToolTipText = "Lên";
                frmNoiCap.dgDanhMuc.RootTable.Columns["up"].ColumnType = ColumnType.ImageComboBox;
                frmNoiCap.dgDanhMuc.RootTable.Columns["up"].EditType = EditType.NoEdit;
                frmNoiCap.dgDanhMuc.RootTable.Columns["up"].TextAlignment = TextAlignment.Center;
                frmNoiCap.dgDanhMuc.RootTable.Columns["up"].ImageIndex = 7;

                // Mirrors the "up" column but uses image 8.
                frmNoiCap.dgDanhMuc.RootTable.Columns.Add("down");
                frmNoiCap.dgDanhMuc.RootTable.Columns["down"].Caption = "";
                frmNoiCap.dgDanhMuc.RootTable.Columns["down"].Width = 20;
                frmNoiCap.dgDanhMuc.RootTable.Columns["down"].AllowSize = false;
                frmNoiCap.dgDanhMuc.RootTable.Columns["down"].AllowSort = false;
                frmNoiCap.dgDanhMuc.RootTable.Columns["down"].CellToolTip = CellToolTip.UseCellToolTipText;
                frmNoiCap.dgDanhMuc.RootTable.Columns["down"].CellToolTipText = "Xuống";
                frmNoiCap.dgDanhMuc.RootTable.Columns["down"].ColumnType = ColumnType.ImageComboBox;
                frmNoiCap.dgDanhMuc.RootTable.Columns["down"].EditType = EditType.NoEdit;
                frmNoiCap.dgDanhMuc.RootTable.Columns["down"].TextAlignment = TextAlignment.Center;
                frmNoiCap.dgDanhMuc.RootTable.Columns["down"].ImageIndex = 8;

                frmNoiCap.dgDanhMuc.FilterMode = Janus.Windows.GridEX.FilterMode.None;
                // id and stt stay in the grid, though hidden, because moveUpDownNoiCap reads both
                // from the rows.
                frmNoiCap.dgDanhMuc.RootTable.Columns["id"].Visible = false;
                frmNoiCap.dgDanhMuc.RootTable.Columns["stt"].Visible = false;
                // This leaves 60 pixels for the two 20-pixel arrow columns; for example, a
                // 400-pixel grid gives noicap 340.
                frmNoiCap.dgDanhMuc.RootTable.Columns["noicap"].Width = frmNoiCap.dgDanhMuc.Width - 60;

                frmNoiCap.dgDanhMuc.SelectedFormatStyle.BackColor = Color.AliceBlue;
                frmNoiCap.dgDanhMuc.SelectedFormatStyle.ForeColor = Color.Black;
                frmNoiCap.dgDanhMuc.FocusCellFormatStyle.BackColor = Color.AliceBlue;
                frmNoiCap.dgDanhMuc.FocusCellFormatStyle.ForeColor = Color.Black;
            }
            frmNoiCap.v_BtnChon = true;
            frmNoiCap.ShowInTaskbar = false;
            frmNoiCap.MinimizeBox = false;
            frmNoiCap.MaximizeBox = false;
            frmNoiCap.FormBorderStyle = FormBorderStyle.FixedSingle;
            // ShowDialog blocks until the dialog closes, so resultRow is read only after the user
            // has finished.
            frmNoiCap.ShowDialog();
            frmNoiCap.Activate();

            // resultRow is null when the dialog closes without a choice, and the box is then
            // cleared; appending "" turns a null cell value into an empty string.
            if (frmNoiCap.resultRow != null)
                txtNoiCap.Text = frmNoiCap.resultRow.Cells["noicap"].Value + "";
            else txtNoiCap.Text = "";
            txtNoiCap.Focus();
        }


        /// <summary>
        /// When moving up, row r is paired with r-1; when moving down, r is paired with r+1. Each
        /// call passes the lower row's id and stt first and the upper row's second, then selects
        /// index r as changed. On the first row (up) or the last row (down), only the selection is
        /// reset.
        /// </summary>
        private void moveUpDownNoiCap(bool bUp)
        {
            int r = frmNoiCap.dgDanhMuc.Row;
            if (bUp)
            {
                if (r != 0)
                {
                    string id = frmNoiCap.dgDanhMuc.GetRow(r).Cells["id"].Value + "";
                    int stt = ClsChangeType.change_int(frmNoiCap.dgDanhMuc.GetRow(r).Cells["stt"].Value);
                    r--;
                    string id_up = frmNoiCap.dgDanhMuc.GetRow(r).Cells["id"].Value + "";
                    int stt_up = ClsChangeType.change_int(frmNoiCap.dgDanhMuc.GetRow(r).Cells["stt"].Value);

                    // Detaching first makes the grid bind afresh to the returned data set, whose
                    // "DanhMuc" member is then selected.
                    frmNoiCap.dgDanhMuc.DataSource = null;
                    frmNoiCap.dgDanhMuc.DataSource = objBenhNhan.moveUpDownNoiCap(id, stt, id_up, stt_up);
                    frmNoiCap.dgDanhMuc.DataMember = "DanhMuc";
                    frmNoiCap.dgDanhMuc.Row = r;
                }
                else frmNoiCap.dgDanhMuc.Row = r;
            }
            else
            {
                // RecordCount - 1 is the last row's index; moving down from it would read past the
                // end.
                if (r != frmNoiCap.dgDanhMuc.RecordCount - 1)
                {
                    string id = frmNoiCap.dgDanhMuc.GetRow(r).Cells["id"].Value + "";
                    int stt = ClsChangeType.change_int(frmNoiCap.dgDanhMuc.GetRow(r).Cells["stt"].Value);
                    r++;
                    string id_down = frmNoiCap.dgDanhMuc.GetRow(r).Cells["id"].Value + "";
                    int stt_down = ClsChangeType.change_int(frmNoiCap.dgDanhMuc.GetRow(r).Cells["stt"].Value);

                    frmNoiCap.dgDanhMuc.DataSource = null;
                    frmNoiCap.dgDanhMuc.DataSource = objBenhNhan.moveUpDownNoiCap(id_down, stt_down, id, stt);
                    frmNoiCap.dgDanhMuc.DataMember = "DanhMuc";
                    frmNoiCap.dgDanhMuc.Row = r;
                }
                else frmNoiCap.dgDanhMuc.Row = r;
            }
        }

        private void linkNoiCap(object sender, EventArgs e)
        {
            // Only the "up" key means up, so a click in any other column, including "down", moves
            // the row down.
            moveUpDownNoiCap(frmNoiCap.dgDanhMuc.CurrentColumn.Key == "up");
        }
        #endregion
        private void numCanNang_Leave(object sender, EventArgs e)
        {
            // The limit is exclusive: 200 is accepted and 200.5 warns. Focus is sent back to the
            // box, but the value is not changed.
            if (Convert.ToDecimal(numCanNang.Value) > 200)
            {
                MsgBoxAdv.Warning("Cân nặng không hợp lệ!");
                numCanNang.Focus();
            }
        }

        /// <summary>
        /// Follows the designer pattern of releasing components only when disposing is true, then
        /// calling the base class.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
