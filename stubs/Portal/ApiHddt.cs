// Stands in for the e-invoice (hóa đơn điện tử) service call OTH.Adapter.HosFees.ApiHddt.SET_HDDT_THAYTHE,
// which tells the e-invoice provider that a patient's invoice is to be replaced. The provider's address is
// the setting "hddt.url" (see PortalClient); with no address set the provider is not reached and nothing is told.
using System.Collections.Specialized;
using OTH.Portal;

namespace OTH.Adapter.HosFees
{
    public static class ApiHddt
    {
        public static void SET_HDDT_THAYTHE(string pMaHd, string pMabn, string pSoId, bool pThayThe)
        {
            NameValueCollection fields = new NameValueCollection();
            fields.Add("mahd", pMaHd);
            fields.Add("mabn", pMabn);
            fields.Add("soid", pSoId);
            fields.Add("thaythe", pThayThe ? "1" : "0");
            PortalClient.Post("hddt.url", fields);
        }
    }
}
