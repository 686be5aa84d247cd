/*
 * Looks up names and lists by code, passing each argument unchanged to one adapter owned by the
 * instance.
 */
using System.Collections;
using DataAccess.Adapters;
using DataAccess.Entities;

namespace BusinessLogic
{
    public class RegDmNghe
    {
        protected DmNgheAdapter objNgheAdapter = new DmNgheAdapter();
        public string FindTenNghe(string pManghe)
        {
            return objNgheAdapter.FindTenNghe(pManghe);
        }

        public ArrayList GetNghe(string pManghe)
        {
            return objNgheAdapter.GetNghe(pManghe);
        }
    }
}
