 /*
  * Exposes ChiDinhCLSAdapter through one adapter and one held ChiDinhCLS entity per instance.
  * Insert, Update and Delete send the held entity, so chidinhcls must be set first, and Insert
  * also passes pMaphongdp alongside it. Every other method passes its arguments straight through
  * and returns the adapter's result as it comes, whether bool, string, DataTable, DataRow,
  * ArrayList or object.
  */
 using System; 
 using System.Data; 
 using DataAccess.Adapters; 
 using DataAccess.Entities; 
 using System.Collections; 

namespace BusinessLogic
{
    public class RegChiDinhCLS
    { 
        #region Doi tuong du lieu 
        protected ChiDinhCLSAdapter objChiDinhCLSAdapter = new ChiDinhCLSAdapter(); 
        /// <summary>
        /// Held entity read only by Insert, Update and Delete; no other method touches it.
        /// </summary>
        protected ChiDinhCLS objChiDinhCLS = new ChiDinhCLS(); 

        public ChiDinhCLS chidinhcls
        {
            get { return objChiDinhCLS; }
            // Replace the entity here before calling Insert, Update or Delete, because each one
            // reads the field when it is called.
            set { objChiDinhCLS = value; }
        } 
        #endregion 

        public bool KtIn01BV(string pMabn, string pMakb, string pThangkt, string pNamkt)
        {
            return objChiDinhCLSAdapter.KtIn01BV(pMabn, pMakb, pThangkt, pNamkt); 
        }

        public bool KtClsDaThu(string pMabn, string pMakb, string pMaCls, DateTime pNgayKCB, string pThangkt, string pNamkt)
        {
            return objChiDinhCLSAdapter.KtClsDaThu(pMabn, pMakb, pMaCls, pNgayKCB, pThangkt, pNamkt); 
        }

        public bool CheckClsChuaThu(string pMaBN, string pMaKb, bool pTruCongKham)
        {
            return objChiDinhCLSAdapter.CheckClsChuaThu(pMaBN, pMaKb, pTruCongKham); 
        }

        /// <summary>
        /// Shares its parameters with KtClsDaThu but returns a string rather than a bool, so
        /// callers inspect the adapter's text instead of a flag.
        /// </summary>
        public string KtClsDangThucHien(string pMabn, string pMakb, string pMaCls, DateTime pNgayKCB, string pThangkt, string pNamkt)
        {
            return objChiDinhCLSAdapter.KtClsDangThucHien(pMabn, pMakb, pMaCls, pNgayKCB, pThangkt, pNamkt); 
        }

        /// <summary>
        /// pTile is a double and pTT37 a string; both reach the adapter untouched, with no range or
        /// format check here.
        /// </summary>
        public DataTable GetChiDinhCLS(string pMaBN, string pMaKB, DateTime pNgayKCB, double pTile, string pTT37)
        {
            return objChiDinhCLSAdapter.GetChiDinhCLS(pMaBN, pMaKB, pNgayKCB, pTile, pTT37); 
        }

        /// <summary>
        /// pThanhTien is typed object, so any value, null included, compiles and goes to the
        /// adapter as is.
        /// </summary>
        public string GetCKChuaThu(string pMaBN, string pMaKb, object pThanhTien, string pThangkt, string pNamkt)
        {
            return objChiDinhCLSAdapter.GetCKChuaThu(pMaBN, pMaKb, pThanhTien, pThangkt, pNamkt); 
        }

        /// <summary>
        /// The only write method with an extra argument: pMaphongdp travels beside the entity
        /// rather than inside it.
        /// </summary>
        public bool Insert(string pMaphongdp)
        {
            return objChiDinhCLSAdapter.Insert(objChiDinhCLS, pMaphongdp); 
        }

        public bool Update()
        {
            return objChiDinhCLSAdapter.Update(objChiDinhCLS); 
        }

        public bool Delete()
        {
            return objChiDinhCLSAdapter.Delete(objChiDinhCLS); 
        }

        public bool KtCLSTuDo(string pMaBN, string pMaKB, bool pDaThu, bool pTienCK)
        {
            return objChiDinhCLSAdapter.KtCLSTuDo(pMaBN, pMaKB, pDaThu, pTienCK); 
        }

        public bool KtChangeTCK(string pMaBN, string pMaKB, string pMaCls)
        {
            return objChiDinhCLSAdapter.KtChangeTCK(pMaBN, pMaKB, pMaCls); 
        }

        public bool DelCLSTuDo(string pMaBN, string pMaKB)
        {
            return objChiDinhCLSAdapter.DelCLSTuDo(pMaBN, pMaKB); 
        }

        public ArrayList FindICD(string pMaICD)
        {
            return objChiDinhCLSAdapter.FindICD(pMaICD); 
        }

        public object GetNgayCdCuoi(string pMaBN, string pMaCls)
        {
            return objChiDinhCLSAdapter.GetNgayCdCuoi(pMaBN, pMaCls); 
        }

        public bool UpdDiVat(string pMaBN, string pMaKb, string pMacls, string pDivat)
        {
            return objChiDinhCLSAdapter.UpdDiVat(pMaBN, pMaKb, pMacls, pDivat); 
        }

        public string SelDiVat(string pMaBN, string pMaKb, string pMacls)
        {
            return objChiDinhCLSAdapter.SelDiVat(pMaBN, pMaKb, pMacls); 
        }

        public DataRow SelSinhThiet(string pMaBN, string pMaKb, string pMacls)
        {
            return objChiDinhCLSAdapter.SelSinhThiet(pMaBN, pMaKb, pMacls); 
        }

        /// <summary>
        /// Takes all its values in one Hashtable; the adapter defines which keys are needed, and
        /// nothing here checks them.
        /// </summary>
        public bool UpdSinhThiet(Hashtable pSinhThiet)
        {
            return objChiDinhCLSAdapter.UpdSinhThiet(pSinhThiet); 
        }

        public bool UpdThatThu(string pMaBN, string pMaKb, DateTime pNgayKCB)
        {
            return objChiDinhCLSAdapter.UpdThatThu(pMaBN, pMaKb, pNgayKCB); 
        }
    }
}
