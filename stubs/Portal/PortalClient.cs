// Shared by the stand-ins for the national insurance (BHXH) portal and the e-invoice service: sends
// the given fields as an HTTP form POST to the address named by a setting in the program's config
// (appSettings "bhxh.url" / "hddt.url") and reads the answer back as "name=value" lines.
// With no address set the portal is not reached: the answer holds only a result code saying so.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;

namespace OTH.Portal
{
    internal static class PortalClient
    {
        // <appSettings><add key="..." value="..."/> of the running program's .config file ("" when unset).
        private static string Address(string pSetting)
        {
            string file = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
            if (!File.Exists(file)) return "";
            XElement add = XDocument.Load(file).Descendants("appSettings").Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == pSetting);
            return add == null ? "" : (string)add.Attribute("value") ?? "";
        }

        public static Dictionary<string, string> Post(string pSetting, NameValueCollection pFields)
        {
            Dictionary<string, string> answer = new Dictionary<string, string>();
            string address = Address(pSetting);
            if (address == "")
            {
                answer["maKetQua"] = "-1";
                answer["maKetQua_dg"] = "Không kết nối được cổng: chưa đặt địa chỉ " + pSetting;
                return answer;
            }
            using (WebClient client = new WebClient())
            {
                string text = Encoding.UTF8.GetString(client.UploadValues(address, pFields));
                foreach (string line in text.Split('\n'))
                {
                    int i = line.IndexOf('=');
                    if (i > 0) answer[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
                }
            }
            return answer;
        }
    }
}
