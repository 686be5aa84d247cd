using System;
using System.Collections;
using System.Data;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    /// <summary>
    /// Insurance card checks and updates; the methods without arguments act on the thebhyt entity.
    /// </summary>
    public class RegDmTheBHYT
    {

        protected DmTheBHYTAdapter objTheBHYTAdapter = new DmTheBHYTAdapter();
        /// <summary>
        /// Set thebhyt before calling ktExistBHYT, ktKhoaBHYT, getTTThe, Update or Delete, because
        /// each of them reads this field.
        /// </summary>
        protected DmTheBHYT objTheBHYT = new DmTheBHYT();
        public DmTheBHYT thebhyt
        {
            get { return objTheBHYT; }
            set { objTheBHYT = value; }
        }

        /// <summary>
        /// Kiểm tra trong DB đã có thẻ BH chưa
        /// </summary>
        /// <returns></returns>
        public bool ktExistBHYT()
        {
            return objTheBHYTAdapter.ktExistBHYT(objTheBHYT);
        }

        /// <summary>
        /// Ktra xem thẻ có bị khóa không
        /// </summary>
        /// <returns></returns>
        public bool ktKhoaBHYT()
        {
            return objTheBHYTAdapter.ktKhoaBHYT(objTheBHYT);
        }

        /// <summary>
        /// Kiểm tra thẻ và bệnh nhân có đang điều trị nội trú hay không
        /// </summary>
        /// <param name="pMaBn"></param>
        /// <param name="pNamVien"></param>
        /// <returns></returns>
        public Hashtable ktBNNoiNgoaiTru(string pMaBn, int pNamVien)
        {
            // The year is passed as an int alongside the patient code; nothing here checks its
            // range.
            return objTheBHYTAdapter.ktBNNoiNgoaiTru(pMaBn, pNamVien);
        }


        /// <summary>
        /// Lay thong tin the
        /// </summary>
        /// <returns></returns>
        public DataRow getTTThe()
        {
            return objTheBHYTAdapter.getTTThe(objTheBHYT);
        }


        /// <summary>
        /// Update
        /// </summary>
        /// <returns></returns>
        public bool Update()
        {
            return objTheBHYTAdapter.Update(objTheBHYT);
        }


        /// <summary>
        /// Xoa
        /// </summary>
        /// <returns></returns>
        public bool Delete()
        {
            return objTheBHYTAdapter.Delete(objTheBHYT);
        }

        /// <summary>
        /// Cap nhat nguoi ki
        /// </summary>
        /// <param name="pMaBn"></param>
        /// <returns></returns>
        public bool UpdateChuaKy(string pMaBn)
        {
            return objTheBHYTAdapter.UpdateChuaKy(pMaBn);
        }

        /// <summary>
        /// Update han BHYT
        /// </summary>
        /// <param name="pMaBn"></param>
        /// <param name="pMaba"></param>
        /// <param name="pNgayBD"></param>
        /// <param name="pNgayKT"></param>
        /// <param name="pNhatKy"></param>
        /// <returns></returns>
        public bool UpdateHanDung(string pMaBn, string pMaba, DateTime pNgayBD, DateTime pNgayKT, Hashtable pNhatKy)
        {
            // The log table is forwarded as is; the start and end dates are not compared here.
            return objTheBHYTAdapter.UpdateHanDung(pMaBn, pMaba, pNgayBD, pNgayKT, pNhatKy);
        }
    }
}
