/*
 * Wraps CapSoCTAdapter around one held RegCapSoCT entity. Set capsoct first, then call GetSott,
 * Update, Insert or Delete, each of which sends that entity and returns the adapter's result.
 */
using DataAccess.Adapters;
using DataAccess.Entities;

namespace BusinessLogic
{
    public class RegCapSoCT
    {
        #region Doi tuong du lieu
        protected CapSoCTAdapter objCapSoCTAdapter = new CapSoCTAdapter();
        /// <summary>
        /// Fully qualified because, inside this class, the bare name RegCapSoCT would refer to the
        /// class itself.
        /// </summary>
        protected DataAccess.Entities.RegCapSoCT objCapSoCT = new DataAccess.Entities.RegCapSoCT();

        public DataAccess.Entities.RegCapSoCT capsoct
        {
            get { return objCapSoCT; }
            set { objCapSoCT = value; }
        }
        #endregion

        public object GetSott()
        {
            return objCapSoCTAdapter.GetSott(objCapSoCT);
        }

        public bool Update()
        {
            return objCapSoCTAdapter.Update(objCapSoCT);
        }

        public bool Insert()
        {
            return objCapSoCTAdapter.Insert(objCapSoCT);
        }

        public bool Delete()
        {
            return objCapSoCTAdapter.Delete(objCapSoCT);
        }
    }
}
