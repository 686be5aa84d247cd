/*
 * Forwards every operation to one DmQuyenNDTAdapter and keeps one DmQuyenNDT entity alongside it.
 * The parameterless methods Xoa, NgungSuDung, LuuThem, LuuChinh and GetSoBLHienTai hand that held
 * entity to the adapter. The caller must therefore fill it or replace it through dmquyenndt first,
 * or the freshly constructed default is what gets sent. Methods that take parameters ignore the
 * held entity, pass their arguments through unchanged and return whatever the adapter returns. No
 * checks, conversions or error handling happen at this level.
 */
using DataAccess.Adapters;
using DataAccess.Entities;
using System.Data;

namespace BusinessLogic
{
    /// <summary>
    /// Named DMQuyenNDT in upper case, which keeps it distinct from the entity type DmQuyenNDT
    /// imported from DataAccess.Entities; C# names are case-sensitive, so the field and property
    /// types below resolve to the entity and not to this class.
    /// </summary>
    public class DMQuyenNDT
    {
        #region Doi tuong du lieu
        /// <summary>
        /// The field initializer creates one adapter per instance, and nothing in this class
        /// replaces it, so every method of one object talks to the same adapter.
        /// </summary>
        protected DmQuyenNDTAdapter objQuyenNDTAdapter = new DmQuyenNDTAdapter();
        /// <summary>
        /// Working entity read by the five parameterless methods; it starts as a new default
        /// instance, so those methods still run and send it even if dmquyenndt was never set.
        /// </summary>
        protected DmQuyenNDT objQuyenNDT = new DmQuyenNDT();

        public DmQuyenNDT dmquyenndt
        {
            get { return objQuyenNDT; }
            // Assign before calling Xoa, NgungSuDung, LuuThem, LuuChinh or GetSoBLHienTai, since
            // each one reads the field at the moment it is called.
            set { objQuyenNDT = value; }
        }
        #endregion

        public DataTable GetQuyenNDT()
        {
            return objQuyenNDTAdapter.GetQuyenNDT();
        }

        public bool QuyenNDTExists(string pQuyen, string pKyHieu)
        {
            return objQuyenNDTAdapter.QuyenNDTExists(pQuyen, pKyHieu);
        }

        public bool SoPhieuXoaExists(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            return objQuyenNDTAdapter.SoPhieuXoaExists(pQuyen, pKyHieu, pSoPhieu);
        }

        public void Xoa()
        {
            objQuyenNDTAdapter.Xoa(objQuyenNDT);
        }

        public void NgungSuDung()
        {
            objQuyenNDTAdapter.NgungSuDung(objQuyenNDT);
        }

        public void LuuThem()
        {
            objQuyenNDTAdapter.LuuThem(objQuyenNDT);
        }

        public void LuuChinh()
        {
            objQuyenNDTAdapter.LuuChinh(objQuyenNDT);
        }

        public string GetSoBLHienTai()
        {
            return objQuyenNDTAdapter.GetSoBLHienTai(objQuyenNDT);
        }

        public DataRow GetPhieuNghiDtDefault(string pMadv)
        {
            return objQuyenNDTAdapter.GetPhieuNghiDtDefault(pMadv);
        }

        public bool KtSoPhieu(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            return objQuyenNDTAdapter.KtSoPhieu(pQuyen, pKyHieu, pSoPhieu);
        }

        public DataRow GetPhieuNghiDt(string pMaBn, string pMaKb, string pMaba, string pId)
        {
            return objQuyenNDTAdapter.GetPhieuNghiDt(pMaBn, pMaKb, pMaba, pId);
        }

        public object GetNgayLap(string pMaBn, string pMaKb)
        {
            return objQuyenNDTAdapter.GetNgayLap(pMaBn, pMaKb);
        }

        public bool SoPhieuExists(string pQuyen, string pKyHieu, string pSoPhieu)
        {
            return objQuyenNDTAdapter.SoPhieuExists(pQuyen, pKyHieu, pSoPhieu);
        }

        /// <summary>
        /// Arguments go to the adapter by position in exactly this order; most are strings, so
        /// swapping two of them, for example pQuyen and pKyHieu, still compiles but stores the
        /// wrong values.
        /// </summary>
        public void InsPhieuNghiDt(System.DateTime pNgaylv, string pMabn, string pMakb,
                                    string pQuyen, string pKyHieu, string pThangkt, string pNamkt, string pSoPhieu, string pNoict, string pLydo, int pSoNgay, System.DateTime pTungay,
                                    System.DateTime pDenngay, string pMaThe, int pNamSinh, string pMaDv, string pTenMay, string pSoBhxh, string pManv, string pMadd, string pMaba, string pIdDienBien,
                                    int pTuanThai)
        {
            objQuyenNDTAdapter.InsPhieuNghiDt(pNgaylv, pMabn, pMakb, pQuyen, pKyHieu, pThangkt, pNamkt, pSoPhieu, pNoict, pLydo, pSoNgay, pTungay, pDenngay, pMaThe, pNamSinh,
                                    pMaDv, pTenMay, pSoBhxh, pManv, pMadd, pMaba, pIdDienBien, pTuanThai);
        }

        public void UpdPhieuNghiDt(System.DateTime pNgaylv, string pMabn, string pMakb, string pQuyen, string pKyHieu, string pThangkt, string pNamkt, string pSoPhieu, string pNoict, string pLydo, int pSoNgay, System.DateTime pTungay,
                                    System.DateTime pDenngay, string pMaThe, int pNamSinh, string pMaDv, string pTenMay, string pSoBhxh, string pManv, string pMadd, string pMaba, string pIdDienBien,
                                    int pTuanThai)
        {
            objQuyenNDTAdapter.UpdPhieuNghiDt(pNgaylv, pMabn, pMakb, pQuyen, pKyHieu, pThangkt, pNamkt, pSoPhieu, pNoict, pLydo, pSoNgay, pTungay, pDenngay, pMaThe, pNamSinh,
                                pMaDv, pTenMay, pSoBhxh, pManv, pMadd, pMaba, pIdDienBien, pTuanThai);
        }

        public void DelPhieuNghiDt(string pMabn, string pMakb, string pMaba, string pQuyen, string pKyHieu, string pSoPhieu)
        {
            objQuyenNDTAdapter.DelPhieuNghiDt(pMabn, pMakb, pMaba, pQuyen, pKyHieu, pSoPhieu);
        }

        /// <summary>
        /// Takes the same fields as InsPhieuNghiDt except pNgaylv, pMaDv and pTenMay, so this call
        /// supplies no values for those three.
        /// </summary>
        public void SuDungLai(string pMabn, string pMakb,
                                    string pQuyen, string pKyHieu, string pThangkt, string pNamkt, string pSoPhieu, string pNoict, string pLydo, int pSoNgay, System.DateTime pTungay,
                                    System.DateTime pDenngay, string pMaThe, int pNamSinh, string pSoBhxh, string pManv, string pMadd, string pMaba, string pIdDienBien,
                                    int pTuanThai)
        {
            objQuyenNDTAdapter.SuDungLai(pMabn, pMakb, pQuyen, pKyHieu, pThangkt, pNamkt, pSoPhieu, pNoict, pLydo, pSoNgay, pTungay, pDenngay, pMaThe, pNamSinh, pSoBhxh, pManv, pMadd, pMaba,
                                pIdDienBien, pTuanThai);
        }
    }
}
