/*
 * Forwards lookups by code to one adapter created with each instance and returns whatever it
 * gives, unknown codes included.
 */
using System.Collections;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    public class RegDmTonGiao
    {
        protected DmTonGiaoAdapter objTonGiaoAdapter = new DmTonGiaoAdapter();

        /// <summary>
        /// Lấy tên tôn giáo
        /// </summary>
        /// <param name="pMatg"></param>
        /// <returns></returns>
        public  string FindTenTonGiao(string pMatg)
        {
            return objTonGiaoAdapter.FindTenTonGiao(pMatg);
        }

        /// <summary>
        /// Takes the same code as the name lookup but returns the adapter's list form.
        /// </summary>
        public ArrayList GetTonGiao(string pMatg)   {   return objTonGiaoAdapter.GetTonGiao(pMatg); }
    }
}
