/*
 * Holds a DmChucVuAdapter and forwards three single-string lookups to it, returning a string, an
 * ArrayList or a Hashtable exactly as received.
 */
using System.Data.SqlClient;
using System.Collections;
using DataAccess.Adapters;

namespace BusinessLogic
{
    /// <summary>
    /// Summary description for dm_chucvu.
    /// </summary>
    public class RegDmChucVu
    {
        protected DmChucVuAdapter objChucVuAdapter = new DmChucVuAdapter();

        /// <summary>
        /// Returns the adapter's string; no default is substituted here.
        /// </summary>
        public string FindTenCV(string pMacv)
        {
            return (objChucVuAdapter.FindTenCV(pMacv));
        }

        public ArrayList GetChucVu(string pMacv)
        {
            return objChucVuAdapter.GetChucVu(pMacv);
        }

        public Hashtable GetNoiGT(string pMaNoiGT)
        {
            return (objChucVuAdapter.GetNoiGT(pMaNoiGT));
        }

    }
}
