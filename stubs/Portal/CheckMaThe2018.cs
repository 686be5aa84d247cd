// Stands in for the national insurance (BHXH) portal's card check form "kiểm tra thông tuyến" (2018 API):
// OTH.XForms.HosBHXH.ECheckMaThe2018. setCheckMaThe takes the card data, showFormThongTuyen sends it to
// the portal named by the setting "bhxh.url" (see PortalClient) and shows a small window with the card
// data and the portal's answer; with no address set the answer says the portal was not reached.
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using OTH.Portal;

namespace OTH.XForms.HosBHXH
{
    public class ECheckMaThe2018
    {
        private readonly Form owner;
        private readonly NameValueCollection fields = new NameValueCollection();

        public ECheckMaThe2018(Form pOwner)
        {
            owner = pOwner;
        }

        public void setCheckMaThe(string pMaThe, string pHoTen, string pNgaySinh, string pGioiTinh, string pDiaChi, string pMaDKBD,
            string pMaKV, string pGtTheTu, string pGtTheDen, string pThamSo10, bool pThamSo11, string pThamSo12)
        {
            fields.Clear();
            fields.Add("maThe", pMaThe);
            fields.Add("hoTen", pHoTen);
            fields.Add("ngaySinh", pNgaySinh);
            fields.Add("gioiTinh", pGioiTinh);
            fields.Add("diaChi", pDiaChi);
            fields.Add("maDKBD", pMaDKBD);
            fields.Add("maKV", pMaKV);
            fields.Add("gtTheTu", pGtTheTu);
            fields.Add("gtTheDen", pGtTheDen);
            fields.Add("thamSo10", pThamSo10);
            fields.Add("thamSo11", pThamSo11 ? "1" : "0");
            fields.Add("thamSo12", pThamSo12);
        }

        // pHienThi: show the window at all; pDialog: modal over the owner.
        public void showFormThongTuyen(bool pHienThi, bool pDialog)
        {
            Dictionary<string, string> answer = PortalClient.Post("bhxh.url", fields);
            if (!pHienThi) return;
            TextBox text = new TextBox { Multiline = true, ReadOnly = true, Dock = DockStyle.Fill, ScrollBars = ScrollBars.Vertical };
            text.Text = "Thông tin thẻ:\r\n" + string.Join("\r\n", fields.AllKeys.Select(k => k + ": " + fields[k]))
                + "\r\n\r\nKết quả cổng BHXH:\r\n" + string.Join("\r\n", answer.Select(a => a.Key + ": " + a.Value));
            Form frm = new Form { Text = "Kiểm tra thông tuyến", Size = new Size(420, 400), StartPosition = FormStartPosition.CenterParent, ShowInTaskbar = false };
            Button ok = new Button { Text = "Đóng", Dock = DockStyle.Bottom, DialogResult = DialogResult.OK };
            frm.Controls.Add(text);
            frm.Controls.Add(ok);
            frm.AcceptButton = frm.CancelButton = ok;
            if (pDialog) frm.ShowDialog(owner);
            else frm.Show(owner);
        }
    }
}
