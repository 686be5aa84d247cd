/*
 * Pairs code generation with saving the held entity, through one adapter created per instance.
 */
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    public class RegSoBN
    {

        
        protected SoBNAdapter objSoBNAdapter = new SoBNAdapter();
        protected SoBN objSoBN = new SoBN();
        public SoBN sobn
        {
            get { return objSoBN; }
            set { objSoBN = value; }
        }

        // Sinh mã bệnh nhân
        public string GetMaBN()
        {
            return objSoBNAdapter.GetMaBN();
        }


        /// <summary>
        /// update
        /// </summary>
        /// <returns></returns>
        public bool Update()
        {
            // Saves whatever entity the property currently holds, so callers set it first; the
            // boolean comes from the adapter.
            return objSoBNAdapter.Update(objSoBN);
        }

    }
}
