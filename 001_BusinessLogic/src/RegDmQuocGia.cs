using System.Collections;
using System.Data;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    /// <summary>
    /// Country, staff-type and administrative-unit lookups; the entity is exposed read-only and no
    /// method here uses it.
    /// </summary>
    public class RegDmQuocGia
    {
       
        protected QuocGiaAdapter objQuocGiaAdapter = new QuocGiaAdapter();
        protected DmQuocGia objQuocGia = new DmQuocGia();
        public DmQuocGia quocgia 
        {
            get {   return objQuocGia; }        
        }

        /// <summary>
        /// Lấy danh sách quoc gia
        /// </summary>
        /// <returns></returns>
        public DataTable GetQuocGia()      {   return objQuocGiaAdapter.GetData() ;    }
        
        /// <summary>
        /// Lấy danh sách loai can bộ
        /// </summary>
        /// <returns></returns>
        public DataTable GetLoaiCB()        {   return objQuocGiaAdapter.GetLoaiCB();   }

        /// <summary>
        /// Lấy thông tin đơn vị hành chính
        /// </summary>
        /// <param name="pMaDonViHd"></param>
        /// <returns></returns>
        public ArrayList GetDonViHd (string pMaDonViHd)     {   return objQuocGiaAdapter.GetDonViHd(pMaDonViHd);    }

        /// <summary>
        /// Lấy thông tin đơn vị hành chính
        /// </summary>
        /// <param name="pMaDonViHd"></param>
        /// <returns></returns>
        public Hashtable GetDonViHdH(string pMaDonViHd)     {   return objQuocGiaAdapter.GetDonViHdH(pMaDonViHd);   }

        /// <summary>
        /// Lấy thông tin phòng ban hành chính
        /// </summary>
        /// <param name="pMaDonViHd"></param>
        /// <returns></returns>
        public  ArrayList GetPhongBanHd(string pMaDonViHd)  {   return objQuocGiaAdapter.GetPhongBanHd(pMaDonViHd);  }

        /// <summary>
        /// Used to fill a combo box; there is no filter argument, unlike GetDonViHd and
        /// GetDonViHdH.
        /// </summary>
        public DataTable GetDonViHdComBo() {   return objQuocGiaAdapter.GetDonViHdComBo();  }
    }
}
