using System;
using System.Collections;
using System.Data;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    /// <summary>
    /// Login, password and doctor lookups; the entity field is the input for the calls that take no
    /// arguments.
    /// </summary>
    public class RegDmNhanVien
    {
        /// <summary>
        /// The adapter and entity are fixed per instance, so set dmnhanvien before calling ttLogin
        /// or UpdatePass.
        /// </summary>
        private DmNhanVienAdapter objDmNhanVienAdapter = new DmNhanVienAdapter();
        private DmNhanVien objDmNhanVien = new DmNhanVien();

        public DmNhanVien dmnhanvien
        {
            get { return objDmNhanVien; }
            set { objDmNhanVien = value; }
        }

        /// <summary>
        /// Kiểm tra thông tin login có đúng không
        /// </summary>
        /// <returns></returns>
        public Hashtable ttLogin()  {  return objDmNhanVienAdapter.TtLogin(objDmNhanVien);   }

        /// <summary>
        ///  Lấy danh sách Bác sĩ
        /// </summary>
        /// <returns></returns>
        public  DataTable GetDsBacSiKhongTruc()   {   return objDmNhanVienAdapter.GetDsBacSiKhongTruc();  }

        /// <summary>
        /// Lấy danh sách Bác sĩ
        /// </summary>
        /// <returns></returns>
        public  DataTable GetDsBacSi()    {  return objDmNhanVienAdapter.GetDsBacSi();    }

        /// <summary>
        /// Lấy tên Bác sĩ
        /// </summary>
        /// <param name="pMaBacSi"></param>
        /// <returns></returns>
        public Hashtable GetTenBacSi(string pMaBacSi)  {   return objDmNhanVienAdapter.GetTenBacSi(pMaBacSi);   }

        /// <summary>
        /// Đổi mật khẩu
        /// </summary>
        /// <returns></returns>
        public bool UpdatePass()     {    return objDmNhanVienAdapter.UpdatePass(objDmNhanVien);     }

        /// <summary>
        /// Returned as object because the adapter's type is passed through unchanged; callers must
        /// cast it themselves.
        /// </summary>
        public  object getChuKy(string pMaNv)     {  return  objDmNhanVienAdapter.GetChuKy(pMaNv);     }

        /// <summary>
        /// Hien thi bao cao to khai bhyt cho BS
        /// </summary>
        /// <param name="pMadt"></param>
        /// <param name="pManv"></param>
        /// <param name="pTuNgay"></param>
        /// <param name="pDenNgay"></param>
        public  DataTable GetChungTu(string pMadt,  string pManv,  DateTime pTuNgay,  DateTime pDenNgay)
        {
            // The date range is passed as given; the order of pTuNgay and pDenNgay is not checked
            // here.
            return objDmNhanVienAdapter.GetChungTu(pMadt, pManv, pTuNgay, pDenNgay);
        }

        /// <summary>
        /// Lay thong tin thuoc BS
        /// </summary>
        /// <param name="pSoHD"></param>
        /// <param name="pNgayLap"></param>
        /// <returns></returns>
        public  DataTable GetThuoc(string pSoHD, DateTime pNgayLap)
        {
            return  objDmNhanVienAdapter.GetThuoc(pSoHD, pNgayLap);
        }

        /// <summary>
        /// Lấy tên bs
        /// </summary>
        /// <param name="pManv"></param>
        /// <returns></returns>
        public  string getHoTenBs(string pManv)
        {
            return objDmNhanVienAdapter.getHoTenBs(pManv);
        }
    }
}
