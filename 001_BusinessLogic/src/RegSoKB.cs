/*
 * Obtains a new code by delegating to an adapter created with each instance; the held entity is
 * exposed for callers but GetMaKB never reads it.
 */
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    public class RegSoKB
    {

        protected SoKBAdapter objSoKBAdapter = new SoKBAdapter();
        protected SoKB objSoKB = new SoKB();
        public SoKB sokb
        {
            get { return objSoKB; }
            set { objSoKB = value; }
        }


        /// <summary>
        /// Sinh mã kham
        /// </summary>
        /// <returns></returns>
        public string GetMaKB()
        {
            return objSoKBAdapter.GetMaKB();
        }
    }
}
