/*
 * Builds SQL for service bundles: a name list for combo boxes, the services inside one bundle, and
 * a two-table DataSet linking each bundle to its priced services. Text values are either checked
 * against a literal-list pattern or written into the SQL with single quotes doubled. The finished
 * statements run through the inherited GetTable helper.
 */
using System;
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using LibraryApp;
using Npgsql;

namespace DataAccess.Adapters
{
    public class DmBoAdapter : PgFunctions , IAdapter
    {
        /// <summary>
        /// Accepts one or more comma-separated items, each either a single-quoted string (an inner
        /// quote written as two quotes) or a number with an optional minus sign and decimal part,
        /// with spaces around items allowed. For example, "'01', 'A''B', -2.5" matches and "'01' or
        /// 1=1" does not.
        /// </summary>
        private static readonly Regex LiteralList = new Regex(
            @"^\s*('(?:[^']|'')*'|-?\d+(?:\.\d+)?)(?:\s*,\s*('(?:[^']|'')*'|-?\d+(?:\.\d+)?))*\s*$",
            RegexOptions.CultureInvariant);

        private static string CheckLiteralList(string pList)
        {
            // Returns the input unchanged when it matches LiteralList and otherwise throws
            // ArgumentException. A null list makes Regex.IsMatch throw ArgumentNullException.
            if (!LiteralList.IsMatch(pList))
                throw new ArgumentException("Invalid value list.", "pMadvhd");
            return pList;
        }
        public DmBoAdapter():base(){
		     bsConn = LibraryApp.ClsConnection.conn;
	    }
        //get data thong tin bo
        /// <summary>
        /// Dung de load bo len combobox
        /// </summary>
        public DataTable GetBoClsComBo(string pMadvhd){
             string strSQL = "";
             strSQL += " select mabo, tenbo from " + ClsTableName.tbl_dmbo ;
             // An empty string leaves out the filter and lists every bundle. Anything else must
             // already be a quoted list such as "'01','02'", because it goes straight inside IN
             // (...).
             if (pMadvhd != "")
             {
                 strSQL +=" where madvhd in (" + CheckLiteralList(pMadvhd) + ")";
             }
	      
             return GetTable(ClsTableName.tbl_dmbo,strSQL).Tables[0];
        }
        /// <summary>
        /// Cls Bo
        /// </summary>
        public DataTable GetClsBo(string pMabo)
        {
            string strSQL = "";

            strSQL += " select a.macls, b.tencls, b.giadan07 as dongia from " + ClsTableName.tbl_bocls + " as a";
            strSQL += " inner join " + ClsTableName.tbl_dmcls + " as b on a.macls = b.macls"; 
            // Doubling quotes keeps the code inside one SQL literal, so O'B becomes 'O''B', and a
            // null code yields ''.
            strSQL += " where mabo = '" + pMabo?.Replace("'", "''") + "'";

            return GetTable(ClsTableName.tbl_bocls, strSQL).Tables[0];
        }

        public DataSet GetDmBo(string pMadvhd, double pTile, string pTT37)
        {
            DataSet ds = new DataSet();
            DataTable dt = new DataTable();
            DataTable dtValues = new DataTable();
            string strSql = "";

            strSql = " select mabo, tenbo from " + ClsTableName.tbl_dmbo;
            // Only bundles that have at least one row in the bundle-service table are listed.
            strSql += " where mabo in (select distinct mabo from " + ClsTableName.tbl_bocls + ")";
            if (pMadvhd != "")
            {
                strSql += " and madvhd ='" + pMadvhd?.Replace("'", "''") + "'";
            }
            strSql += "  ORDER by mabo ASC ";

            // Copy detaches the table from the DataSet that GetTable returned, because a DataTable
            // can belong to only one DataSet and this one is added to ds below.
            dt = GetTable(ClsTableName.tbl_dmbo, strSql).Tables[0].Copy();

            strSql = "";
            strSql += " SELECT a.macls, tencls, dvt, ";
            // pTT37 picks the price columns: "1" uses the 03 columns, "2" the 07 columns and
            // anything else the base ones, each multiplied by pTile. With pTile 1.5, a giabh07 of
            // 100000 gives giabh 150000.
            if (pTT37 == "1")
            {
                // pTile is pasted via ToString with the invariant culture, so the decimal
                // separator is always a dot.
                strSql += " (b.giabh03 * " + pTile.ToString(CultureInfo.InvariantCulture) + ") as giabh , ";
                strSql += " (b.giadan03 * " + pTile.ToString(CultureInfo.InvariantCulture) + ") as giadan, ";
                strSql += " (b.giadv03 * " + pTile.ToString(CultureInfo.InvariantCulture) + ") as giadv,";
            }
            else if (pTT37 == "2")
            {
                strSql += " (b.giabh07 * " + pTile.ToString(CultureInfo.InvariantCulture) + ") as giabh , ";
                strSql += " (b.giadan07 * " + pTile.ToString(CultureInfo.InvariantCulture) + ") as giadan, ";
                strSql += " (b.giadv07 * " + pTile.ToString(CultureInfo.InvariantCulture) + ") as giadv,";
            }
            else
            {
                strSql += " (b.giabh * " + pTile.ToString(CultureInfo.InvariantCulture) + ") as giabh , ";
                strSql += " (b.giadan * " + pTile.ToString(CultureInfo.InvariantCulture) + ") as giadan, ";
                strSql += " (b.giadv * " + pTile.ToString(CultureInfo.InvariantCulture) + ") as giadv,";
            }
            
            strSql += "        b.maloai, b.kho, COALESCE(macha,' ')as macha, laybo, thutu, mabo, loai.phieuyc, b.slmau, b.giausd, ";
            strSql += "        b.bhyt, b.ktcao,  COALESCE(b.ldanh, 0) as ldanh, b.pttraituyen, b.chiphint, b.dichvu, b.mienphi, b.ptmiengiam";
            strSql += " FROM " + ClsTableName.tbl_bocls + " AS a ";
            strSql += " INNER JOIN " + ClsTableName.tbl_dmcls + " AS b ";
            strSql += "                ON a.macls = b.macls and b.sudung = 1";
            // Both "1" and "2" keep services flagged tt37 = 1, and every other value keeps tt37 =
            // 0, so the chosen price columns and the flag go together.
            if (pTT37 == "1" || pTT37 == "2")
            {
                strSql += " and b.tt37 = 1 ";
            }
            else
            {
                strSql += " and b.tt37 = 0 ";
            }

            strSql += " INNER JOIN " + ClsTableName.tbl_dmloaicls + " AS loai ON b.maloai = loai.maloai";
            strSql += " ORDER by thutu";

            // The detail query is not filtered by pMadvhd, so it can hold rows whose mabo is
            // missing from the first table.
            dtValues = GetTable(ClsTableName.tbl_bocls, strSql).Tables[0].Copy();

            ds.Tables.Add(dt);
            ds.Tables.Add(dtValues);

            ds.AcceptChanges();

            //create datarelation
            DataRelation relation = new DataRelation("ChiTiet", ds.Tables[0].Columns["mabo"], ds.Tables[1].Columns["mabo"], false);
            ds.Relations.Add(relation);

            return ds;
        }
        #region IAdapter Members

        public bool Insert(IEntity entity)
        {
            bool result = false;
            return result;
        }

        public bool Update(IEntity entity)
        {
            bool result = false;
            return result;
        }

        public bool Delete(IEntity entity)
        {
            bool result = false;
            return result;
        }

        #endregion
    }
}
