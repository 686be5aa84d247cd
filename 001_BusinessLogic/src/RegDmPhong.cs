using System;
using System.Collections;
using System.Data;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    /// <summary>
    /// Room lookups, queue numbers and counter assignment; every call goes straight to the adapter.
    /// </summary>
    public class RegDmPhong
    {

        protected DmPhongAdapter objDmPhongAdapter = new DmPhongAdapter();
        /// <summary>
        /// Read-only property: callers can change fields of this entity but cannot replace it.
        /// </summary>
        protected DmPhong objDmPhong = new DmPhong();
        public DmPhong dmphong
        {
            get
            {
                return objDmPhong;
            }
        }

        /// <summary>
        /// in Ds tiep don ban
        /// </summary>
        /// <param name="maphong"></param>
        /// <returns></returns>
        public string Find_Madv(string maphong)
        {
            return objDmPhongAdapter.FindMaDv(maphong);
        }

        /// <summary>
        /// Ten phong
        /// </summary>
        /// <param name="maphong"></param>
        /// <returns></returns>
        public string GetSoPhong(string maphong)
        {
            return objDmPhongAdapter.GetSoPhong(maphong);
        }

        /// <summary>
        /// Lay ten khu
        /// </summary>
        /// <param name="maphong"></param>
        /// <returns></returns>
        public string GetMakv(string maphong)
        {
            return objDmPhongAdapter.GetMakv(maphong);
        }

        /// <summary>
        /// Lay phong kham can de thu ngoai mien giam
        /// </summary>
        /// <param name="pMaphong"></param>
        /// <returns></returns>
        public string dichVu(string pMaphong)
        {
            return objDmPhongAdapter.dichVu(pMaphong);
        }

        /// <summary>
        /// Update thời gian vào khám
        /// </summary>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public bool UpdateTTKham(DateTime pNgay)
        {
            // The date is the only input; which rows change is decided entirely by the adapter.
            return objDmPhongAdapter.UpdateTTKham(pNgay);

        }

        /// <summary>
        /// Lay benh nhan trong phong kham
        /// </summary>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public DataTable GetBNPhong(DateTime pNgay)
        {
            return objDmPhongAdapter.GetBNPhong(pNgay);
        }


        /// <summary>
        /// Lay ten phong
        /// </summary>
        /// <param name="pMaphong"></param>
        /// <returns></returns>
        public ArrayList GetTenPhong(string pMaphong)
        {
            return objDmPhongAdapter.GetTenPhong(pMaphong);
        }

        /// <summary>
        /// Lay ten phong
        /// </summary>
        /// <param name="pMaphong"></param>
        /// <returns></returns>
        public string GetTenPhongStr(string pMaphong)
        {
            return objDmPhongAdapter.GetTenPhongStr(pMaphong);
        }

        /// <summary>
        /// Lay ten phong
        /// </summary>
        /// <param name="pMaphong"></param>
        /// <returns></returns>
        public ArrayList GetTenPhongKham(string pMaphong)
        {
            return objDmPhongAdapter.GetTenPhongKham(pMaphong);
        }

        /// <summary>
        /// Lay ten phong
        /// </summary>
        /// <param name="pMaphong"></param>
        /// <param name="pMadv"></param>
        /// <returns></returns>
        public ArrayList GetTenPhongKham(string pMaphong, string pMadv)
        {
            // This overload also filters by unit code; the single-argument version does not.
            return objDmPhongAdapter.GetTenPhongKham(pMaphong, pMadv);
        }

        /// <summary>
        /// Lay phong
        /// </summary>
        /// <returns></returns>
        public DataTable GetPhong()
        {
            return objDmPhongAdapter.GetPhong();
        }

        /// <summary>
        /// Lay phong
        /// </summary>
        /// <param name="pMadv"></param>
        /// <returns></returns>
        public DataTable GetPhong(string pMadv)
        {
            // This overload filters by unit code; the parameterless GetPhong does not.
            return objDmPhongAdapter.GetPhong(pMadv);
        }

        /// <summary>
        /// Lay danh sach khoa
        /// </summary>
        /// <returns></returns>
        public DataTable GetKhoa()
        {
            return objDmPhongAdapter.GetKhoa();
        }

        /// <summary>
        /// Kiểm tra phòng có bệnh nhân nội trú không
        /// </summary>
        /// <returns></returns>
        public bool KtPhongTuDo(string pMaphong)
        {
            return objDmPhongAdapter.KtPhongTuDo(pMaphong);
        }

        /// <summary>
        /// So thu tu max cho dich vụ cls
        /// </summary>
        /// <returns></returns>
        public double GetMaxStt(string pMaphong)
        {
            // The value comes back as double, so callers that need an integer queue number must
            // round or convert it.
            return objDmPhongAdapter.GetMaxStt(pMaphong);
        }

        /// <summary>
        /// Cap nhat suc chua cho phong
        /// </summary>
        /// <param name="pMaPhong"></param>
        /// <param name="pSucChua"></param>
        /// <returns></returns>
        public bool UpdateSucChua(string pMaPhong, float pSucChua)
        {
            // The capacity is a float and is passed on unchecked, so zero or negative values reach
            // the adapter as given.
            return objDmPhongAdapter.UpdateSucChua(pMaPhong, pSucChua);
        }

        /// <summary>
        /// Lay ra thân nhan được tao mặc định cho phòng PR khi rút gọn
        /// </summary>
        /// <param name="pMaphong"></param>
        /// <returns></returns>
        public string GetThanNhanTao(string pMaphong)
        {
            return objDmPhongAdapter.GetThanNhanTao(pMaphong);
        }

        /// <summary>
        /// Ten don vi
        /// </summary>
        /// <param name="pMadv"></param>
        /// <returns></returns>
        public string GetTenDonVi(string pMadv)
        {
            return objDmPhongAdapter.GetTenDonVi(pMadv);
        }

        /// <summary>
        /// Lay phong kham chuyen khoa
        /// </summary>
        /// <param name="maphong"></param>
        /// <returns></returns>
        public string GetKBChuyenKhoa(string maphong)
        {
            return objDmPhongAdapter.GetKBChuyenKhoa(maphong);
        }

        /// <summary>
        /// CHuyen khoa cua phong
        /// </summary>
        /// <param name="pMaPhong"></param>
        /// <returns></returns>
        public string GetChuyenKhoa(string pMaPhong)
        {
            return objDmPhongAdapter.GetChuyenKhoa(pMaPhong);
        }

        /// <summary>
        /// Hien thi danh sach cac phong dieu chuyen
        /// </summary>
        /// <param name="pMaphong"></param>
        /// <returns></returns>
        public ArrayList GetPhongDieuChuyen(string pMaphong)
        {
            return objDmPhongAdapter.GetPhongDieuChuyen(pMaphong);
        }

        /// <summary>
        /// Gan ban,
        /// </summary>
        /// <param name="pTenMay"></param>
        /// <param name="pTenMayW"></param>
        /// <param name="pBan"></param>
        /// <returns></returns>
        public bool UpdateBan(string pTenMay, string pTenMayW, decimal pBan)
        {
            // The counter is identified by two machine names together; both are passed through
            // unchanged.
            return objDmPhongAdapter.UpdateBan(pTenMay, pTenMayW, pBan);
        }

        /// <summary>
        /// Ma cls loai tru theo don vi
        /// </summary>
        /// <param name="pMadvhd"></param>
        /// <returns></returns>
        public string GetMaclsLoaiTru(string pMadvhd)
        {
            return objDmPhongAdapter.GetMaclsLoaiTru(pMadvhd);
        }

        /// <summary>
        /// Ma phong theo so phong
        /// </summary>
        /// <param name="pSoPhong"></param>
        /// <returns></returns>
        public string GetDmPhongBySoPhong(string pSoPhong)
        {
            return objDmPhongAdapter.GetDmPhongBySoPhong(pSoPhong);
        }
    }
}
