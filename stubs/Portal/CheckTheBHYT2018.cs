// Stands in for the national insurance (BHXH) portal's card look-up "nhận lịch sử KCB" (2018 API):
// OTH.Adapter.HosBHXH.ACheckTheBHYT2018.NhanLichSuKCB and its answer
// OTH.Entity.HosBHXH.ECheckTheBHYT2018.KQNhanLichSuKCB2018. The portal's address is the setting
// "bhxh.url" (see PortalClient); when it is not set the answer is a failed lookup (no new card code).
using System.Collections.Generic;
using System.Collections.Specialized;
using OTH.Portal;

namespace OTH.Entity.HosBHXH
{
    public class ECheckTheBHYT2018
    {
        public class KQNhanLichSuKCB2018
        {
            public string maKetQua;
            public string maKetQua_dg;
            public string maTheMoi;
            public string gioiTinh;
            public string ngaySinh;
            public string diaChi;
            public string maDKBD;
            public string gtTheTuMoi;
            public string gtTheDenMoi;
        }
    }
}

namespace OTH.Adapter.HosBHXH
{
    using KQ = OTH.Entity.HosBHXH.ECheckTheBHYT2018.KQNhanLichSuKCB2018;

    public static class ACheckTheBHYT2018
    {
        /// <summary>
        /// Asks the portal for the card (pMaThe) of the person named pHoTen, born pNgaySinh (dd/MM/yyyy).
        /// The answer's fields are read by name; a field the portal leaves out stays null.
        /// </summary>
        public static KQ NhanLichSuKCB(string pMaThe, string pHoTen, string pNgaySinh)
        {
            NameValueCollection fields = new NameValueCollection();
            fields.Add("maThe", pMaThe);
            fields.Add("hoTen", pHoTen);
            fields.Add("ngaySinh", pNgaySinh);
            Dictionary<string, string> a = PortalClient.Post("bhxh.url", fields);
            string v;
            KQ kq = new KQ();
            kq.maKetQua = a.TryGetValue("maKetQua", out v) ? v : null;
            kq.maKetQua_dg = a.TryGetValue("maKetQua_dg", out v) ? v : null;
            kq.maTheMoi = a.TryGetValue("maTheMoi", out v) ? v : null;
            kq.gioiTinh = a.TryGetValue("gioiTinh", out v) ? v : null;
            kq.ngaySinh = a.TryGetValue("ngaySinh", out v) ? v : null;
            kq.diaChi = a.TryGetValue("diaChi", out v) ? v : null;
            kq.maDKBD = a.TryGetValue("maDKBD", out v) ? v : null;
            kq.gtTheTuMoi = a.TryGetValue("gtTheTuMoi", out v) ? v : null;
            kq.gtTheDenMoi = a.TryGetValue("gtTheDenMoi", out v) ? v : null;
            return kq;
        }
    }
}
