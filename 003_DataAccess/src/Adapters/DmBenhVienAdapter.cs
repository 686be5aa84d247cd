/*
 * Reads single hospital, card-issuer and province rows by code through the inherited GetOneRow and
 * GetOneRowH helpers, and adds a hospital row inside a transaction only when its code is not found
 * yet. Every instance uses the shared connection from ClsConnection.
 */
using System;
using System.Collections;
using DataAccess.Entities;
using LibraryApp;
using Npgsql;
using NpgsqlTypes;

namespace DataAccess.Adapters
{
    public class DmBenhVienAdapter : PgFunctions, IEntity
    {
        NpgsqlTransaction trans;
        DmBenhVien dmbenhvien;

        public DmBenhVienAdapter() : base()
        {
            bsConn = LibraryApp.ClsConnection.conn;
        }
        public ArrayList GetBenhVien(string pMabv)
        {
            return GetOneRow(
                "select mabv, tenbv"
                + " from " + ClsTableName.tbl_dmbenhvien
                , "mabv", pMabv);
        }
        public Hashtable GetBenhVienBH(string pMabv)
        {
            // Only rows whose xoa is 1 are excluded, and a null tuyencmkt or cungtuyen comes back
            // as 0.
            return GetOneRowH(
                "select mabv, tenbv, matinh, COALESCE(tuyencmkt, 0) as tuyencmkt, cskcb, COALESCE(cungtuyen, 0) as cungtuyen "
                + " from " + ClsTableName.tbl_dmbenhvien
                , "mabv", pMabv, " COALESCE(xoa, 0) != 1 ");
        }
        public ArrayList GetNoiCapThe(string pManoicap)
        {
            return GetOneRow(
                "select manoicap, tennoicap"
                + " from " + ClsTableName.tbl_dmnoicapthe
                , "manoicap", pManoicap);
        }

        public ArrayList GetTinh(string pMatinh)
        {
            return GetOneRow(
                "select matinh, tentinh"
                + " from " + ClsTableName.tbl_dmtinh,
                 "matinh", pMatinh);
        }

        public bool Insert(IEntity entity)
        {
            bool result = false;
            try
            {
                trans = bsConn.BeginTransaction();
                dmbenhvien = (DmBenhVien)entity;
                TableName = ClsTableName.tbl_dmbenhvien;
                arrField = new string[] {"mabv", "tenbv", "xoa"};
                arrType = new NpgsqlDbType[] {NpgsqlDbType.Varchar, NpgsqlDbType.Varchar, NpgsqlDbType.Numeric};
                // The row is written only when GetBenhVien finds no hospital with this code. An
                // existing code is left unchanged, yet the method still commits and returns true.
                if (this.GetBenhVien(dmbenhvien.Mabv) == null)
                {
                    // New rows get xoa = 2, which GetBenhVienBH does not filter out, since it
                    // drops only xoa = 1.
                    this.PgInsert(TableName, arrField, arrType, new object[] {dmbenhvien.Mabv, dmbenhvien.Tenbv, 2}, trans);
                }
                trans.Commit();
                result = true;
            }
            catch(Exception ex) {
                trans.Rollback();
                throw ex;
            }
            finally
            {
                trans.Dispose();
            }
            return result;
        }

       
    }
}
