/*
 * Passes each call to one DmQuyenNOAdapter while holding one DmQuyenNO entity, in the same way as
 * DMQuyenNDT but with GetSoHienTai and a set of PhieuKhaiBaoYTe methods added. Xoa, NgungSuDung,
 * LuuThem, LuuChinh, GetSoBLHienTai and GetSoHienTai send the held entity, so it must be set or
 * filled through dmquyenno beforehand. The remaining methods forward their arguments and return
 * the adapter's result unchanged. This layer adds no validation or error handling.
 */
using System.Data;
using DataAccess.Adapters;
using DataAccess.Entities;

namespace BusinessLogic
{
    public class DMQuyenNO
    {
        #region Doi tuong du lieu
        /// <summary>
        /// One adapter per instance, used by all the methods below; nothing in this class swaps it
        /// out.
        /// </summary>
        protected DmQuyenNOAdapter objQuyenNOAdapter = new DmQuyenNOAdapter();
        /// <summary>
        /// Default-constructed working entity, read by the six parameterless methods at call time.
        /// </summary>
        protected DmQuyenNO objQuyenNO = new DmQuyenNO();

        public DmQuyenNO dmquyenno
        {
            get { return objQuyenNO; }
            // Set this before calling the parameterless methods; each one reads objQuyenNO when it
            // runs, not when a value was assigned.
            set { objQuyenNO = value; }
        }
        #endregion

        public DataTable GetQuyenNO()
        {
            return objQuyenNOAdapter.GetQuyenNO();
        }

        public bool QuyenNOExists(string pQuyen, string pKyHieu)
        {
            return objQuyenNOAdapter.QuyenNOExists(pQuyen, pKyHieu);
        }

        public bool SoPhieuXoaExists(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            return objQuyenNOAdapter.SoPhieuXoaExists(pQuyen, pKyHieu, pSoPhieu);
        }

        public void Xoa()
        {
            objQuyenNOAdapter.Xoa(objQuyenNO);
        }

        public void NgungSuDung()
        {
            objQuyenNOAdapter.NgungSuDung(objQuyenNO);
        }

        public void LuuThem()
        {
            objQuyenNOAdapter.LuuThem(objQuyenNO);
        }

        public void LuuChinh()
        {
            objQuyenNOAdapter.LuuChinh(objQuyenNO);
        }

        public string GetSoBLHienTai()
        {
            return objQuyenNOAdapter.GetSoBLHienTai(objQuyenNO);
        }

        /// <summary>
        /// Differs from GetSoBLHienTai only in which adapter method it calls; both pass the same
        /// held entity.
        /// </summary>
        public string GetSoHienTai()
        {
            return objQuyenNOAdapter.GetSoHienTai(objQuyenNO);
        }

        public DataRow GetPhieuNghiOmDefault(string pMadv)
        {
            return objQuyenNOAdapter.GetPhieuNghiOmDefault(pMadv);
        }

        public bool KtSoPhieu(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            return objQuyenNOAdapter.KtSoPhieu(pQuyen, pKyHieu, pSoPhieu);
        }

        public DataRow GetPhieuNghiOm(string pMaBn, string pMaKb, string pMaba, string pId)
        {
            return objQuyenNOAdapter.GetPhieuNghiOm(pMaBn, pMaKb, pMaba, pId);
        }

        public object GetNgayLap(string pMaBn, string pMaKb)
        {
            return objQuyenNOAdapter.GetNgayLap(pMaBn, pMaKb);
        }

        public bool SoPhieuExists(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            return objQuyenNOAdapter.SoPhieuExists(pQuyen, pKyHieu, pSoPhieu);
        }

        /// <summary>
        /// The adapter receives these 25 arguments in this order. Because the adjacent strings
        /// (pHoTenCha, pHoTenMe, pSoBhxh, pManv, pMadd) compile in any order, both signatures must
        /// stay aligned when either is edited.
        /// </summary>
        public void InsPhieuNghiOm(System.DateTime pNgaylv, string pMabn, string pMakb,
                                    string pQuyen, string pKyHieu, string pThangkt, string pNamkt, string pSoPhieu, string pNoict, string pLydo, int pSoNgay, System.DateTime pTungay, 
                                    System.DateTime pDenngay, string pMaThe, int pNamSinh, string pMaDv, string pTenMay, string pHoTenCha, string pHoTenMe, string pSoBhxh, string pManv, string pMadd, string pMaba, string pIdDienBien, 
                                    string pSoPhieuTrenQuyen)
        {
            objQuyenNOAdapter.InsPhieuNghiOm(pNgaylv, pMabn, pMakb, pQuyen, pKyHieu, pThangkt, pNamkt, pSoPhieu, pNoict, pLydo, pSoNgay, pTungay, pDenngay, pMaThe, pNamSinh,
                                    pMaDv, pTenMay, pHoTenCha, pHoTenMe, pSoBhxh, pManv, pMadd, pMaba, pIdDienBien, pSoPhieuTrenQuyen);
        }

