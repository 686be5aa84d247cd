using System.Collections;
using System.Data;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    /// <summary>
    /// Ethnicity lookups; GetData forwards to the adapter's GetTable, so the names differ between
    /// layers.
    /// </summary>
    public class RegDmDanToc
    {
        protected DmDanTocAdapter objDanTocAdapter = new DmDanTocAdapter();

        /// <summary>
        /// Lấy tên dân tộc
        /// </summary>
        /// <param name="pMadt"></param>
        /// <returns></returns>
        public  string FindTenDanToc(string pMadt)
        {
            return objDanTocAdapter.FindTenDanToc(pMadt);
        }
        /// <summary>
        /// Lấy tất cả các danh tộc để làm comboBox
        /// </summary>
        /// <returns></returns>
        public DataTable GetData() {   return objDanTocAdapter.GetTable();  }


        /// <summary>
        /// Lấy danh tộc
        /// </summary>
        /// <param name="pMadt"></param>
        /// <returns></returns>
        public ArrayList GetDanToc(string pMadt)    {   return objDanTocAdapter.GetDanToc(pMadt);   }
    }
}
