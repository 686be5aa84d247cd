/*
 * Loads and saves the assessment stored in ClsTableName.tbl_c_pstenga, together with the text on
 * the exam row, over the shared ClsConnection.conn connection. GetXuTriTeNga builds one of two
 * SELECTs, depending on whether maba is empty, and returns the first row through GetOneRowH as a
 * Hashtable. UpdXuTriTeNga writes the exam text and then deletes and reinserts the assessment, all
 * under the transaction held in the trans field.
 */
using System;
using System.Data;
using Npgsql;

using System.Collections;
using LibraryApp;

namespace DataAccess.Adapters
{
    public class PsTeNgaAdapter : PgFunctions
    {
        #region Define
        private NpgsqlTransaction trans;
        private NpgsqlCommand cmd;
        private NpgsqlDataAdapter da;
        private DataTable dt;
        #endregion

        #region Initial

        public PsTeNgaAdapter()
        {
            bsConn = ClsConnection.conn;
        }

        #endregion

        #region Function
        public Hashtable GetXuTriTeNga(string pMaBN, string pMaKb, string pMaba, string pMaPhong)
        {
            //Init
            Hashtable reval = null;
            try
            {
                // Keys are pasted into the SQL text after single quotes are doubled; null becomes
                // an empty string.
                string vMaBN = (pMaBN ?? "").Replace("'", "''");
                string vMaKb = (pMaKb ?? "").Replace("'", "''");
                string sql = "";
                // A null pMaba does not equal "", so it takes the second branch. There ?? turns it
                // into '', and the filter COALESCE(PS.maba,'') = '' then picks records with no
                // maba.
                if (pMaba == "")
                {
                    // In this branch, unit names come through rooms (PS.maphong for admission,
                    // PS.maphong_inphieu for printing) and dates come from ngaydk and ngayinphieu.
                    // pMaPhong is used only in this branch.
                    sql += " SELECT ";
                    sql += "   BN.holot, BN.ten, BN.ngaysinh, BN.diachi, PS.tuoi, PS.dvttuoi,  ";
                    sql += "   D1.tendv as khoavv,  PS.ngaydk as ngayvv,";
                    sql += "   D2.tendv as khoarv,  PS.ngayinphieu as ngayrv,";
                    sql += "   KB.xutritenga, KB.tuvankhac,  ";
                    sql += "   TN.loai, TN.nguycocao, TN.nguycotrungbinh, TN.diem, TN.capcuunang, TN.chidinhchamsoc, TN.tsdiung, TN.nhiem, TN.khongnguoinha, TN.khuyentat, TN.uutienhotro, TN.ycdichvu, TN.thuocdiung";
                    sql += " FROM " + ClsTableName.tbl_c_pstenga + " AS TN ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS PS ON TN.mabn = PS.mabn AND TN.makb = PS.makb";
                    sql += " LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON TN.mabn = KB.mabn AND TN.makb = KB.makb";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON TN.mabn = BN.mabn";
                    //khoa, phong vao vien
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS P1 ON PS.maphong = P1.maphong";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS D1 ON P1.madv = D1.madv";
                    //khoa, phong in phieu
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmphong + " AS P2 ON PS.maphong_inphieu = P2.maphong";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS D2 ON P2.madv = D2.madv";
                    sql += " WHERE TN.mabn ='" + vMaBN + "'";
                    sql += "  and  TN.makb ='" + vMaKb + "'";
                    sql += "  and  COALESCE(TN.maba,'') = '' ";
                    // This filter is on KB in the WHERE clause, so assessment rows with no
                    // matching exam row are dropped even though the join is LEFT.
                    sql += "  and  KB.maphong ='" + (pMaPhong ?? "").Replace("'", "''") + "'";
                }
                else
                {
                    // In this branch, NT and KB are also joined on maba, unit names come straight
                    // from NT.madvvv and NT.madv, and dates come from NT.
                    sql += " SELECT ";
                    sql += "   BN.holot, BN.ten, BN.ngaysinh, BN.diachi, PS.tuoi, PS.dvttuoi,  ";
                    sql += "   D1.tendv as khoavv,  NT.ngayvv,";
                    sql += "   D2.tendv as khoarv,  NT.ngayrv,";
                    sql += "   KB.xutritenga, KB.tuvankhac,  ";
                    sql += "   TN.loai, TN.nguycocao, TN.nguycotrungbinh, TN.diem, TN.capcuunang, TN.chidinhchamsoc, TN.tsdiung, TN.nhiem, TN.khongnguoinha, TN.khuyentat, TN.uutienhotro, TN.ycdichvu, TN.thuocdiung";
                    sql += " FROM " + ClsTableName.tbl_c_pstenga + " AS TN ";
                    sql += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS PS ON TN.mabn = PS.mabn AND TN.makb = PS.makb";
                    sql += " LEFT JOIN " + ClsTableName.tbl_c_bnnoitru + " AS NT ON TN.mabn = NT.mabn AND TN.makb = NT.makb AND TN.maba = NT.maba";
                    sql += " LEFT JOIN " + ClsTableName.tbl_c_khambenh + " AS KB ON TN.mabn = KB.mabn AND TN.makb = KB.makb AND TN.maba = KB.maba";
                    //khoa, phong vao vien
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS D1 ON NT.madvvv = D1.madv";
                    //khoa, phong in phieu
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmdonvi + " AS D2 ON NT.madv = D2.madv";
                    sql += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS BN ON TN.mabn = BN.mabn";
                    // These filters are on PS, so rows with no matching registration are excluded.
                    sql += " WHERE PS.mabn ='" + vMaBN + "'";
                    sql += "  and  PS.makb ='" + vMaKb + "'";
                    sql += "  and  COALESCE(PS.maba,'') = '" + (pMaba ?? "").Replace("'", "''") + "'";
                }

                reval = GetOneRowH(sql);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }
            return reval;
        }
        /// <summary>
        /// Saves the follow-up text on the exam row and then replaces the assessment by deleting it
        /// and inserting it again, all in one transaction.
        /// </summary>
        public bool UpdXuTriTeNga(string pMaBn, string pMaKb, string pMaba, string pMaPhong, string pXuTriTeNga, string pTuVanKhac, Hashtable pTeNga)
        {
            //Init
            bool reval = false;
            // The transaction starts before the try, so a failure to begin it is thrown without a
            // rollback attempt.
            trans = bsConn.BeginTransaction();
            try
            {
                string sql = " UPDATE " + ClsTableName.tbl_c_khambenh;
                sql += " SET  xutritenga =:xutritenga, tuvankhac =:tuvankhac  ";
                // The exam row of the same record as the assessment (empty maba for outpatients)
                // gets the text.
                sql += " WHERE mabn =:mabn and makb =:makb and maphong =:maphong and COALESCE(maba,'') = :maba ";
                cmd = new NpgsqlCommand(sql, bsConn, trans);
                cmd.Parameters.AddWithValue("mabn", pMaBn);
                cmd.Parameters.AddWithValue("makb", pMaKb);
                cmd.Parameters.AddWithValue("maphong", pMaPhong);
                // A null pMaba is bound as "" to match the COALESCE on the exam row. PgDelete and
                // PgInsert below get pMaba unchanged.
                cmd.Parameters.AddWithValue("maba", pMaba ?? "");
                cmd.Parameters.AddWithValue("xutritenga", pXuTriTeNga);
                cmd.Parameters.AddWithValue("tuvankhac", pTuVanKhac);

                cmd.ExecuteNonQuery();

                this.PgDelete(ClsTableName.tbl_c_pstenga, new string[] { "mabn", "makb", "maba" }, new object[] { pMaBn, pMaKb, pMaba }, trans);
                // Columns and values line up by position, 16 each. The Hashtable key "loaitenga"
                // fills column loai, and a missing key gives null.
                this.PgInsert(ClsTableName.tbl_c_pstenga,
                    new string[] { "mabn", "makb", "loai", "nguycocao", "capcuunang", "chidinhchamsoc", "tsdiung", "nhiem", "khongnguoinha", "khuyentat", "uutienhotro", "ycdichvu", "nguycotrungbinh", "diem", "thuocdiung", "maba" },
                    new object[] { pMaBn, pMaKb, pTeNga["loaitenga"], pTeNga["nguycocao"], pTeNga["capcuunang"], pTeNga["chidinhchamsoc"], pTeNga["tsdiung"], pTeNga["nhiem"], pTeNga["khongnguoinha"], pTeNga["khuyentat"], pTeNga["uutienhotro"], pTeNga["ycdichvu"], pTeNga["nguycotrungbinh"], pTeNga["diem"], pTeNga["thuocdiung"], pMaba }, trans);
                trans.Commit();
                reval = true;
            }
            catch (Exception ex)
            {
                // Every exception type is caught, so a failed delete or insert also undoes the
                // exam text update before the rethrow.
                trans.Rollback();
                throw ex;
            }
            return reval;
        }
        #endregion
    }
}
