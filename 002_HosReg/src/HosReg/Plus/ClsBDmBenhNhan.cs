/*
 * Forwards every call to a ClsDDmBenhNhan instance created along with this object, adding no logic
 * of its own and passing each result back unchanged. Some methods take patient and visit codes as
 * arguments, while others read Mabn and Makb from the ClsEDmBenhNhan held behind the benhnhan
 * property. The two update methods hand that held object over whole. Callers that rely on the held
 * object must assign benhnhan first; otherwise those calls see a freshly constructed, unfilled
 * ClsEDmBenhNhan.
 */
using System;
using System.Collections;
using System.Windows.Forms;
using System.Data;
using System.Data.Sql;
using System.Data.SqlClient;
using LORDELIX.HospitalLib.Forms;

namespace HosReg.Plus
{
    public class ClsBDmBenhNhan
    {
        #region Cấu hình kết nối CSDL
        /// <summary>
        /// Created once per ClsBDmBenhNhan and never replaced, so every call on one instance
        /// reaches the same ClsDDmBenhNhan object.
        /// </summary>
        protected ClsDDmBenhNhan clsDDmBenhNhan = new ClsDDmBenhNhan();
        /// <summary>
        /// Starts as a new empty instance; the benhnhan setter replaces it, and the parameterless
        /// checks and the Update methods read from whichever object is held at call time.
        /// </summary>
        protected ClsEDmBenhNhan clsEDmBenhNhan = new ClsEDmBenhNhan();
        #endregion

        #region Public & Private Method

        /// <summary>
        /// The setter stores the reference it is given, so later changes to that object are visible
        /// to the following Kt and Update calls. Assigning null makes the calls that read
        /// benhnhan.Mabn throw NullReferenceException here, before ClsDDmBenhNhan is reached.
        /// </summary>
        public ClsEDmBenhNhan benhnhan
        {
            set { clsEDmBenhNhan = value; }
            get { return clsEDmBenhNhan; }
        }

        /// <summary>
        /// Takes the codes as arguments and ignores the held benhnhan, unlike KtClsDaThu just
        /// below.
        /// </summary>
        public bool KtCkDaThu(string pMabn, string pMakb)
        {
            return clsDDmBenhNhan.KtCkDaThu(pMabn, pMakb);
        }
        /// <summary>
        /// Only bBANT comes from the caller; Mabn and Makb are read from the held object at the
        /// moment of the call.
        /// </summary>
        public bool KtClsDaThu(bool bBANT)
        {
            return clsDDmBenhNhan.KtClsDaThu(benhnhan.Mabn, benhnhan.Makb,bBANT);
        }
        /// <summary>
        /// Like the checks after it, takes no arguments and reads both codes from the held object.
        /// </summary>
        public bool KtClsDaThucHien()
        {
            return clsDDmBenhNhan.KtClsDaThucHien(benhnhan.Mabn, benhnhan.Makb);
        }
        public bool KtInCls()
        {
            return clsDDmBenhNhan.KtInCls(benhnhan.Mabn, benhnhan.Makb);
        }
        public bool KtToa()
        {
            return clsDDmBenhNhan.KtToa(benhnhan.Mabn, benhnhan.Makb);
        }

