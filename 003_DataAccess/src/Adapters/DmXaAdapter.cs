/*
 * Reads location catalogues (communes, districts, provinces and administrative units) over the
 * shared connection assigned in the constructor. Single-row and multi-value lookups build SQL text
 * by concatenation, escape string values with SqlLiteral, and hand the text to the PgFunctions
 * helpers GetOneRowH and GetMultValues. The district and province lists are filled into DataTables
 * through an NpgsqlCommand and an adapter. The fields da, dt and cmd are reassigned on each of
 * those calls, so their values are replaced by the next call.
 */
using System;
using System.Collections;
using System.Data;
using LibraryApp;
using Npgsql;
using NpgsqlTypes;
using OTH.Adapter;
using OTH.Adapter.Common;
using DataAccess.Entities;
using DH.XML4750.Adapters;

namespace DataAccess.Adapters
{
    public class DmXaAdapter : PgFunctions, IEntity
    {
        private NpgsqlDataAdapter da;
        private DataTable dt;
        private NpgsqlCommand cmd;

        public DmXaAdapter()
        {
            bsConn = LibraryApp.ClsConnection.conn;
        }

        /// <summary>
        /// Doubles single quotes for values placed inside quoted literals; null stays null.
        /// </summary>
        private static string SqlLiteral(string pValue)
        {
            return pValue == null ? null : pValue.Replace("'", "''");
        }

        /// <summary>
        /// Tùy vào tham số dmdiaphuong được thiết lập
        /// sẽ tạo ra câu lệnh SQL Where thích hợp để lọc ra bảng dmxa
        /// </summary>
        private string SQLDmxa4750ByLoai(string asSQL = "xa")
        {
            // A non-empty alias gets a trailing dot so the column becomes, for example, xa.loai.
            if (asSQL.IsNotEmpty()) asSQL += ".";
            // COALESCE turns a null loai into 0, so rows without a type count as "not 1". With
            // alias "xa" and setting "1", the result is " COALESCE(xa.loai,0) = 1 ".
            if (HisSystemObj.FindGiaTriSYSSring("dmdiaphuong") == "1") // dmdiaphuong == '1'
                return " COALESCE(" + asSQL + "loai,0) = 1 "; //COALESCE(loai,0) = 1
            else
                return " COALESCE(" + asSQL + "loai,0) <> 1 "; //COALESCE(loai,0) <> 1
        }

        public ArrayList GetVietTat(string pMaTinh, bool pNgoaiTinh)
        {
            try
            {
                // Each label has the form viettat: tenxa, tenhuyen, tentinh: maxa. A null or empty
                // commune or district part is dropped together with its comma, so "AB", "", "H",
                // "T", "001" gives "AB: H, T: 001". "1 = 1" lets every later condition start with
                // AND.
                string lsSQL = " SELECT (viettat || ': ' ||  (case when (tenxa ISNULL or tenxa = '') then '' else (tenxa || ', ') end)  || (case when (tenhuyen ISNULL or tenhuyen = '') then '' else (tenhuyen || ', ') end) || tentinh || ': ' ||maxa) as viettat FROM current.dmxa4750 AS xa  WHERE 1 = 1 ";
                lsSQL = lsSQL + " AND " + DmDiaphuong4750_2Cap.SQLDmxa4750ByLoai("xa") + " ";
                // The filter helper receives the negation of pNgoaiTinh together with the province
                // code.
                lsSQL = lsSQL + " AND " + DmDiaphuong4750_2Cap.SQLWHEREByOnlyTrongTinh("xa", !pNgoaiTinh, pMaTinh) + " ";
                // Returns the viettat value of every matching row.
                return GetMultValues(lsSQL, "viettat");
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Dia phuong la Xa + Huyen + Tinh
        /// pMaTinh = "" -> o ngoai tinh
        /// </summary>
        public Hashtable GetDiaPhuong(string pViettat, string pMaxa, string pMaTinh)
        {
            string lsSQL = " select id, maxa, tenxa, mahuyen, tenhuyen, matinh, tentinh";
            lsSQL += " from current.dmxa4750 AS xa ";
            // An empty pMaTinh produces matinh != '', which matches only rows with a non-empty
            // province code. A null pMaxa goes to the else branch, where the concatenation yields
            // maxa = ''.
            if (pMaxa == "")
                return GetOneRowH(lsSQL, "viettat", pViettat,
                    pMaTinh != "" ? " matinh = '" + SqlLiteral(pMaTinh) + "'" : " matinh != '" + SqlLiteral(pMaTinh) + "'");
            else
                return GetOneRowH(lsSQL, "viettat", pViettat, "maxa = '" + SqlLiteral(pMaxa) + "'");
        }

        /// <summary>
        /// Lấy thông tin viết tắt
        /// </summary>
        public Hashtable GetVietTat(string pMaxa)
        {
            string lsSQL = " select maxa, tenxa, viettat";

            lsSQL = lsSQL + " from " + ClsTableName.tbl_dmxa;

            // Fetches one row of tbl_dmxa keyed by maxa.
            return GetOneRowH(lsSQL, "maxa", pMaxa);
        }
        public Hashtable GetVietTat4750(string pMaxa)
        {
            string lsSQL = " select maxa, tenxa, viettat";
            // Runs the same query against the 4750 commune table.
            lsSQL = lsSQL + " from " + ClsTableName.tbl_dmxa4750;
            return GetOneRowH(lsSQL, "maxa", pMaxa);
        }
        
        /// <summary>
        /// Lấy danh sách địa phương
        /// </summary>
        public DataTable GetHuyen(string pMaTinh)
        {
            dt = new DataTable();

            try
            {
                string lsSQL = " SELECT mahuyen, tenhuyen ";

                lsSQL = lsSQL + " FROM " + ClsTableName.tbl_dmhuyen;
                // An empty code lists every district. A null code still adds the WHERE clause, and
                // the ?? binds "", so only rows with matinh = '' are returned.
                if (pMaTinh != "")
                {
                    lsSQL = lsSQL + " WHERE matinh = @matinh";
                }
                lsSQL += " ORDER BY mahuyen ASC";
                cmd = new NpgsqlCommand(lsSQL, bsConn);
                if (pMaTinh != "")
                {
                    cmd.Parameters.AddWithValue("matinh", pMaTinh ?? "");
                }

                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            // A fresh DataTable is returned; the field keeps it only until the next call.
            return dt;
        }

        /// <summary>
        /// Lấy danh sách địa phương
        /// </summary>
        public DataTable GetTinh()
        {
            dt = new DataTable();

            try
            {
                string lsSQL = " SELECT matinh, tentinh ";

                lsSQL = lsSQL + " FROM " + ClsTableName.tbl_dmtinh;
                lsSQL += " ORDER BY matinh ASC";
                cmd = new NpgsqlCommand(lsSQL, bsConn);

                da = new NpgsqlDataAdapter();
                da.SelectCommand = cmd;
                da.Fill(dt);
            }
            catch (NpgsqlException ex)
            {
                throw ex;
            }

            return dt;
        }

        /// <summary>
        /// Lay dia chi don vi hanh chinh
        /// </summary>
        /// <param name="pMadvhd"></param>
        public Hashtable GetDiaChiDvHd(string pMadvhd)
        {
            string lsSQL = " select maxa, diachi";

            lsSQL = lsSQL + " from " + ClsTableName.tbl_dmdonvihd;

            // Fetches one row keyed by madvhd, holding the unit's commune code and address.
            return GetOneRowH(lsSQL, "madvhd", pMadvhd);
        }

    }
}
