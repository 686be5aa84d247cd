/*
 * Runs PostgreSQL queries for the dmdonvihd contract table and its pskhamkskhd staff list over an
 * Npgsql connection handed in by the caller, and also shows a grid context menu. The query methods
 * build SQL text into the shared sql field and reuse the cmd, da and dt fields, so each call
 * overwrites what the previous call left there. Luu swaps out a contract's staff list inside a
 * transaction, and ThanhLy sets the contract's khoa flag, which decides whether GetHopDong(0)
 * still lists it. The menu part is static and works on whichever grid was last passed to
 * showGroupMenu.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Data;
using Npgsql;

namespace LORDELIX.HospitalLib.Forms
{
    public class ClsKSKHopDong
	{
        #region Cấu hình kết nối CSDL
        /// <summary>
        /// Never opened or closed here. Luu and ThanhLy need it open, because BeginTransaction and
        /// ExecuteNonQuery do not open a closed connection.
        /// </summary>
        private NpgsqlConnection conn;
        /// <summary>
        /// Used only by Luu; it is replaced on every call and disposed in Luu's finally block.
        /// </summary>
        private NpgsqlTransaction trans;
        private NpgsqlDataAdapter da;
        private NpgsqlCommand cmd;
        /// <summary>
        /// Each query method assigns a new DataTable before filling it, so tables returned by
        /// earlier calls are not overwritten.
        /// </summary>
        private DataTable dt;
        private string sql;
        #endregion

        #region Public & Private Method

        // Gán phương thức Kết nối CSDL cho class
        public ClsKSKHopDong(NpgsqlConnection pConn)
        {
            conn = pConn;
        }
        #endregion
        #region Funtion menu
        /// <summary>
        /// Static, so all instances share it; it holds a placeholder grid until showGroupMenu
        /// replaces it with the grid passed in.
        /// </summary>
        public static Janus.Windows.GridEX.GridEX dgGrid = new Janus.Windows.GridEX.GridEX();
        /// <summary>
        /// Builds a new ContextMenuStrip on each call and shows it at X and Y. Both item handlers
        /// act on dgGrid, so the grid stored here is the one they collapse or expand.
        /// </summary>
        public static void showGroupMenu(int X, int Y, Janus.Windows.GridEX.GridEX pdg)
        {
            System.Windows.Forms.ContextMenuStrip mnuStrip;
            System.Windows.Forms.ToolStripMenuItem mnuItem0;
            System.Windows.Forms.ToolStripMenuItem mnuItem1;

            mnuStrip = new System.Windows.Forms.ContextMenuStrip();
            mnuItem0 = new System.Windows.Forms.ToolStripMenuItem();
            mnuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            dgGrid = pdg;
            mnuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuItem0,
                                                                               mnuItem1
            });
            mnuStrip.Name = "mnuStrip";
            mnuStrip.Size = new System.Drawing.Size(153, 114);

            mnuItem0.Name = "mnuItem0";
            mnuItem0.Size = new System.Drawing.Size(152, 22);
            mnuItem0.Text = "Tổng hợp";
            mnuItem0.Click += new System.EventHandler(mnuGItem0_Click);
            mnuItem1.Name = "mnuItem1";
            mnuItem1.Size = new System.Drawing.Size(152, 22);
            mnuItem1.Text = "Chi tiết";
            mnuItem1.Click += new System.EventHandler(mnuGItem1_Click);
            mnuStrip.Show(X, Y);
        }
        /// <summary>
        /// Handler for the "Tổng hợp" item.
        /// </summary>
        private static void mnuGItem0_Click(object sender, EventArgs e)
        {
            dgGrid.CollapseGroups();
        }
        /// <summary>
        /// Handler for the "Chi tiết" item.
        /// </summary>
        private static void mnuGItem1_Click(object sender, EventArgs e)
        {
            dgGrid.ExpandGroups();
        }

        #endregion
        #region Tìm kiếm

        public DataTable GetHopDong(int pKhoa)
        {
            dt = new DataTable();
            try
            {
                sql = "";
                sql += " SELECT madvhd, tendvhd ";
                sql += " FROM current.dmdonvihd ";
                // COALESCE makes rows with a null khoa count as false, so GetHopDong(0) lists both
                // false and null rows. khoa is boolean: pKhoa != 0 reaches the SQL as True/False.
                sql += " WHERE COALESCE(khoa, false) = " + (pKhoa != 0);
                sql += " ORDER BY madvhd ASC";
                cmd = new NpgsqlCommand(sql, conn);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        /// <summary>
        /// Lists only rows whose trangthai is '1'. Through the LEFT JOIN, staff with no matching
        /// dmdonvi row still appear, with tendv null.
        /// </summary>
        public DataTable GetNhanVien()
        {
            dt = new DataTable();
            try
            {
                sql = "";
                sql += " SELECT nv.manv, (nv.holot || ' ' || nv.ten) as hoten, dv.tendv ";
                sql += " FROM current.dmnhanvien as nv ";
                sql += " LEFT JOIN current.dmdonvi as dv ON nv.madv = dv.madv";
                sql += " WHERE nv.trangthai = '1' ";
                sql += " ORDER BY nv.manv ASC ";
                cmd = new NpgsqlCommand(sql, conn);
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        public DataTable GetNhanVienThamGia(string pMadvhd)
        {
            dt = new DataTable();
            try
            {
                sql = "";
                // The constant empty tendv gives this result the same three columns as
                // GetNhanVien. Through the LEFT JOIN, a manv missing from dmnhanvien still returns
                // a row, with hoten null.
                sql += " SELECT ps.manv, (nv.holot || ' ' || nv.ten) as hoten, '' as tendv ";
                sql += " FROM current.pskhamkskhd as ps ";
                sql += " LEFT JOIN current.dmnhanvien as nv ON ps.manv = nv.manv ";
                sql += " WHERE ps.madvhd = @madvhd";
                sql += " ORDER BY ps.manv ASC";
                cmd = new NpgsqlCommand(sql, conn);
                // A null code is sent as an empty string, which matches only rows whose madvhd is
                // empty.
                cmd.Parameters.AddWithValue("@madvhd", pMadvhd ?? "");
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        public DataTable GetBenhNhan(string pMadvhd)
        {
            dt = new DataTable();
            try
            {
                sql = "";
                // A mabn with no dmbenhnhan row still appears, and hoten is null because || with a
                // null operand yields null.
                sql += " SELECT ps.mabn, (bn.holot || ' ' || bn.ten) as hoten ";
                sql += " FROM current.psdangky as ps ";
                sql += " LEFT JOIN current.dmbenhnhan as bn ON ps.mabn = bn.mabn ";
                sql += " WHERE ps.madvhd = @madvhd";
                sql += " ORDER BY ps.mabn ASC";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@madvhd", pMadvhd ?? "");
                da = new NpgsqlDataAdapter(cmd);
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return dt;
        }
        #endregion

        #region Save, Update, Delete
        public bool Luu(string pMaDvHd, DataTable pNhanVienThanhGia)
        {
            bool flag = false;
            try
            {
                trans = conn.BeginTransaction();
                sql = "";
                sql += " delete from current.pskhamkskhd where madvhd = @madvhd;";
                int i = 0;
                foreach (DataRow dr in pNhanVienThanhGia.Rows)
                {
                    sql += " insert into current.pskhamkskhd (madvhd, manv)";
                    sql += " values (@madvhd, @manv" + i + ");";
                    i++;
                }
                // The command is bound to trans, so the delete and all inserts commit or roll back
                // together.
                cmd = new NpgsqlCommand(sql, conn, trans);
                cmd.Parameters.AddWithValue("@madvhd", pMaDvHd ?? "");
                // Resets the counter so the parameter names @manv0, @manv1 and so on line up with
                // the placeholders written by the first loop, in the same row order.
                i = 0;
                foreach (DataRow dr in pNhanVienThanhGia.Rows)
                {
                    cmd.Parameters.AddWithValue("@manv" + i, Convert.ToString(dr["manv"]));
                    i++;
                }
                cmd.ExecuteNonQuery();
                trans.Commit();
                flag = true;
            }
            catch (Exception ex)
            {
                // If any statement fails, the delete is undone as well, so the earlier list stays
                // in place.
                trans.Rollback();
                throw ex;
            }
            finally
            {
                trans.Dispose();
            }
            return flag;
        }

        /// <summary>
        /// Writes pKhoa != 0 into the boolean khoa for the given code; once it is true, that row
        /// drops out of GetHopDong(0).
        /// </summary>
        public bool ThanhLy(string pMaDvHd, int pKhoa)
        {
            bool flag = false;
            try
            {
                sql = "";
                sql += " update current.dmdonvihd ";
                sql += " set khoa = @khoa";
                sql += " where madvhd = @madvhd";
                cmd = new NpgsqlCommand(sql, conn);
                cmd.Parameters.AddWithValue("@madvhd", pMaDvHd ?? "");
                // pKhoa != 0 becomes a boolean parameter, so any non-zero value means true. The
                // affected row count is ignored, so an unknown code still returns true.
                cmd.Parameters.AddWithValue("@khoa", pKhoa != 0);
                cmd.ExecuteNonQuery();
                flag = true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return flag;
        }
        #endregion

	}
}
