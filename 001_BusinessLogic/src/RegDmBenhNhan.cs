/*
 * Exposes patient-record operations by forwarding each public method to one DmBenhNhanAdapter
 * instance, passing arguments through unchanged and returning the adapter's result without further
 * processing. Most methods take their inputs only from their parameters. UpdateDaKham,
 * AddBenhNhan, UpdBenhNhan and Cancel instead hand the adapter the entity held in benhnhan, so a
 * caller must fill or assign that entity before calling them. Each instance starts with its own
 * adapter and its own freshly constructed entity. No method here catches exceptions, so adapter
 * failures reach the caller directly.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using Microsoft.Win32;
using DataAccess.Adapters;

namespace BusinessLogic
{
    /// <summary>
    /// Summary description for dm_benhnhan.
    /// </summary>
    public class RegDmBenhNhan
    {
        /// <summary>
        /// Created once per instance and used by every method; no member of this class reassigns it
        /// after construction.
        /// </summary>
        protected DmBenhNhanAdapter objBenhNhanAdapter = new DmBenhNhanAdapter();
        /// <summary>
        /// The record the four write methods send to the adapter; it starts as a freshly
        /// constructed entity, so a write call made before any data is set passes that default
        /// entity along.
        /// </summary>
        protected DataAccess.Entities.DmBenhNhan objBenhNhan = new DataAccess.Entities.DmBenhNhan();
        /// <summary>
        /// The setter replaces the held record outright, and whatever it last stored, including
        /// null, is what the next write call hands to the adapter.
        /// </summary>
        public DataAccess.Entities.DmBenhNhan benhnhan
        {
            get { return objBenhNhan; }
            set { objBenhNhan = value; }
        }

        /// <summary>
        /// Takes all four values as strings and forwards them in the same order; the bool comes
        /// straight from the adapter, with no trimming or null checks applied here.
        /// </summary>
        public bool KtBNTuongTu(string pHoLot, string pTen, string pNamSinh, string pGioiTinh)
        {
            return (objBenhNhanAdapter.KtBNTuongTu(pHoLot, pTen, pNamSinh, pGioiTinh));
        }

        /// <summary>
        /// The single code goes to the adapter unchanged and its bool is returned as is.
        /// </summary>
        public bool CheckMaxa(string pMaxa)
        {
            return (objBenhNhanAdapter.CheckMaxa(pMaxa));
        }

        /// <summary>
        /// Only pMakb is passed; unlike KtChuyenPhong further down, no patient, service or room
        /// codes are involved.
        /// </summary>
        public bool CheckBNChuyenPhong(string pMakb)
        {
            return objBenhNhanAdapter.CheckBNChuyenPhong(pMakb);
        }

        /// <summary>
        /// An empty or null string is forwarded like any other value, so how it is treated is left
        /// to the adapter.
        /// </summary>
        public bool KtBNDienThoai(string pDienThoai)
        {
            return (objBenhNhanAdapter.KtBNDienThoai(pDienThoai));
        }

        public bool KtExistBN(string pMabn)
        {
            return (objBenhNhanAdapter.KtExistBN(pMabn));
        }
        /// <summary>
        /// Takes no arguments and does not touch the held benhnhan entity, so what it updates is
        /// decided by the adapter alone.
        /// </summary>
        public bool UpdateDoiTuong()
        {
            return (objBenhNhanAdapter.UpdateDoiTuong());
        }

        public DataTable GetTTBenhNhanTheoMaBN(string pMabn)
        {
            return objBenhNhanAdapter.GetTTBenhNhanTheoMaBN(pMabn);
        }

        /// <summary>
        /// Same shape as GetTTBenhNhanTheoMaBN but keyed by a different string; both return the
        /// adapter's DataTable directly.
        /// </summary>
        public DataTable GetTTBenhNhanTheoMaThe(string pMaThe)
        {
            return objBenhNhanAdapter.GetTTBenhNhanTheoMaThe(pMaThe);
        }

        /// <summary>
        /// Returns a string rather than a table; whatever the adapter gives for an unmatched value,
        /// including null, reaches the caller unchanged.
        /// </summary>
        public string GetMaBn(string pMaThe)
        {
            return objBenhNhanAdapter.GetMaBn(pMaThe);
        }

        /// <summary>
        /// No filter parameters: the adapter alone decides which rows the returned table holds.
        /// </summary>
        public DataTable InDSBenhNhan()
        {
            return (objBenhNhanAdapter.InDSBenhNhan());
        }

        public DataTable GetTTBenhNhan(string pMaBn)
        {
            return (objBenhNhanAdapter.GetTTBenhNhan(pMaBn));
        }

        /// <summary>
        /// Both strings are forwarded positionally, pMaBn first and pDoiTuong second, so swapping
        /// them at the call site still compiles.
        /// </summary>
        public DataTable GetDSBenhNhan(string pMaBn, string pDoiTuong)
        {
            return (objBenhNhanAdapter.GetDSBenhNhan(pMaBn, pDoiTuong));
        }

        /// <summary>
        /// pField and pValue are passed as separate strings together with the bVanTay flag, so the
        /// caller chooses the column and the adapter interprets it.
        /// </summary>
        public DataTable FilterDSBenhNhan(string pField, string pValue, bool bVanTay)
        {
            return (objBenhNhanAdapter.FilterDSBenhNhan(pField, pValue, bVanTay));
        }

        /// <summary>
        /// The DateTime is passed with its time part intact, since nothing here truncates it.
        /// </summary>
        public DataTable GetBenhNhan(string pMabn, string pMakb, DateTime pNgay)
        {
            return (objBenhNhanAdapter.GetBenhNhan(pMabn, pMakb, pNgay));
        }

        public DataTable GetBenhNhanSms(DateTime pNgay)
        {
            return (objBenhNhanAdapter.GetBenhNhanSms(pNgay));
        }

        /// <summary>
        /// pNhaCC is an int forwarded unchanged after the date.
        /// </summary>
        public DataTable GetBenhNhanWeb(DateTime pNgay, int pNhaCC)
        {
            return (objBenhNhanAdapter.GetBenhNhanWeb(pNgay, pNhaCC));
        }
        public DataTable GetBenhNhanKSKWeb(string pMadvhd, DateTime pNgay)
        {
            return (objBenhNhanAdapter.GetBenhNhanKSKWeb(pMadvhd, pNgay));
        }

        public DataTable GetCLSKSKWeb(string pMabn)
        {
            return (objBenhNhanAdapter.GetCLSKSKWeb(pMabn));
        }

        public DataTable GetCLSOnLine(string pMabn, string pId)
        {
            return (objBenhNhanAdapter.GetCLSOnLine(pMabn, pId));
        }

        /// <summary>
        /// Takes the same two arguments in the same order as GetBenhNhanKSKWeb and differs only in
        /// the adapter method it calls.
        /// </summary>
        public DataTable GetBenhNhanKSK(string pMadvhd, DateTime pNgay)
        {
            return (objBenhNhanAdapter.GetBenhNhanKSK(pMadvhd, pNgay));
        }

        /// <summary>
        /// Adds pMadvhd to the patient code, whereas GetCLSKSKWeb takes the patient code alone.
        /// </summary>
        public DataTable GetCLSKSK(string pMabn, string pMadvhd)
        {
            return (objBenhNhanAdapter.GetCLSKSK(pMabn, pMadvhd));
        }

        /// <summary>
        /// This six-argument overload mixes a date, two strings, an int and a bool, all forwarded
        /// in order; the two-argument GetBenhNhanDK further down calls a different adapter
        /// overload.
        /// </summary>
        public DataTable GetBenhNhanDK(DateTime pNgay, string pThangkt, string pNamkt, int pTaiKham, bool pKSK, string pMadvhd)
        {
            return (objBenhNhanAdapter.GetBenhNhanDK(pNgay, pThangkt, pNamkt, pTaiKham, pKSK, pMadvhd));
        }

        /// <summary>
        /// DaKham and TTKham share a signature and both return the adapter's int unchanged; this
        /// class gives no meaning to particular values.
        /// </summary>
        public int DaKham(string pMabn, string pMakb)
        {
            return (objBenhNhanAdapter.DaKham(pMabn, pMakb));
        }

        public int TTKham(string pMabn, string pMakb)
        {
            return (objBenhNhanAdapter.TTKham(pMabn, pMakb));
        }

        public DataTable GetPhongPass(string pMabn, string pMakb)
        {
            return objBenhNhanAdapter.GetPhongPass(pMabn, pMakb);
        }

        /// <summary>
        /// Four string codes forwarded positionally; since all share a type, their order at the
        /// call site is the only thing keeping each in its slot.
        /// </summary>
        public bool KtChuyenPhong(string pMabn, string pMakb, string pMadv, string pMaphong)
        {
            return objBenhNhanAdapter.KtChuyenPhong(pMabn, pMakb, pMadv, pMaphong);
        }

        /// <summary>
        /// Sends the held entity first, then the four arguments; the entity must already describe
        /// the intended record, since nothing here fills it in.
        /// </summary>
        public bool UpdateDaKham(bool pChinh, int pDakham, string pTenMay, DateTime pNgayLv)
        {
            return objBenhNhanAdapter.UpdateDaKham(objBenhNhan, pChinh, pDakham, pTenMay, pNgayLv);
        }

        /// <summary>
        /// Hands the held entity to the adapter's Insert together with the pStt and pDanhSach
        /// flags, and returns its bool as is.
        /// </summary>
        public bool AddBenhNhan(bool pStt, bool pDanhSach)
        {
            return (objBenhNhanAdapter.Insert(objBenhNhan, pStt, pDanhSach));
        }

        /// <summary>
        /// Same pattern as AddBenhNhan, but calls the adapter's Update with the two flags.
        /// </summary>
        public bool UpdBenhNhan(bool bDangKyKham, bool bChangePhong)
        {
            return (objBenhNhanAdapter.Update(objBenhNhan, bDangKyKham, bChangePhong));
        }

        /// <summary>
        /// Passes only the held entity, so the values currently in benhnhan are all the adapter
        /// receives for this call.
        /// </summary>
        public bool Cancel()
        {
            return (objBenhNhanAdapter.Cancel(objBenhNhan));
        }

        /// <summary>
        /// From here on the report methods take a date range plus filters and forward them
        /// positionally; because several parameters share a type, swapping two string or bool
        /// arguments compiles but requests a different report.
        /// </summary>
        public DataTable GetLoaiTienCK(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, string pDoiTuong, bool pDakham)
        {
            return objBenhNhanAdapter.GetLoaiTienCK(pTuNgay, pDenNgay, pMaPhong, pThangKT, pDoiTuong, pDakham);
        }
        /// <summary>
        /// pMabv comes first here, ahead of the date range, unlike the other report methods.
        /// </summary>
        public DataTable GetLuotDangKyBanDau(string pMabv, DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, string pNamKT, bool pBcQui)
        {
            return objBenhNhanAdapter.GetLuotDangKyBanDau(pMabv, pTuNgay, pDenNgay, pMaPhong, pThangKT, pNamKT, pBcQui);
        }

        /// <summary>
        /// Only the date range and the pBcQui flag are forwarded; there is no room or month filter.
        /// </summary>
        public DataTable GetLuotCapThe(DateTime pTuNgay, DateTime pDenNgay, bool pBcQui)
        {
            return objBenhNhanAdapter.GetLuotCapThe(pTuNgay, pDenNgay, pBcQui);
        }

        public DataTable GetLuotDangKyTheoPhong(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT, string pDoiTuong, bool pBcQui)
        {
            return (objBenhNhanAdapter.GetLuotDangKyTheoPhong(pTuNgay, pDenNgay, pThangKT, pNamKT, pDoiTuong, pBcQui));
        }

        public DataTable GetLuotDangKyTheoNoiGT(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT)
        {
            return (objBenhNhanAdapter.GetLuotDangKyTheoNoiGT(pTuNgay, pDenNgay, pMaPhong, pThangKT));
        }

        public DataTable GetLuotDangKyTheoHD(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT, bool pBcQui)
        {
            return (objBenhNhanAdapter.GetLuotDangKyTheoHD(pTuNgay, pDenNgay, pThangKT, pNamKT, pBcQui));
        }

        /// <summary>
        /// Takes no parameters, so callers cannot narrow it by date through this class.
        /// </summary>
        public DataTable GetLuotBenhNhanBSGD()
        {
            return (objBenhNhanAdapter.GetLuotBenhNhanBSGD());
        }

        public DataTable GetLuotKhamTheoPhongCuoi(DateTime pTuNgay, DateTime pDenNgay, string pThangKT)
        {
            return objBenhNhanAdapter.GetLuotKhamTheoPhongCuoi(pTuNgay, pDenNgay, pThangKT);
        }
        /// <summary>
        /// pDangKy is the extra bool that follows pThangKT.
        /// </summary>
        public DataTable GetLuotKhamTheoDanToc(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, bool pDangKy)
        {
            return objBenhNhanAdapter.GetLuotKhamTheoDanToc(pTuNgay, pDenNgay, pThangKT, pDangKy);
        }
        public DataTable GetLuotKhamTheoQuocGia(DateTime pTuNgay, DateTime pDenNgay, string pThangKT)
        {
            return objBenhNhanAdapter.GetLuotKhamTheoQuocGia(pTuNgay, pDenNgay, pThangKT);
        }

        public DataTable GetLuotKhamBenhTheoPhong(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT, string pDoiTuong, bool pBcQui)
        {
            return objBenhNhanAdapter.GetLuotKhamBenhTheoPhong(pTuNgay, pDenNgay, pThangKT, pNamKT, pDoiTuong, pBcQui);
        }

        public DataTable GetLuotDangKyTheoDiaPhuong(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, int pLoai)
        {
            return (objBenhNhanAdapter.GetLuotDangKyTheoDiaPhuong(pTuNgay, pDenNgay, pMaPhong, pThangKT, pBcQui, pLoai));
        }

        public DataTable GetLuotDangKyTheoGioiTinh(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, string pThongKe)
        {
            return (objBenhNhanAdapter.GetLuotDangKyTheoGioiTinh(pTuNgay, pDenNgay, pMaPhong, pThangKT, pBcQui, pThongKe));
        }

        public DataTable GetLuotKhamBenhTheoGioiTinh(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, string pThongKe)
        {
            return (objBenhNhanAdapter.GetLuotKhamBenhTheoGioiTinh(pTuNgay, pDenNgay, pMaPhong, pThangKT, pBcQui, pThongKe));
        }

        public DataTable GetLuotKhamBenhTheoNghe(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, string pDoiTuong)
        {
            return (objBenhNhanAdapter.GetLuotKhamBenhTheoNghe(pTuNgay, pDenNgay, pMaPhong, pThangKT, pDoiTuong));
        }

        public DataTable GetLuotKhamBenhTheoChucVu(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, string pDoiTuong)
        {
            return (objBenhNhanAdapter.GetLuotKhamBenhTheoChucVu(pTuNgay, pDenNgay, pMaPhong, pThangKT, pDoiTuong));
        }

        /// <summary>
        /// pTuoiTu and pTuoiDen are ints placed between the date range and the string filters;
        /// nothing here checks that the first is not larger than the second.
        /// </summary>
        public DataTable GetLuotKhamBenhTheoDoTuoi(DateTime pTuNgay, DateTime pDenNgay, int pTuoiTu, int pTuoiDen, string pMaPhong, string pThangKT, int pLoai)
        {
            return objBenhNhanAdapter.GetLuotKhamBenhTheoDoTuoi(pTuNgay, pDenNgay, pTuoiTu, pTuoiDen, pMaPhong, pThangKT, pLoai);
        }

        public DataTable GetLuotKhamBenhTheoThe(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT)
        {
            return (objBenhNhanAdapter.GetLuotKhamBenhTheoThe(pTuNgay, pDenNgay, pMaPhong, pThangKT));
        }

        public DataTable GetLuotNhapVienTheoPhong(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT, string pDoiTuong, bool pBcQui)
        {
            return (objBenhNhanAdapter.GetLuotNhapVienTheoPhong(pTuNgay, pDenNgay, pThangKT, pNamKT, pDoiTuong, pBcQui));
        }

        public DataTable GetLuotChuyenVienTheoPhong(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT, string pDoiTuong, bool pBcQui)
        {
            return (objBenhNhanAdapter.GetLuotChuyenVienTheoPhong(pTuNgay, pDenNgay, pThangKT, pNamKT, pDoiTuong, pBcQui));
        }

        /// <summary>
        /// Ten arguments, five of them bool; the order pBcQui, pTheoGio, pThucHien, pNhomNgay must
        /// match the adapter's exactly, since all four share a type.
        /// </summary>
        public DataTable GetLuotKhamTheoBacSi(DateTime pTuNgay, DateTime pDenNgay, bool pBacSi, string pMaDv, string pMaPhong, string pThangKT,
           bool pBcQui, bool pTheoGio, bool pThucHien, bool pNhomNgay)
        {
            return objBenhNhanAdapter.GetLuotKhamTheoBacSi(pTuNgay, pDenNgay, pBacSi, pMaDv, pMaPhong, pThangKT, pBcQui, pTheoGio, pThucHien, pNhomNgay);
        }

        public DataTable GetLuotKhamTheoNhomBenh(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, bool pTheoKhoa)
        {
            return objBenhNhanAdapter.GetLuotKhamTheoNhomBenh(pTuNgay, pDenNgay, pMaPhong, pThangKT, pBcQui, pTheoKhoa);
        }

        public DataTable GetChiDinhCLS(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, bool pDaThu, bool pDichVu, string pThongKe)
        {
            return (objBenhNhanAdapter.GetChiDinhCLS(pTuNgay, pDenNgay, pMaPhong, pThangKT, pBcQui, pDaThu, pDichVu, pThongKe));
        }

        /// <summary>
        /// pGroup is an int placed between pBcQui and three string filters.
        /// </summary>
        public DataTable GetChiDinhCLSCt(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, int pGroup, string pLoaiClsTru, string pDonViHd, string pDoiTuong)
        {
            return objBenhNhanAdapter.GetChiDinhCLSCt(pTuNgay, pDenNgay, pMaPhong, pThangKT, pBcQui, pGroup, pLoaiClsTru, pDonViHd, pDoiTuong);
        }

        /// <summary>
        /// Twenty-one parameters forwarded in declaration order; many are adjacent bools or ints,
        /// so a misordered call compiles cleanly but changes what is requested.
        /// </summary>
        public DataTable GetSoKhamBenh(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, string pNamKT, int pPtTtSkb,
            string pDoiTuong, int pKeySkb, bool pLoaiTruClsNoiTru, int pHdTheSkb, bool pLoaiTruClsKhongThanh, string pThongKe, bool pLoaiVT0Phi,
            bool pLoaiVTPhi, bool pLoaiBnNv, bool pLoaiToaMuaNgoai, bool pTheoDoTuoi, int pTuoiTu, int pTuoiDen, bool pLoaiTruThuocKhongThanh,
            bool pLoaiTruClsThanh)
        {
            // The argument list mirrors the signature one to one, so adding a parameter means
            // editing the signature, this call and the adapter together.
            return (objBenhNhanAdapter.GetSoKhamBenh(pTuNgay, pDenNgay, pMaPhong, pThangKT, pNamKT, pPtTtSkb, pDoiTuong, pKeySkb, pLoaiTruClsNoiTru,
            pHdTheSkb, pLoaiTruClsKhongThanh, pThongKe, pLoaiVT0Phi, pLoaiVTPhi, pLoaiBnNv, pLoaiToaMuaNgoai, pTheoDoTuoi, pTuoiTu, pTuoiDen, pLoaiTruThuocKhongThanh,
            pLoaiTruClsThanh));
        }
        /// <summary>
        /// Four arguments only: the date range, pThangKT and pNamKT.
        /// </summary>
        public DataTable GetDangKy24h(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKT)
        {
            return (objBenhNhanAdapter.GetDangKy24h(pTuNgay, pDenNgay, pThangKT, pNamKT));
        }

        public DataTable GetLuotKhamBenhTheoNhomICD(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui)
        {
            return (objBenhNhanAdapter.GetLuotKhamBenhTheoNhomICD(pTuNgay, pDenNgay, pMaPhong, pThangKT, pBcQui));
        }

        /// <summary>
        /// Nine arguments, with the pTheoPhong and pTreEm flags placed between pMaPhong and
        /// pThangKT.
        /// </summary>
        public DataTable GetThongKeBenh(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, bool pTheoPhong, bool pTreEm, string pThangKT, string pNamKT, bool pBcQui, string pThongKe)
        {
            return (objBenhNhanAdapter.GetThongKeBenh(pTuNgay, pDenNgay, pMaPhong, pTheoPhong, pTreEm, pThangKT, pNamKT, pBcQui, pThongKe));

        }

        public DataTable GetLuotNhapVien(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, bool pTheoGio)
        {
            return objBenhNhanAdapter.GetLuotNhapVien(pTuNgay, pDenNgay, pMaPhong, pThangKT, pBcQui, pTheoGio);
        }
        /// <summary>
        /// Returns a single DataRow rather than a table; no null check happens here, so callers
        /// receive whatever the adapter returns when nothing matches.
        /// </summary>
        public DataRow GetBNNhapVien(string pMaBn, string pMakb, string pMaba, bool pBant, bool pNvNgoaiTru)
        {
            return (objBenhNhanAdapter.GetBNNhapVien(pMaBn, pMakb, pMaba, pBant, pNvNgoaiTru));
        }

        /// <summary>
        /// Takes the same three key strings as KtDienBienNoiTru and also returns a single DataRow.
        /// </summary>
        public DataRow GetBNNoiTru(string pMaBn, string pMakb, string pMaBa)
        {
            return (objBenhNhanAdapter.GetBNNoiTru(pMaBn, pMakb, pMaBa));
        }

        /// <summary>
        /// pArrPhong is a single string, forwarded unchanged after pTinhTrang.
        /// </summary>
        public DataTable GetLuotBANgoaiTru(DateTime pTuNgay, DateTime pDenNgay, string pMadv, string pThangKT, bool pBcQui, bool pTheoGio, string pTinhTrang, string pArrPhong)
        {
            return (objBenhNhanAdapter.GetLuotBANgoaiTru(pTuNgay, pDenNgay, pMadv, pThangKT, pBcQui, pTheoGio, pTinhTrang, pArrPhong));
        }

        /// <summary>
        /// pMadt and two flags follow pBcQui, all passed through in order.
        /// </summary>
        public DataTable GetLuotChuyenVien(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, bool pBcQui, string pMadt, bool pLydo, bool pThongTu14)
        {
            return (objBenhNhanAdapter.GetLuotChuyenVien(pTuNgay, pDenNgay, pMaPhong, pThangKT, pBcQui, pMadt, pLydo, pThongTu14));
        }

        public DataTable GetLuotHenTaiKham(string pMaPhong, DateTime pTuNgay, DateTime pDenNgay, string pThangKT, bool pGioiHan)
        {
            return (objBenhNhanAdapter.GetLuotHenTaiKham(pMaPhong, pTuNgay, pDenNgay, pThangKT, pGioiHan));
        }

        /// <summary>
        /// Unlike the other report methods, the range bounds here are ints, not DateTime, so
        /// callers must pass them in the integer form the adapter expects.
        /// </summary>
        public DataTable GetSoPhauThuatThuThuat(int pTuNgay, int pDenNgay, string pThangKT, string pNamKT, string pMadv, string pMaPhong, bool pLoaiClsKhongThanh, string pSo)
        {
            return (objBenhNhanAdapter.GetSoPhauThuatThuThuat(pTuNgay, pDenNgay, pThangKT, pNamKT, pMadv, pMaPhong, pLoaiClsKhongThanh, pSo));
        }

        //Lay danh sach benh can nhap
        public DataTable GetBenhNhanDK(string pSoDk, DateTime dNgayLv)
        {
            // C# selects this overload over the six-argument GetBenhNhanDK when called with a
            // string and a DateTime.
            return objBenhNhanAdapter.GetBenhNhanDK(pSoDk, dNgayLv);
        }

        /// <summary>
        /// Returns the adapter's int as is; no arithmetic is done on it here.
        /// </summary>
        public int GetSottMax(DateTime dNgayLv, string pPhanKhu)
        {
            return objBenhNhanAdapter.GetSottMax(dNgayLv, pPhanKhu);
        }

        /// <summary>
        /// Adds pPhanKhu to the string-and-date arguments of the two-argument GetBenhNhanDK.
        /// </summary>
        public DataTable GetBenhNhanDKPhanKhu(string pSoDk, DateTime dNgayLv, string pPhanKhu)
        {
            return objBenhNhanAdapter.GetBenhNhanDKPhanKhu(pSoDk, dNgayLv, pPhanKhu);
        }

        /// <summary>
        /// Adds the pUuTien flag instead of a string filter.
        /// </summary>
        public DataTable GetBenhNhanDKTheoLoai(string pSoDk, DateTime dNgayLv, bool pUuTien)
        {
            return objBenhNhanAdapter.GetBenhNhanDKTheoLoai(pSoDk, dNgayLv, pUuTien);
        }

        /// <summary>
        /// RegDmDoiTuong has a GetDoiTuong with the same string signature, but the two calls go to
        /// different adapters.
        /// </summary>
        public Hashtable GetDoiTuong(string pMaDt)
        {
            return objBenhNhanAdapter.GetDoiTuong(pMaDt);
        }


        /// <summary>
        /// Takes a DataRow and a Hashtable supplied by the caller and does not use the held
        /// benhnhan entity.
        /// </summary>
        public bool UpdateChinhNhapVien(DataRow drOld, Hashtable htNew)
        {
            return objBenhNhanAdapter.UpdateChinhNhapVien(drOld, htNew);
        }

        public bool KtDienBienNoiTru(string pMabn, string pMakb, string pMaba)
        {
            return (objBenhNhanAdapter.KtDienBienNoiTru(pMabn, pMakb, pMaba));
        }

        /// <summary>
        /// Only the patient code is sent; the held entity is not involved.
        /// </summary>
        public bool CapThe(string pMabn)
        {
            return objBenhNhanAdapter.CapThe(pMabn);
        }

        /// <summary>
        /// Returns object, so callers must test and cast the value themselves.
        /// </summary>
        public object GetNgayCapThe(string pMabn)
        {
            return objBenhNhanAdapter.GetNgayCapThe(pMabn);
        }

        /// <summary>
        /// The three KSK summary methods take the same two strings and return DataSets, which can
        /// hold several tables.
        /// </summary>
        public DataSet GetTongHopKSK_HoaHoa(string pMadvhd, string pMaclsLoaiTru)
        {
            return objBenhNhanAdapter.GetTongHopKSK_HoaHoa(pMadvhd, pMaclsLoaiTru);
        }

        public DataSet GetTongHopKSK_PhuSanCT(string pMadvhd, string pMaclsLoaiTru)
        {
            return objBenhNhanAdapter.GetTongHopKSK_PhuSanCT(pMadvhd, pMaclsLoaiTru);
        }

        public DataSet GetTongHopKSK(string pMadvhd, string pMaclsLoaiTru)
        {
            return objBenhNhanAdapter.GetTongHopKSK(pMadvhd, pMaclsLoaiTru);
        }

        public DataTable GetBacSiKsk()
        {
            return objBenhNhanAdapter.GetBacSiKsk();
        }

        /// <summary>
        /// Nine staff codes forwarded positionally; all are strings, so order alone ties each code
        /// to its slot.
        /// </summary>
        public bool InsBacSiKsk(string pManv_Noi, string pManv_Ngoai, string pManv_San, string pManv_Mat, string pManv_Tmh, string pManv_Rhm, string pManv_DaLieu, string pManv_Cls, string pManv_KetLuan)
        {
            return objBenhNhanAdapter.InsBacSiKsk(pManv_Noi, pManv_Ngoai, pManv_San, pManv_Mat, pManv_Tmh, pManv_Rhm, pManv_DaLieu, pManv_Cls, pManv_KetLuan);
        }

        public DataTable GetTongHopBenhKSK(string pMadvhd)
        {
            return objBenhNhanAdapter.GetTongHopBenhKSK(pMadvhd);
        }

        /// <summary>
        /// Returns the adapter's int unchanged.
        /// </summary>
        public int GetTongBenhKSK(string pMadvhd)
        {
            return objBenhNhanAdapter.GetTongBenhKSK(pMadvhd);
        }

        /// <summary>
        /// The year argument is named pNamKt here and goes after pThangKT, as in the other reports.
        /// </summary>
        public DataTable GetThongKeNguyCoTeNga(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pNamKt, bool pBcQui)
        {
            return (objBenhNhanAdapter.GetThongKeNguyCoTeNga(pTuNgay, pDenNgay, pThangKT, pNamKt, pBcQui));
        }

        /// <summary>
        /// Lấy danh sách BN đang điều trị theo mã thẻ
        /// </summary>
        public DataTable GetBenhNhanDieuTriTheoMaThe(string pMathe)
        {
            // Single string forwarded; the adapter's DataTable is returned unchanged.
            return objBenhNhanAdapter.GetBenhNhanDieuTriTheoMaThe(pMathe);
        }
      
    }
}
