/*
 * Routes lookups to one DmCLSAdapter, passing arguments unchanged and returning the adapter's
 * DataTable, Hashtable, string, bool or int as is. GetCls and GetTienCK each have two overloads
 * chosen by argument list, and the dmcls entity is exposed through its property but read by no
 * method here.
 */
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using DataAccess.Adapters;
using DataAccess.Entities;

namespace BusinessLogic
{
    /// <summary>
    /// Summary description for dm_cls.
    /// </summary>
    public class RegDmCLS
    {
        protected DmCLSAdapter objDmCLSAdapter = new DmCLSAdapter();
        protected DataAccess.Entities.DmCLS objDmCLS = new DataAccess.Entities.DmCLS();
        public DataAccess.Entities.DmCLS dmcls
        {
            get { return objDmCLS; }
            set { objDmCLS = value; }
        }

        /// <summary>
        /// This four-argument GetCls returns a table, while the two-string overload below returns a
        /// Hashtable for one code, so the argument list decides the shape of the result.
        /// </summary>
        public DataTable GetCls(int pGioiTinh, double pTiLe, string pTT37, bool pKhongLayCongKham)
        {
            return objDmCLSAdapter.GetCls(pGioiTinh, pTiLe, pTT37, pKhongLayCongKham);
        }

        public DataTable GetMaLoai(string pKho)
        {
            return objDmCLSAdapter.GetMaLoai(pKho);
        }

        public DataTable GetPhieuYC(string pKho)
        {
            return objDmCLSAdapter.GetPhieuYC(pKho);
        }

        public string GetTenCls(string pMaCls)
        {
            return objDmCLSAdapter.GetTenCls(pMaCls);
        }

        public Hashtable GetCls(string pMaCls, string pTT37)
        {
            return objDmCLSAdapter.GetCls(pMaCls, pTT37);
        }

        public DataTable GetTienCK(string pTT37)
        {
            return objDmCLSAdapter.GetTienCK(pTT37);
        }

        /// <summary>
        /// Three strings select this overload; the single-string GetTienCK above returns a
        /// DataTable instead.
        /// </summary>
        public Hashtable GetTienCK(string pMabn, string pMakb, string pTT37)
        {
            return objDmCLSAdapter.GetTienCK(pMabn, pMakb, pTT37);
        }

        public DataTable GetCLSCon(string pMaCls, int pGioiTinh, string pTT37)
        {
            return objDmCLSAdapter.GetCLSCon(pMaCls, pGioiTinh, pTT37);
        }

        public bool KtGioiTinh(string pMaCls, int pGioiTinh)
        {
            return (objDmCLSAdapter.KtGioiTinh(pMaCls, pGioiTinh));
        }

        public Hashtable GetTCK(string pMaCls)
        {
            return objDmCLSAdapter.GetTCK(pMaCls);
        }

        /// <summary>
        /// Returns the adapter's int unchanged.
        /// </summary>
        public int GetThucHien(string pMaCls)
        {
            return objDmCLSAdapter.GetThucHien(pMaCls);
        }
    }
}
