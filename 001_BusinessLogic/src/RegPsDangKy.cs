using System;
using System.Collections;
using System.Data;
using DataAccess;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    /// <summary>
    /// Visit registration, follow-up checks, records numbers and SMS reminders; all logic lives in
    /// the adapter.
    /// </summary>
    public class RegPsDangKy
    {
        protected PsDangKyAdapter objPsDangKyAdapter = new PsDangKyAdapter();
        protected PsDangKy objPsDangKy = new PsDangKy();
        public PsDangKy psdangky
        {
            get { return objPsDangKy; }
            set { objPsDangKy = value; }
        }


        /// <summary>
        /// Kiểm tra các điều kiện trước khi đăng ký
        /// </summary>
        /// <returns></returns>
        public int KTBenhNhan(string pMathe, DateTime pNgay, bool pLoaiTruPhongTNT)
        {
            // Returns an int status code from the adapter and not a bool; callers must read its
            // meaning from the adapter.
            return objPsDangKyAdapter.KTBenhNhan(pMathe, pNgay, pLoaiTruPhongTNT);
        }

        /// <summary>
        /// So lan kham cua bn trong thang
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pLoai"></param>
        /// <param name="pThangKt"></param>
        /// <param name="pNamKt"></param>
        /// <returns></returns>
        public int SoLanKhamTrongThang(string pMabn, string pLoai, string pThangKt, string pNamKt)
        {
            // Month and year are passed as strings, in the same form the adapter and the other
            // month-keyed methods use.
            return objPsDangKyAdapter.SoLanKhamTrongThang(pMabn, pLoai, pThangKt, pNamKt);
        }

        /// <summary>
        /// Kiểm tra xem có phải là bệnh nhân tái khám không
        /// </summary>
        /// <returns></returns>
        public int KTBenhNhanTaiKham(string pMabn, string pMadt, string pMaba, DateTime pNgay)
        {
            // Returns an int code rather than a bool, like KTBenhNhan.
            return objPsDangKyAdapter.KTBenhNhanTaiKham(pMabn, pMadt, pMaba, pNgay);
        }


        /// <summary>
        /// Kiểm tra xem có phải là bệnh nhân xuất viện không
        /// </summary>
        /// <returns></returns>
        public bool KTBenhNhanXuatVien(string pMabn, string pMadt, DateTime pNgay)
        {
            return objPsDangKyAdapter.KTBenhNhanXuatVien(pMabn, pMadt, pNgay);
        }

        /// <summary>
        /// Kiểm tra xem bệnh nhân có nợ tiền không
        /// </summary>
        /// <returns></returns>
        public Hashtable KTBenhNhanNo(string pMabn)
        {
            // The result is a Hashtable of details, not a yes or no, so callers must read keys
            // from it.
            return objPsDangKyAdapter.KTBenhNhanNo(pMabn);
        }

        /// <summary>
        /// Kiem tra bn co hen tai kham
        /// </summary>
        /// <param name="pMabn"></param>
        /// <returns></returns>
        public  bool KTBNHenTaiKham(string pMabn)
        {
            return objPsDangKyAdapter.KTBNHenTaiKham(pMabn);
        }
        /// <summary>
        /// Kiem tra bn co xac nhan tk lan 2
        /// </summary>
        /// <param name="pMabn"></param>
        /// <returns></returns>
        public bool KTXacNhanLan2(string pMabn)
        {
            return objPsDangKyAdapter.KTXacNhanLan2(pMabn);
        }

        /// <summary>
        /// Kiem tra bn o da tai kham chua
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pNgaylv"></param>
        /// <returns></returns>
        public bool KTNgayTaiKham(string pMabn, DateTime pNgaylv)
        {
            return objPsDangKyAdapter.KTNgayTaiKham(pMabn, pNgaylv);
        }

        /// <summary>
        /// Lay bac si hen tai kham truoc
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <returns></returns>
        public string GetBacSiHen(string pMabn, string pMakb)
        {
            return objPsDangKyAdapter.GetBacSiHen(pMabn, pMakb);

        }
        /// <summary>
        /// Lay benh cuoi
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pNgaykcb"></param>
        /// <returns></returns>
        public string GetBenhCuoi(string pMabn, DateTime pNgaykcb)
        {
            return objPsDangKyAdapter.GetBenhCuoi(pMabn, pNgaykcb);

        }
        /// <summary>
        /// Tai kham
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMaPhong"></param>
        /// <param name="pNgaylv"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <param name="pDungHen"></param>
        /// <returns></returns>
        public bool XacNhanTaiKham(string pMabn, string pMaPhong, DateTime pNgaylv, string pThangkt, string pNamkt, bool pDungHen)
        {
            // pDungHen marks whether the follow-up visit came on the booked date; it is stored by
            // the adapter.
            return objPsDangKyAdapter.XacNhanTaiKham(pMabn, pMaPhong, pNgaylv, pThangkt, pNamkt, pDungHen);
        }

        /// <summary>
        /// Kiem tra trung ma benh nhan
        /// </summary>
        /// <param name="pMaBn"></param>
        /// <returns></returns>
        public bool KTTrungMaBn(string pMaBn)
        {
            // Checks for a duplicate patient code before a generated code is saved.
            return objPsDangKyAdapter.KTTrungMaBn(pMaBn);
        }

        /// <summary>
        /// Kiem tra trung ma kham
        /// </summary>
        /// <param name="pMaKb"></param>
        /// <returns></returns>
        public bool KTTrungMaKb(string pMaKb)
        {
            // Checks for a duplicate visit code; pairs with RegSoKB.GetMaKB.
            return objPsDangKyAdapter.KTTrungMaKb(pMaKb);
        }


        /// <summary>
        /// Kiểm tra cận lâm sàng được chỉ định trước đó
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <returns></returns>
        public bool KtThuNgoaiTru(string pMabn, string pMakb)
        {
            return objPsDangKyAdapter.KtThuNgoaiTru(pMabn, pMakb);
        }

        /// <summary>
        /// Lịch sử thuốc
        /// </summary>
        /// <param name="pMaBN"></param>
        /// <param name="pNgay"></param>
        /// <returns></returns>
        public DataTable GetLSThuoc(string pMaBN, DateTime pNgay)
        {
            return objPsDangKyAdapter.GetLSThuoc(pMaBN, pNgay);
        }

        /// <summary>
        /// Lấy tay cá loại bệnh quan khám gồc, thông thường, tái khám.
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pThangTruoc"></param>
        /// <param name="pNamTruoc"></param>
        /// <param name="pThang"></param>
        /// <param name="pNam"></param>
        /// <param name="pMathe"></param>
        /// <param name="pTK"></param>
        /// <returns></returns>
        public DataTable GetLichSuBenh(string pMabn, string pThangTruoc, string pNamTruoc, string pThang, string pNam, string pMathe, bool pTK)
        {
            // Two month and year pairs, one for the previous period and one for the current one,
            // all as strings; pTK switches the follow-up filter.
            return objPsDangKyAdapter.GetLichSuBenh(pMabn, pThangTruoc, pNamTruoc, pThang, pNam, pMathe, pTK);
        }

        /// <summary>
        /// Lịch sử kcb
        /// </summary>
        /// <returns></returns>
        public DataTable GetLSCLS(string pMaBN, DateTime pNgay)
        {
            return objPsDangKyAdapter.GetLSCLS(pMaBN, pNgay);
        }

        /// <summary>
        /// Danh sách chứng từ để in giấy cho BS
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pManv"></param>
        /// <param name="pNgayLap"></param>
        /// <returns></returns>
        public DataTable GetChungTu(string pMabn, string pMakb, string pManv, DateTime pNgayLap)
        {
            return objPsDangKyAdapter.GetChungTu(pMabn, pMakb, pManv, pNgayLap);
        }

        /// <summary>
        /// Lấy danh sách thuốc trong toa
        /// </summary>
        /// <param name="pSoHD"></param>
        /// <param name="pMabn"></param>
        /// <param name="pNgayLap"></param>
        /// <returns></returns>
        public DataTable GetToaThuoc(string pSoHD, string pMabn, DateTime pNgayLap)
        {
            return objPsDangKyAdapter.GetToaThuoc(pSoHD, pMabn, pNgayLap);
        }

        /// <summary>
        /// Lấy PhanTram thu KCB
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <returns></returns>
        public string GetPTThuHienTai(string pMabn, string pMakb)
        {
            // The percentage comes back as a string and must be parsed by the caller.
            return objPsDangKyAdapter.GetPTThuHienTai(pMabn, pMakb);
        }

        /// <summary>
        /// Lấy mã đơn vị hành chính
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <returns></returns>
        public string GetMaDvHd(string pMabn, string pMakb)
        {
            return objPsDangKyAdapter.GetMaDvHd(pMabn, pMakb);
        }

        /// <summary>
        /// Lấy tỷ lệ hỗ trợ của huyện
        /// </summary>
        /// <param name="pMadvhd"></param>
        /// <returns></returns>
        public double GetTiLeHd(string pMadvhd)
        {
            // Returned as a double ratio for the given administrative unit.
            return objPsDangKyAdapter.GetTiLeHd(pMadvhd);
        }


        /// <summary>
        /// Lấy bệnh nhân bệnh án ngoại trú
        /// </summary>
        /// <param name="pNgaylv"></param>
        /// <param name="pOpc"></param>
        /// <returns></returns>
        public DataTable GetBNBenhAnNgoaiTru(DateTime pNgaylv, bool pOpc)
        {
            return objPsDangKyAdapter.GetBNBenhAnNgoaiTru(pNgaylv, pOpc);
        }

        /// <summary>
        /// Đăng ký tái khám
        /// </summary>
        /// <param name="pDanhSach"></param>
        /// <param name="pMaPhong"></param>
        /// <param name="pNgayDk"></param>
        /// <param name="pTaikhoan"></param>
        /// <param name="pTenmay"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <param name="htCls"></param>
        /// <param name="pMaicd"></param>
        /// <param name="pKqcdoan"></param>
        /// <param name="pMaicdp"></param>
        /// <param name="pKqcdoanp"></param>
        /// <param name="pVelretra"></param>
        /// <returns></returns>
        public string DangKyTaiKhamBANT(DataTable pDanhSach, string pMaPhong, DateTime pNgayDk, string pTaikhoan, string pTenmay,
                 string pThangkt, string pNamkt, Hashtable htCls, string pMaicd, string pKqcdoan, string pMaicdp, string pKqcdoanp,
                bool pVelretra, string pTenPhong, string pLoaiPhong, bool pBH, double pTienCk, int pKhamDv, int pPsPhaiTra,
                string pMaNoiGt,
                string pNoiGt, int pOpc, int pMienChiTra, DateTime pNgayMienCt, int pTuyenxml,
                    int pBenhnhan_lao, string pMabv_dieutri_lao, DateTime? pNgaychungnhan_lao, bool pLaoLanhThuoc, string Socttd, string TrangThaiChuyenTuyen, DateTime? Tungaytd, DateTime? Denngaytd, string GiayLuuChuyenTuyen)
        {
            // The long argument list is passed on in the same order; when adding a parameter, keep
            // both lists aligned, because many adjacent arguments share a type and a swap would
            // still compile. The nullable dates may be null.
            return objPsDangKyAdapter.DangKyTaiKhamBANT(pDanhSach, pMaPhong, pNgayDk, pTaikhoan, pTenmay,
                 pThangkt, pNamkt, htCls, pMaicd, pKqcdoan, pMaicdp, pKqcdoanp,
                pVelretra, pTenPhong, pLoaiPhong, pBH, pTienCk
                , pKhamDv, pPsPhaiTra, pMaNoiGt, pNoiGt, pOpc, pMienChiTra, pNgayMienCt,
                    pTuyenxml, pBenhnhan_lao, pMabv_dieutri_lao, pNgaychungnhan_lao, pLaoLanhThuoc, Socttd, TrangThaiChuyenTuyen, Tungaytd, Denngaytd, GiayLuuChuyenTuyen);
        }


        /// <summary>
        /// Đăng ký khám sức khỏe (hộ lý, phục vụ), 
        /// khám thai
        /// </summary>
        /// <param name="pBenhNhan"></param>
        /// <param name="pMadt"></param>
        /// <param name="pMaPhong"></param>
        /// <param name="pNgayDk"></param>
        /// <param name="pTaikhoan"></param>
        /// <param name="pTenmay"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <returns></returns>
        public string DangKyKSKHopDong_PhuSanCT(DataRow pBenhNhan, string pMadt, string pMaPhong, DateTime pNgayDk,
                string pTaikhoan, string pTenmay, string pThangkt, string pNamkt, DataTable pCls,
                string pMaDanToc, string pMaTonGiao, string pMaNghe, string pMaChucVu, string pNoiCt, string pDiaChiNoiCt, bool pDaThu)
        {
            // Returns a string from the adapter, while the HoaHao variant returns a bool.
            return objPsDangKyAdapter.DangKyKSKHopDong_PhuSanCT(pBenhNhan, pMadt, pMaPhong, pNgayDk, pTaikhoan,
                pTenmay, pThangkt, pNamkt, pCls, pMaDanToc, pMaTonGiao, pMaNghe, pMaChucVu, pNoiCt, pDiaChiNoiCt, pDaThu);
        }

        /// <summary>
        /// Đăng ký khám sức khỏe (hoa hao)
        /// </summary>
        /// <param name="pBenhNhan"></param>
        /// <param name="pMakb"></param>
        /// <param name="pMadt"></param>
        /// <param name="pMaPhong"></param>
        /// <param name="pNgayDk"></param>
        /// <param name="pTaikhoan"></param>
        /// <param name="pTenmay"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <param name="pCls"></param>
        /// <param name="pMaDanToc"></param>
        /// <param name="pMaTonGiao"></param>
        /// <param name="pMaNghe"></param>
        /// <param name="pMaChucVu"></param>
        /// <param name="pNoiCt"></param>
        /// <param name="pDiaChiNoiCt"></param>
        /// <param name="pDaThu"></param>
        /// <returns></returns>
        public bool DangKyKSKHopDong_HoaHao(DataRow pBenhNhan, string pMakb, string pMadt, string pMaPhong, DateTime pNgayDk,
                string pTaikhoan, string pTenmay, string pThangkt, string pNamkt, DataTable pCls,
                string pMaDanToc, string pMaTonGiao, string pMaNghe, string pMaChucVu, string pNoiCt, string pDiaChiNoiCt, bool pDaThu)
        {
            // Takes the visit code from the caller, while the other health-check registration does
            // not.
            return objPsDangKyAdapter.DangKyKSKHopDong_HoaHao(pBenhNhan, pMakb, pMadt, pMaPhong, pNgayDk, pTaikhoan,
                pTenmay, pThangkt, pNamkt, pCls, pMaDanToc, pMaTonGiao, pMaNghe, pMaChucVu, pNoiCt, pDiaChiNoiCt, pDaThu);
        }

        /// <summary>
        /// Lấy chuẩn đoán
        /// </summary>
        /// <param name="pMaBN"></param>
        /// <param name="pMaKB"></param>
        /// <param name="pNgayLv"></param>
        /// <returns></returns>
        public string GetChuanDoan(string pMaBN, string pMaKB, DateTime pNgayLv)
        {
            return objPsDangKyAdapter.GetChuanDoan(pMaBN, pMaKB, pNgayLv);
        }


        /// <summary>
        /// Cập nhật đã in hày chưa
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pKhoa"></param>
        /// <returns></returns>
        public bool UpdateDaIn(string pMabn, string pMakb, bool pKhoa)
        {
            return objPsDangKyAdapter.UpdateDaIn(pMabn, pMakb, pKhoa);
        }

        /// <summary>
        /// Cập nhật đã đăng ký hay chưa
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMadvhd"></param>
        /// <returns></returns>
        public bool UpdateDaDangKy(string pMabn, string pMadvhd)
        {
            return objPsDangKyAdapter.UpdateDaDangKy(pMabn, pMadvhd);
        }

        /// <summary>
        /// Lấy ngày đkcb
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <returns></returns>
        public object GetNgayDk(string pMabn, string pMakb)
        {
            // Returned as object, because the date may be absent; callers must check for null or
            // DBNull before casting.
            return objPsDangKyAdapter.GetNgayDk(pMabn, pMakb);
        }

        /// <summary>
        /// Cấp số lưu trữ
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <returns></returns>
        public string CapSoLuuTru(string pMabn, string pMakb, string pThangkt, string pNamkt)
        {
            // Assigns an archive number within the given month and year; XoaSoLuuTru removes it
            // with the same keys.
            return objPsDangKyAdapter.CapSoLuuTru(pMabn, pMakb, pThangkt, pNamkt);
        }

        /// <summary>
        /// Xóa số lưu trữ
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pThangkt"></param>
        /// <param name="pNamkt"></param>
        /// <returns></returns>
        public bool XoaSoLuuTru(string pMabn, string pMakb, string pThangkt, string pNamkt)
        {
            return objPsDangKyAdapter.XoaSoLuuTru(pMabn, pMakb, pThangkt, pNamkt);
        }

        /// <summary>
        /// pDagoi is an int filter and pVip a flag; both are forwarded as given.
        /// </summary>
        public DataTable GetDanhSachSms(DateTime pNgay, string pMaPhong, string pThangkt, string pNamkt, int pDagoi, bool pVip)
        {
            return objPsDangKyAdapter.GetDanhSachSms(pNgay, pMaPhong, pThangkt, pNamkt, pDagoi, pVip);
        }

        /// <summary>
        /// Lay thong bao sms phong kham
        /// </summary>
        /// <param name="pTuNgay"></param>
        /// <param name="pDenNgay"></param>
        /// <returns></returns>
        public DataTable GetThongBaoSms(DateTime pTuNgay, DateTime pDenNgay)
        {
            return objPsDangKyAdapter.GetThongBaoSms(pTuNgay, pDenNgay);
        }

        /// <summary>
        /// Update đã xác nhận qua SMS hay chưa
        /// </summary>
        /// <param name="pMabn"></param>
        /// <param name="pMakb"></param>
        /// <param name="pNgaydk"></param>
        /// <param name="pNgayTaiKham"></param>
        /// <returns></returns>
        public bool UpdateSMS(string pMabn, string pMakb, DateTime pNgaydk, DateTime pNgayTaiKham)
        {
            // Both the registration date and the follow-up date are passed to identify which
            // reminder was confirmed.
            return objPsDangKyAdapter.UpdateSMS(pMabn, pMakb, pNgaydk, pNgayTaiKham);
        }

        public string getCapChuyenMon(string pMaicd)
        {
            return objPsDangKyAdapter.getCapChuyenMon(pMaicd);
        }

        public bool UpdateDiaChi(string pMabn, string pMaXa, string pDiaChi)
        {
            return objPsDangKyAdapter.UpdateDiaChi(pMabn, pMaXa, pDiaChi);
        }

    }
}
