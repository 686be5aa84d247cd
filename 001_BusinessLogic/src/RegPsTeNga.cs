using System.Collections;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    /// <summary>
    /// Reads and updates follow-up and advice notes keyed by patient, visit, record and room codes.
    /// </summary>
    public class RegPsTeNga
    {

        protected PsTeNgaAdapter objPsTeNgaAdapter = new PsTeNgaAdapter();

        /// <summary>
        /// Hien thi hhtai kham and tu van bac si
        /// </summary>
        /// <param name="pMaBN"></param>
        /// <param name="pMaKb"></param>
        /// <param name="pMaba"></param>
        /// <param name="pMaPhong"></param>
        /// <returns></returns>
        public Hashtable GetXuTriTeNga(string pMaBN, string pMaKb, string pMaba, string pMaPhong)
        {
            return objPsTeNgaAdapter.GetXuTriTeNga(pMaBN, pMaKb, pMaba, pMaPhong);
        }

        /// <summary>
        /// Update hhtk and tu van bac si
        /// </summary>
        /// <param name="pMaBN"></param>
        /// <param name="pMaKb"></param>
        /// <param name="pMaba"></param>
        /// <param name="pMaPhong"></param>
        /// <param name="pXuTriTeNga"></param>
        /// <param name="pTuVanKhac"></param>
        /// <param name="pHt"></param>
        /// <returns></returns>
        public bool UpdXuTriTeNga(string pMaBN, string pMaKb, string pMaba, string pMaPhong, string pXuTriTeNga, string pTuVanKhac, Hashtable pHt)
        {
            // The Hashtable is forwarded alongside the text fields; this class does not read its
            // contents.
            return objPsTeNgaAdapter.UpdXuTriTeNga(pMaBN, pMaKb, pMaba, pMaPhong, pXuTriTeNga, pTuVanKhac, pHt);
        }

    }
}
