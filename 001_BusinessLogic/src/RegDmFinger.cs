 /*
  * Forwards VanTay calls to DmFingerAdapter keyed by pMabn, with a decimal pIndex added for
  * DeleteVanTay and KtExistVanTay. The DmFinger entity exposed as finger is held, but no method
  * here reads it.
  */
 using System.Data; 
 using DataAccess.Adapters; 
 using DataAccess.Entities; 

namespace BusinessLogic
{
    public class RegDmFinger
    { 
        #region Doi tuong du lieu 
        protected DmFingerAdapter objDmFingerAdapter = new DmFingerAdapter(); 
        protected DmFinger objDmFinger = new DmFinger(); 

        public DmFinger finger
        {
            get { return objDmFinger; }
            set { objDmFinger = value; }
        } 
        #endregion 
        
        public bool DeleteVanTay(string pMabn, decimal pIndex)
        {
            return objDmFingerAdapter.DeleteVanTay(pMabn, pIndex);
        }

        public bool KtExistVanTay(string pMabn, decimal pIndex)
        {
            return objDmFingerAdapter.KtExistVanTay(pMabn, pIndex);
        }

        public DataTable getVanTay(string pMabn)
        {
            return objDmFingerAdapter.getVanTay(pMabn);
        }
    }
}
