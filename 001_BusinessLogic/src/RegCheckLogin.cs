 /*
  * Forwards three date and month checks to a CheckLoginAdapter created per instance and returns
  * its boolean answers unchanged; unlike the neighbouring classes it keeps no entity, so the calls
  * need no setup or order.
  */
 using System;
 using DataAccess.Adapters; 

namespace BusinessLogic
{
    public class RegCheckLogin
    { 
        #region Doi tuong du lieu 
        protected CheckLoginAdapter objCheckLoginAdapter = new CheckLoginAdapter(); 
        #endregion 

        public bool CheckKhoaNgay(string pThang, DateTime pNgay)
        {
            return objCheckLoginAdapter.CheckKhoaNgay(pThang, pNgay);
        }

        public bool CheckKhoaThang(string pThang)
        {
            return objCheckLoginAdapter.CheckKhoaThang(pThang);
        }

        public bool CheckDungNgayThang(string pThang, DateTime pNgay)
        {
            return objCheckLoginAdapter.CheckDungNgayThang(pThang, pNgay);
        }
    }
}
