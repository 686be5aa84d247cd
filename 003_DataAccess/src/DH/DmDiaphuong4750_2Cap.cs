using System.Data;
using System.Linq;
using System.Windows.Forms;
using DanhMucB;
using Janus.Windows.GridEX.EditControls;
using LibraryApp;
using Npgsql;
using OTH.Adapter.Common;

namespace DH.XML4750.Adapters
{
    /// <summary>
    /// The commune catalogue current.dmxa4750 with its two-level (province, commune) rows: the
    /// filters DmXaAdapter uses, and the commune boxes of the registration screens (the picker,
    /// the typed abbreviation and the ward text).
    /// </summary>
    public static class DmDiaphuong4750_2Cap
    {
        /// <summary>
        /// The filter on the administrative level that the dmdiaphuong setting picks: "1" keeps the
        /// rows with loai = 1, anything else the other rows; a null loai counts as 0.
        /// </summary>
        public static string SQLDmxa4750ByLoai(string asSQL)
        {
            if (asSQL.IsNotEmpty()) asSQL += ".";
            if (HisSystemObj.FindGiaTriSYSSring("dmdiaphuong") == "1")
                return " COALESCE(" + asSQL + "loai,0) = 1 ";
            return " COALESCE(" + asSQL + "loai,0) <> 1 ";
        }

        /// <summary>
        /// Limits the rows to province pMaTinh when pTrongTinh is true, else keeps all.
        /// </summary>
        public static string SQLWHEREByOnlyTrongTinh(string asSQL, bool pTrongTinh, string pMaTinh)
        {
            if (asSQL.IsNotEmpty()) asSQL += ".";
            return pTrongTinh ? " " + asSQL + "matinh = '" + (pMaTinh ?? "").Replace("'", "''") + "' " : " 1 = 1 ";
        }

        /// <summary>
        /// Communes of the administrative level the dmdiaphuong setting picks (as the abbreviation
        /// list of DmXaAdapter.GetVietTat), only province :matinh when pTinh is ticked.
        /// </summary>
        private static string sqlXa(CheckBox pTinh)
        {
            return " SELECT viettat, maxa, tenxa, tenhuyen, tentinh FROM " + DataAccess.ClsTableName.tbl_dmxa4750
                + " WHERE " + SQLDmxa4750ByLoai("") + (pTinh.Checked ? " AND matinh = :matinh" : "");
        }

        private static void chon(DataRow r, EditBox pVietTat, EditBox pMaXa, EditBox pNext, EditBox pDiaChi, EditBox pPhuongXa)
        {
            pVietTat.Text = r["viettat"] + "";
            pMaXa.Text = r["maxa"] + "";
            taoDiaChi(pDiaChi, pPhuongXa, r["tenxa"] + "", r["tenhuyen"] + "", r["tentinh"] + "");
            pNext.Focus();
        }

        /// <summary>
        /// Opens the commune picker; a pick fills abbreviation, code and ward and moves to pNext,
        /// no pick returns to the abbreviation box.
        /// </summary>
        public static void show_DMXa4750Reg(EditBox pVietTat, EditBox pMaXa, EditBox pNext, EditBox pDiaChi, EditBox pPhuongXa, CheckBox pTinh, string pMaTinh)
        {
            FrmFind frm = new FrmFind(Janus.Windows.Common.VisualStyle.Standard, sqlXa(pTinh) + " ORDER BY viettat", "Danh mục phường xã",
                new string[] { "Viết tắt", "Mã xã", "Tên xã", "Tên huyện", "Tên tỉnh" }, ClsConnection.conn, new NpgsqlParameter("matinh", pMaTinh ?? ""));
            frm.AddRowCondition("viettat", "Viết tắt");
            frm.AddRowCondition("tenxa", "Tên xã");
            frm.AddRowCondition("tentinh", "Tên tỉnh");
            frm.ShowDialog();
            if (frm.resultRow != null)
                chon(((DataRowView)frm.resultRow.DataRow).Row, pVietTat, pMaXa, pNext, pDiaChi, pPhuongXa);
            else
                pVietTat.Focus();
        }

        /// <summary>
        /// Resolves the typed text: an autocomplete entry "viettat: xã, huyện, tỉnh: maxa" by its
        /// code, else an abbreviation; exactly one commune fills the boxes, otherwise the picker opens.
        /// </summary>
        public static void txtVietTat_Leave(EditBox pVietTat, EditBox pMaXa, EditBox pNext, EditBox pDiaChi, EditBox pPhuongXa, CheckBox pTinh, string pMaTinh)
        {
            string[] s = pVietTat.Text.Split(':');
            NpgsqlCommand cmd = new NpgsqlCommand(sqlXa(pTinh) + (s.Length == 3 ? " AND maxa = :ma" : " AND viettat = :ma"), ClsConnection.conn);
            cmd.Parameters.AddWithValue("ma", s.Last().Trim());
            cmd.Parameters.AddWithValue("matinh", pMaTinh ?? "");
            DataTable dt = new DataTable();
            new NpgsqlDataAdapter(cmd).Fill(dt);
            if (dt.Rows.Count == 1)
                chon(dt.Rows[0], pVietTat, pMaXa, pNext, pDiaChi, pPhuongXa);
            else
                show_DMXa4750Reg(pVietTat, pMaXa, pNext, pDiaChi, pPhuongXa, pTinh, pMaTinh);
        }

        /// <summary>
        /// The ward text "xã, huyện, tỉnh" from the names that are not empty; the street address
        /// in pDiaChi is the user's and stays as typed.
        /// </summary>
        public static void taoDiaChi(EditBox pDiaChi, EditBox pPhuongXa, string pTenXa, string pTenHuyen, string pTenTinh)
        {
            pPhuongXa.Text = string.Join(", ", new string[] { pTenXa, pTenHuyen, pTenTinh }.Where(t => t.Trim() != ""));
        }
    }
}