        /// <summary>
        /// Takes the same list as InsPhieuNghiOm minus its last entry, pSoPhieuTrenQuyen, so an
        /// update cannot change that value through this method.
        /// </summary>
        public void UpdPhieuNghiOm(System.DateTime pNgaylv, string pMabn, string pMakb, string pQuyen, string pKyHieu, string pThangkt, string pNamkt, string pSoPhieu, string pNoict, string pLydo, int pSoNgay, System.DateTime pTungay, 
                                    System.DateTime pDenngay, string pMaThe, int pNamSinh, string pMaDv, string pTenMay, string pHoTenCha, string pHoTenMe, string pSoBhxh, string pManv, string pMadd, string pMaba, string pIdDienBien
                                    )
        {
            objQuyenNOAdapter.UpdPhieuNghiOm(pNgaylv, pMabn, pMakb, pQuyen, pKyHieu, pThangkt, pNamkt, pSoPhieu, pNoict, pLydo, pSoNgay, pTungay, pDenngay, pMaThe, pNamSinh,
                                pMaDv, pTenMay, pHoTenCha, pHoTenMe, pSoBhxh, pManv, pMadd, pMaba, pIdDienBien);
        }

        public void DelPhieuNghiOm(string pMabn, string pMakb, string pMaba, string pQuyen, string pKyHieu, string pSoPhieu)
        {
            objQuyenNOAdapter.DelPhieuNghiOm(pMabn, pMakb, pMaba, pQuyen, pKyHieu, pSoPhieu);
        }

        /// <summary>
        /// Compared with InsPhieuNghiOm, omits pNgaylv, pMaDv, pTenMay, pHoTenCha, pHoTenMe and
        /// pSoPhieuTrenQuyen, so this call supplies none of those.
        /// </summary>
        public void SuDungLai(string pMabn, string pMakb,
                                    string pQuyen, string pKyHieu, string pThangkt, string pNamkt, string pSoPhieu, string pNoict, string pLydo, int pSoNgay, System.DateTime pTungay, 
                                    System.DateTime pDenngay, string pMaThe, int pNamSinh, string pSoBhxh, string pManv, string pMadd, string pMaba, string pIdDienBien)
        {
            objQuyenNOAdapter.SuDungLai(pMabn, pMakb, pQuyen, pKyHieu, pThangkt, pNamkt, pSoPhieu, pNoict, pLydo, pSoNgay, pTungay, pDenngay, 
                                pMaThe, pNamSinh, pSoBhxh, pManv, pMadd, pMaba, pIdDienBien);
        }

        /// <summary>
        /// Date-range overload that returns a DataTable; the flags pBcQui and pTheoGio are passed
        /// as given, and only the adapter decides how they shape the result.
        /// </summary>
        public DataTable GetPhieuKhaiBaoYTe(System.DateTime pTuNgay, System.DateTime pDenNgay, bool pBcQui, bool pTheoGio)
        {
            return objQuyenNOAdapter.GetPhieuKhaiBaoYTe(pTuNgay, pDenNgay, pBcQui, pTheoGio);
        }

        /// <summary>
        /// Overload keyed by pMaBn and pMaKb that returns a single DataRow instead of a table;
        /// overload resolution picks it when both arguments are strings.
        /// </summary>
        public DataRow GetPhieuKhaiBaoYTe(string pMaBn, string pMaKb)
        {
            return objQuyenNOAdapter.GetPhieuKhaiBaoYTe(pMaBn, pMaKb);
        }

        public void DelKhaiBaoYTe(string pMabn, string pMakb)
        {
            objQuyenNOAdapter.DelKhaiBaoYTe(pMabn, pMakb);
        }

        /// <summary>
        /// InsPhieuKhaiBaoYTe and UpdPhieuKhaiBaoYTe take identical parameter lists in identical
        /// order, so they stay interchangeable only while both lists and both adapter calls are
        /// changed together.
        /// </summary>
        public void InsPhieuKhaiBaoYTe(string pMabn, string pMakb, System.DateTime pNgayLap, string pThangkt, string pNamkt,
                                    int pNgoaiTinhDi, string pNgayTinhDiTinh, string pNgayTinhDiHuyen, int pNgoaiTinhTx, string pNgoaiTinhTx_Ten, string pNgayTinhDiTxTinh, string pNgayTinhDiTxHuyen,
                                    int pSot, int pHo, int pKhoTho, int pDauHong)
        {
            objQuyenNOAdapter.InsPhieuKhaiBaoYTe(pMabn, pMakb, pNgayLap, pThangkt, pNamkt, pNgoaiTinhDi, pNgayTinhDiTinh, pNgayTinhDiHuyen, pNgoaiTinhTx, pNgoaiTinhTx_Ten, pNgayTinhDiTxTinh, pNgayTinhDiTxHuyen, 
                                pSot, pHo, pKhoTho, pDauHong);
        }

        public void UpdPhieuKhaiBaoYTe(string pMabn, string pMakb, System.DateTime pNgayLap, string pThangkt, string pNamkt,
                                    int pNgoaiTinhDi, string pNgayTinhDiTinh, string pNgayTinhDiHuyen, int pNgoaiTinhTx, string pNgoaiTinhTx_Ten, string pNgayTinhDiTxTinh, string pNgayTinhDiTxHuyen,
                                    int pSot, int pHo, int pKhoTho, int pDauHong)
        {
            objQuyenNOAdapter.UpdPhieuKhaiBaoYTe(pMabn, pMakb, pNgayLap, pThangkt, pNamkt, pNgoaiTinhDi, pNgayTinhDiTinh, pNgayTinhDiHuyen, pNgoaiTinhTx, pNgoaiTinhTx_Ten, pNgayTinhDiTxTinh, pNgayTinhDiTxHuyen, 
                                pSot, pHo, pKhoTho, pDauHong);
        }
    }
}