        public bool KtInToa()
        {
            return clsDDmBenhNhan.KtInToa(benhnhan.Mabn, benhnhan.Makb);
        }
        public bool KtInNhapVien()
        {
            return clsDDmBenhNhan.KtInNhapVien(benhnhan.Mabn, benhnhan.Makb);
        }
        public bool KtInChuyenVien()
        {
            return clsDDmBenhNhan.KtInChuyenVien(benhnhan.Mabn, benhnhan.Makb);
        }
        /// <summary>
        /// Uses the codes passed in, so it can check a visit other than the one held in benhnhan.
        /// </summary>
        public bool KtInPhieu(string pMaBn, string pMaKb)
        {
            return clsDDmBenhNhan.KtInPhieu(pMaBn,pMaKb);
        }
        public ArrayList GetVietTat(string pMaTinh, bool pNgoaiTinh)
        {
            return clsDDmBenhNhan.GetVietTat(pMaTinh, pNgoaiTinh);
        }
        public Hashtable GetDiaPhuong(string pViettat, string pMaxa, string pMaTinh)
        {
            return clsDDmBenhNhan.GetDiaPhuong(pViettat, pMaxa, pMaTinh);
        }
        public DataTable GetQuocGia()
        {
            return clsDDmBenhNhan.GetQuocGia();
        }
        public Hashtable GetDanToc(string pMadt)
        {
            return clsDDmBenhNhan.GetDanToc(pMadt);
        }
        public Hashtable GetTonGiao(string pMatg)
        {
            return clsDDmBenhNhan.GetTonGiao(pMatg);
        }
        public Hashtable GetNghe(string pManghe)
        {
            return clsDDmBenhNhan.GetNghe(pManghe);
        }
        public Hashtable GetChucVu(string pMacv)
        {
            return clsDDmBenhNhan.GetChucVu(pMacv);
        }
        public Hashtable GetBenhVien(string pMabv)
        {
            return clsDDmBenhNhan.GetBenhVien(pMabv);
        }
        /// <summary>
        /// Same argument as GetBenhVien plus the pTheTam flag, forwarded to a separate
        /// ClsDDmBenhNhan method.
        /// </summary>
        public Hashtable GetBenhVienBH(string pMabv, bool pTheTam)
        {
            return clsDDmBenhNhan.GetBenhVienBH(pMabv,pTheTam);
        }
        public Hashtable GetNoiCap(string pMaNoiCap)
        {
            return clsDDmBenhNhan.GetNoiCap(pMaNoiCap);
        }
        public Hashtable GetDoiTuong(string pMaDt)
        {
            return clsDDmBenhNhan.GetDoiTuong(pMaDt);
        }
        public Hashtable GetCls(string pMaCls, string pTT37)
        {
            return clsDDmBenhNhan.GetCls(pMaCls, pTT37);
        }
        /// <summary>
        /// Three-argument overload; the two-argument GetDMChuCai further down forwards to a
        /// separate overload without pMaDt.
        /// </summary>
        public ArrayList GetDMChuCai(string pMaCC, string pMaDt, bool pTheMoi)
        {
            return clsDDmBenhNhan.GetDMChuCai(pMaCC, pMaDt, pTheMoi);
        }
        public Hashtable GetVanChuyen(string pMacc, string pMaql)
        {
            return clsDDmBenhNhan.GetVanChuyen(pMacc, pMaql);
        }
        public ArrayList GetMaCC(bool pMoi)
        {
            return clsDDmBenhNhan.GetMaCC(pMoi);
        }
        public Hashtable GetNgayThongKe(string pThang)
        {
            return clsDDmBenhNhan.GetNgayThongKe(pThang);
        }
        /// <summary>
        /// Both dates and both string filters go through untouched; no range or null check happens
        /// at this layer.
        /// </summary>
        public DataTable GetBenhNhanSuCo(DateTime pTuNgay, DateTime pDenNgay, string pThangKT, string pMadvhd)
        {
            return clsDDmBenhNhan.GetBenhNhanSuCo(pTuNgay, pDenNgay, pThangKT, pMadvhd);
        }
        public DataTable GetDonViHdComBoHT()
        {
            return clsDDmBenhNhan.GetDonViHdComBoHT();
        }
        public DataTable GetBenhNhanBHYT(bool pTrung, bool pHetHan, string pNam)
        {
            return clsDDmBenhNhan.GetBenhNhanBHYT(pTrung, pHetHan, pNam);
        }
        public DataTable GetBenh(DateTime pTuNgay, DateTime pDenNgay, string pMaicd, string pLoai)
        {
            return clsDDmBenhNhan.GetBenh(pTuNgay, pDenNgay, pMaicd, pLoai);
        }
        public DataTable GetBenhAn(bool pTrung, string pNam, string pLoai)
        {
            return clsDDmBenhNhan.GetBenhAn(pTrung, pNam, pLoai);
        }
        public DataTable GetBenhNhan(DateTime pTuNgay, DateTime pDenNgay, string pMaBn, bool pBANT, string pMaKhoa, int pCC48gio, string pThangkt, string pNamkt)
        {
            return clsDDmBenhNhan.GetBenhNhan(pTuNgay, pDenNgay, pMaBn, pBANT, pMaKhoa, pCC48gio, pThangkt, pNamkt);
        }
        public DataTable GetBenhNhanID(string pMaBn, string pMakb, bool pTaiKham, bool pBANT, string pMaKhoa, string pThangkt, string pNamkt)
        {
            return clsDDmBenhNhan.GetBenhNhanID(pMaBn, pMakb, pTaiKham, pBANT, pMaKhoa, pThangkt, pNamkt);
        }
        /// <summary>
        /// Passes the held ClsEDmBenhNhan itself, so whatever fields the caller filled before this
        /// call are what gets written.
        /// </summary>
        public bool UpdateBenhNhan(bool bBANT, string pTT37, bool pOpc)
        {
            return clsDDmBenhNhan.UpdateBenhNhan(benhnhan,bBANT,pTT37, pOpc);
        }
        /// <summary>
        /// Also takes its data from the held object rather than from arguments.
        /// </summary>
        public bool UpdateLuongTT(bool pBant)
        {
            return clsDDmBenhNhan.UpdateLuongTT(benhnhan,pBant);
        }
        /// <summary>
        /// Forwards to fixSuCo, spelled with a lowercase first letter on the data side. The pNhatKy
        /// table goes through as given.
        /// </summary>
        public bool FixSuCo(string pMaBn, string pMaKb, string pMaPhong, Hashtable pNhatKy)
        {
            return clsDDmBenhNhan.fixSuCo(pMaBn, pMaKb, pMaPhong, pNhatKy);
        }
        /// <summary>
        /// pNhatKy is passed on by reference, so anything the callee writes into it is visible to
        /// the caller afterwards.
        /// </summary>
        public bool HuyThe(string pMaBn, string pMaThe, Hashtable pNhatKy)
        {
            return clsDDmBenhNhan.HuyThe(pMaBn,pMaThe,pNhatKy);
        }
        public bool KtExistBHYT(string pMabn, string pMathe)
        {
            return clsDDmBenhNhan.KtExistBHYT(pMabn, pMathe);
        }
        public bool KtDangKham(string pMabn, string pMakb, DateTime pNgayLv)
        {
            return clsDDmBenhNhan.KtDangKham(pMabn,pMakb,pNgayLv);
        }
        /// <summary>
        /// Overload without pMaDt; it maps to the matching two-argument method on ClsDDmBenhNhan.
        /// </summary>
        public ArrayList GetDMChuCai(string pMaCC, bool pTheMoi)
        {
            return clsDDmBenhNhan.GetDMChuCai(pMaCC, pTheMoi);
        }
        /// <summary>
        /// Single-key overload; the one below adds pMaDt and forwards to its own counterpart.
        /// </summary>
        public Hashtable GetQuyenLoi(string pMacc)
        {
            return clsDDmBenhNhan.GetQuyenLoi(pMacc);
        }
        public Hashtable GetQuyenLoi(string pMacc, string pMaDt)
        {
            return clsDDmBenhNhan.GetQuyenLoi(pMacc, pMaDt);
        }
        public string GetPTThu(string pMacc, string pMaql)
        {
            return clsDDmBenhNhan.GetPTThu(pMacc, pMaql);
        }
        public string GetSotltt(string pMacc, string pMaql)
        {
            return clsDDmBenhNhan.GetSotltt(pMacc, pMaql);
        }
        public string GetPTNganSach(string pMacc, string pMaql)
        {
            return clsDDmBenhNhan.GetPTNganSach(pMacc, pMaql);
        }
        public string GetPTThuHienTai(string pMabn,string pMakb)
        {
            return clsDDmBenhNhan.GetPTThuHienTai(pMabn,pMakb);
        }
        /// <summary>
        /// The isCheckHDDT_ThayThe flag reaches ClsDDmBenhNhan as given.
        /// </summary>
        public bool KtThuNgoaiTru(string pMabn, string pMakb, bool isCheckHDDT_ThayThe)
        {
            return clsDDmBenhNhan.KtThuNgoaiTru(pMabn, pMakb, isCheckHDDT_ThayThe);
        }
        public Hashtable GetNoiGT(string pMaNoiGT)
        {
            return clsDDmBenhNhan.GetNoiGT(pMaNoiGT);
        }
        public Hashtable GetBenhVienTT(string pMabv)
        {
            return clsDDmBenhNhan.GetBenhVienTT(pMabv);
        }
        public Hashtable GetSystem()
        {
            return clsDDmBenhNhan.GetSystem();
        }
        /// <summary>
        /// Returns object, so the caller must cast the value to whatever type it expects.
        /// </summary>
        public object GetTimeSystem()
        {
            return clsDDmBenhNhan.GetTimeSystem();
        }
        /// <summary>
        /// Overload of GetSystem that returns one value by parameter name as object, while the
        /// parameterless form returns a Hashtable.
        /// </summary>
        public object GetSystem(string pTenThamSo)
        {
            return clsDDmBenhNhan.GetSystem(pTenThamSo);
        }
        public int GetNamMaxThe()
        {
            return clsDDmBenhNhan.GetNamMaxThe();
        }
        public int GetNamMinThe()
        {
            return clsDDmBenhNhan.GetNamMinThe();
        }
        /// <summary>
        /// Returns object rather than a typed value; the result must be cast by the caller.
        /// </summary>
        public object GetNgayGiaHan(string pMacc, string pMaql)
        {
            return clsDDmBenhNhan.GetNgayGiaHan(pMacc, pMaql);

        }
        /// <summary>
        /// Every argument, including the old and new codes and the pNhatKy table, is forwarded
        /// unchanged; no check that pMabaCu differs from pMabaMoi happens here.
        /// </summary>
        public bool chuyenMaBa(string pMabn, string pMakb, string pMabaCu, string pMabaMoi, bool pTheoDot, Hashtable pNhatKy)
        {
            return clsDDmBenhNhan.chuyenMaBa(pMabn, pMakb, pMabaCu, pMabaMoi, pTheoDot, pNhatKy);
        }
        /// <summary>
        /// Same pattern as chuyenMaBa, with pNoiTru in place of pTheoDot.
        /// </summary>
        public bool chuyenMaIcd(string pMabn, string pMakb, string pMaIcdCu, string pMaIcdMoi, bool pNoiTru, Hashtable pNhatKy)
        {
            return clsDDmBenhNhan.chuyenMaIcd(pMabn, pMakb, pMaIcdCu, pMaIcdMoi, pNoiTru, pNhatKy);
        }
        public bool KtMaBa(string pMaBa, string pNamkt)
        {
            return clsDDmBenhNhan.KtMaBa(pMaBa, pNamkt);
        }
        public bool KtBANTTTNgay(string pMaBa, string pNamkt)
        {
            return clsDDmBenhNhan.KtBANTTTNgay(pMaBa, pNamkt);
        }
        public bool KtMaIcd(string pMaIcd)
        {
            return clsDDmBenhNhan.KtMaIcd(pMaIcd);
        }

        /// <summary>
        /// Passes two ids, each with its own stt value, in one call.
        /// </summary>
        public DataTable moveUpDownNoiCap(string pIdUp, int pSttUp, string pIdDown, int pSttDown)
        {
            return clsDDmBenhNhan.moveUpDownNoiCap(pIdUp,pSttUp,pIdDown,pSttDown);
        }
        #endregion
    }
}
