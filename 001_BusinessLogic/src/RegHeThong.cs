using System;
using System.Collections;
using System.Data;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    /// <summary>
    /// System settings, queue-number ranges by zone and counter, serial port and display settings,
    /// and logs.
    /// </summary>
    public class RegHeThong
    {

        protected HeThongAdapter objSystemAdapter = new HeThongAdapter();
        protected HeThong objSystem = new HeThong();
        public HeThong system
        {
            get { return objSystem; }
            set { objSystem = value; }
        }

        /// <summary>
        /// Lấy tham số hệ thống
        /// </summary>
        /// <returns></returns>
        public Hashtable GetSystem() { return objSystemAdapter.GetSystem(); }
        /// <summary>
        /// Overload for a single setting name; the parameterless version returns every setting.
        /// </summary>
        public Hashtable GetSystem(string pThamSo) { return objSystemAdapter.GetSystem(pThamSo); }

        /// <summary>
        /// Server time is returned as object; callers must cast it and check for null.
        /// </summary>
        public object GetTimeSystem()       { return objSystemAdapter.GetTimeSystem();  }

        public  string GetMaxPhienBan(string pTenModule)    {   return objSystemAdapter.GetMaxPhienBan(pTenModule);    }

        public Hashtable GetNgayThongKe(string pThangNam)   {   return objSystemAdapter.GetNgayThongKe(pThangNam); }

        /// <summary>
        /// Insert tham số mới
        /// </summary>
        /// <param name="pTents"></param>
        /// <param name="pDienGiai"></param>
        /// <param name="pGiaTri"></param>
        /// <param name="pLoai"></param>
        /// <param name="pModule"></param>
        /// <returns></returns>
        public bool InsThamSo(string pTents, string pDienGiai, int pGiaTri, int pLoai, int pModule) { return objSystemAdapter.InsThamSo(pTents, pDienGiai, pGiaTri, pLoai, pModule); }

        /// <summary>
        /// Same insert as the int overload above, but the value is stored from a string.
        /// </summary>
        public bool InsThamSo(string pTents, string pDienGiai, string pGiaTri, int pLoai, int pModule) { return objSystemAdapter.InsThamSo(pTents, pDienGiai, pGiaTri, pLoai, pModule); }

        /// <summary>
        /// Update cấu trúc
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public bool UpdTructure(string sql)     {    return objSystemAdapter.UpdTructure(sql);   }


        /// <summary>
        /// Kiểm tra cấu trúc đã được update hay chưa
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public bool CheckTructure(string sql)       {    return objSystemAdapter.CheckTructure(sql); }

        public bool UpdThamSoVanTay() { return objSystemAdapter.UpdThamSoVanTay(); }

        /// <summary>
        /// Lay nhat ky su dung he thong
        /// </summary>
        /// <param name="pTuNgay"></param>
        /// <param name="pDenNgay"></param>
        /// <param name="pModule"></param>
        /// <returns></returns>
        public DataTable GetNhatKy(DateTime pTuNgay, DateTime pDenNgay, string pModule)
        {
            return objSystemAdapter.GetNhatKy(pTuNgay, pDenNgay, pModule);
        }


        /// <summary>
        /// Lay ngay max
        /// </summary>
        /// <returns></returns>
        public object GetNgayLVMax(string pThangKT)
        {
            return objSystemAdapter.GetNgayLVMax(pThangKT);
        }


        /// <summary>
        /// Giá trị max của phân khu hiện tại
        /// </summary>
        /// <returns></returns>
        public object GetPhanKhuMax()
        {
            return objSystemAdapter.GetPhanKhuMax();
        }

        /// <summary>
        /// Số max theoo ban
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetSoMax(decimal pPhanKhu, DateTime pNgay)
        {
            // Zone is decimal here but string in GetSoMaxPhucVu and UpdateDocSo, so callers must
            // convert between the two forms.
            return objSystemAdapter.GetSoMax(pPhanKhu, pNgay);
        }

        /// <summary>
        /// Số max theoo ban
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetSoMaxPhucVu(string pPhanKhu, DateTime pNgay)
        {
            return objSystemAdapter.GetSoMaxPhucVu(pPhanKhu, pNgay);
        }

        public string GetPhanKhu(string pTenMayW)
        {
            return objSystemAdapter.GetPhanKhu(pTenMayW);
        }

        /// <summary>
        /// Từ số
        /// </summary>
        /// <param name="pTenMayW"></param>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetTuSo(string pTenMayW, decimal pPhanKhu, DateTime pNgay)
        {
            // The range start per machine pairs with GetDenSo; UpdateDocSo writes both ends
            // together.
            return objSystemAdapter.GetTuSo(pTenMayW, pPhanKhu, pNgay);
        }

        /// <summary>
        /// Lay tu so theo phong
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pBan"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetTuSoTheoBan(decimal pPhanKhu, decimal pBan, DateTime pNgay)
        {
            return objSystemAdapter.GetTuSoTheoBan(pPhanKhu, pBan, pNgay);
        }

        /// <summary>
        /// Đến số
        /// </summary>
        /// <param name="pTenMayW"></param>
        /// <param name="pPhanKhu"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetDenSo(string pTenMayW, decimal pPhanKhu, DateTime pNgay)
        {
            return objSystemAdapter.GetDenSo(pTenMayW, pPhanKhu, pNgay);
        }

        /// <summary>
        /// Đến số theo ban
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pBan"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public object GetDenSoTheoBan(decimal pPhanKhu, decimal pBan, DateTime pNgay)
        {
            return objSystemAdapter.GetDenSoTheoBan(pPhanKhu, pBan, pNgay);
        }

        public Hashtable GetTuSoDenSo(decimal pPhanKhu, DateTime pNgay)
        {
            return objSystemAdapter.GetTuSoDenSo(pPhanKhu, pNgay);
        }

        /// <summary>
        /// Update đọc số
        /// </summary>
        /// <param name="pTenMayW"></param>
        /// <param name="pPhanKhu"></param>
        /// <param name="pTuSo"></param>
        /// <param name="pDenSo"></param>
        /// <returns></returns>
        public bool UpdateDocSo(string pTenMayW, string pPhanKhu, decimal pTuSo, decimal pDenSo)
        {
            // The start and end are written together; this code does not check that pTuSo is no
            // greater than pDenSo.
            return objSystemAdapter.UpdateDocSo(pTenMayW, pPhanKhu, pTuSo, pDenSo);
        }

        /// <summary>
        /// Update đọc số theo ban
        /// </summary>
        /// <param name="pPhanKhu"></param>
        /// <param name="pBan"></param>
        /// <param name="pTuSo"></param>
        /// <param name="pDenSo"></param>
        /// <returns></returns>
        public bool UpdateDocSoTheoBan(string pPhanKhu, decimal pBan, decimal pTuSo, decimal pDenSo)
        {
            // Counter-based version of UpdateDocSo, paired with GetTuSoTheoBan and
            // GetDenSoTheoBan.
            return objSystemAdapter.UpdateDocSoTheoBan(pPhanKhu, pBan, pTuSo, pDenSo);
        }

        public string GetCom(string pTenMay, string pTenMayW)
        {
            return objSystemAdapter.GetCom(pTenMay, pTenMayW);
        }
        public string GetLed(string pPhanKhu)
        {
            return objSystemAdapter.GetLed(pPhanKhu);
        }
        public bool UpdateCom(string pTenMay, string pTenMayW, string pCom)
        {
            return objSystemAdapter.UpdateCom(pTenMay, pTenMayW, pCom);
        }


        /// <summary>
        /// Kiểm tra file để xóa
        /// </summary>
        /// <param name="path"></param>
        public void GetFILE(string path)
        {
            // Returns nothing; any result or error is handled inside the adapter.
            objSystemAdapter.GetFILE(path);
        }

        public object GetReport()
        {
            return objSystemAdapter.GetReport();
        }

        /// <summary>
        /// Danh sách đơn vị hành chính
        /// </summary>
        /// <returns></returns>
        public DataTable GetDonViHd()
        {
            return objSystemAdapter.GetDonViHd();
        }

        public DataTable GetXacNhanChuyenKhoan()
        {
            return objSystemAdapter.GetXacNhanChuyenKhoan();
        }
        /// <summary>
        /// Tìm mã ICD
        /// </summary>
        /// <param name="pMaICD"></param>
        /// <returns></returns>
        public ArrayList FindICD(string pMaICD)
        {
            return objSystemAdapter.FindICD(pMaICD);
        }


        /// <summary>
        /// Hien thi so ban
        /// </summary>
        /// <param name="pMaPhong"></param>
        /// <returns></returns>
        public int GetSoBan(string pMaPhong)
        {
            return objSystemAdapter.GetSoBan(pMaPhong);
        }

        /// <summary>
        /// Thay doi vi tri 2 ban ghi khi move
        /// </summary>
        /// <param name="pIdUp"></param>
        /// <param name="pSttUp"></param>
        /// <param name="pIdDown"></param>
        /// <param name="pSttDown"></param>
        /// <returns></returns>
        public DataTable moveUpDownNoiCap(string pIdUp, int pSttUp, string pIdDown, int pSttDown)
        {
            // Swaps the order of two rows; both ids and both order numbers must be given.
            return objSystemAdapter.moveUpDownNoiCap(pIdUp, pSttUp, pIdDown, pSttDown);
        }
    }
}
