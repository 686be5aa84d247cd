 /*
  * Links DinhKemAdapter to one held DinhKem entity. Insert and Update send that entity, which is
  * set through dinhkem, while DeleteDinhKem, KtExistDinhKem and getDinhKem take only pMabn and
  * ignore the entity.
  */
 using System.Data; 
 using DataAccess.Adapters; 
 using DataAccess.Entities; 

namespace BusinessLogic
{
    public class RegDinhKem
    { 
        #region Doi tuong du lieu 
        protected DinhKemAdapter objDinhKemAdapter = new DinhKemAdapter(); 
        protected DinhKem objDinhKem = new DinhKem(); 

        public DinhKem dinhkem
        {
            get { return objDinhKem; }
            set { objDinhKem = value; }
        } 
        #endregion 

        /// <summary>
        /// Returns the adapter's bool unchanged; how many rows one pMabn removes is decided by the
        /// adapter, not here.
        /// </summary>
        public bool DeleteDinhKem(string pMabn) 
        {
            return objDinhKemAdapter.DeleteDinhKem(pMabn); 
        }

        public bool KtExistDinhKem(string pMabn)
        {
            return objDinhKemAdapter.KtExistDinhKem(pMabn);
        }

        public DataTable getDinhKem(string pMabn)
        {
            return objDinhKemAdapter.getDinhKem(pMabn);
        }

        public bool Insert()
        {
            return objDinhKemAdapter.Insert(objDinhKem);
        }

        public bool Update()
        {
            return objDinhKemAdapter.Update(objDinhKem);
        }
    }
}
