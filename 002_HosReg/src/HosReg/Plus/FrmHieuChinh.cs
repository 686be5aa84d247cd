/*
 * Hosts several editing screens inside one window: a left button bar picks which screen is shown
 * and the fill panel holds it. The constructor reads the system settings table once, keeps them
 * with the caller's values, and enables menu items by the caller's flags. Each button click builds
 * a fresh child form from those stored values and swaps it into the panel. Load opens the
 * patient-edit screen first, and the close button is refused until that screen's bKetThuc flag is
 * true.
 */
using System;
using LibraryApp;
using System.Windows.Forms;
using System.Collections;

namespace HosReg.Plus
{
    public partial class FrmHieuChinh : Form
    {
        public FrmHieuChinh(string pFormText, DateTime pNgayLV, string pMaBn, bool pMenuMoKhoaKham, bool pMenuTheBHYT,
            bool pMenuThayMaBA, string pTaiKhoan, string pTenMay, string pModule, bool pBANT, string pMaKhoa, bool pChinhDoiTuong,
            string pThangKT, string pThangNam, string pNamKt, bool pOpc)
        {
            InitializeComponent();
            this.Text = pFormText;
            // Field initializers have already run here, so objBenhNhan exists; the returned table
            // replaces the empty Hashtable created by the field.
            htSystem = objBenhNhan.GetSystem();
            // A missing key gives null, which the null-conditional and ?? turn into an empty
            // string.
            sMaBvKb = htSystem["mabvbh"]?.ToString() ?? "";
            sMaTinh = htSystem["matinh"]?.ToString() ?? "";
            // The "0" prefix makes a missing or null setting parse as 0; a stored "5" becomes
            // "05", which is 5.
            iPhuongXa = Convert.ToInt32("0" + htSystem["phuongxa"]?.ToString());
            iHangBv = Convert.ToInt32("0" + htSystem["hangbv"]);
            iTreEmChonTuyen = Convert.ToInt32("0" + htSystem["treemchontuyen"]);
            iCC48gio = Convert.ToInt32("0" + htSystem["cc48gio"]);
            iQlvc = Convert.ToInt32("0" + htSystem["qlvc_traituyen"]);
            // Same "0" prefix: an absent value gives 0, and "1.5" becomes "01.5", which is 1.5.
            fLuongTT = float.Parse("0" + htSystem["luongtt"]?.ToString());
            iSoThang_Ltt = Convert.ToInt32("0" + htSystem["sothang_ltt"]);
            iToaThuocCA = Convert.ToInt32("0" + htSystem["toathuocca"]);

            dNgay = pNgayLV;
            sMaBn = pMaBn;
            sTaiKhoan = pTaiKhoan;
            sTenMay = pTenMay;
            sModule = pModule;
            bBANT = pBANT;
            sMaKhoa = pMaKhoa;
            bChinhDoiTuong = pChinhDoiTuong;
            sThangKT = pThangKT;
            sThangNam = pThangNam;
            sNamKT = pNamKt;
            bOpc = pOpc;

            // Item keys must match the Key values set in the designer, or the lookup finds
            // nothing. The ICD-change item shares the record-number flag.
            btnBar.Groups["Group1"].Items["mokhoadangkham"].Enabled = pMenuMoKhoaKham;
            btnBar.Groups["Group1"].Items["bhyt"].Enabled = pMenuTheBHYT;
            btnBar.Groups["Group1"].Items["thaymaba"].Enabled = pMenuThayMaBA;
            btnBar.Groups["Group1"].Items["thaymaicd"].Enabled = pMenuThayMaBA;
        }

        private ClsBDmBenhNhan objBenhNhan = new ClsBDmBenhNhan();
        private FrmHieuChinhBN frmHieuChinhBN;
        private FrmMoKhoaDangKham frmMoKhoaDangKham;
        private FrmBHYT frmBHYT;
        private FrmChuyenBA frmChuyenBA;
        private FrmChuyenICD frmChuyenICD;
        private string sMaBvKb;
        private DateTime dNgay;
        private string sMaTinh;
        private string sMaBn;
        private string sTaiKhoan;
        private string sTenMay;
        private string sModule;
        private int iPhuongXa = 0;
        private int iHangBv = 0;
        private string sMaKhoa;
        private bool bBANT = false;
        private bool bChinhDoiTuong = false;
        private int iTreEmChonTuyen = 0;
        private int iCC48gio = 0;
        private int iQlvc = 0;
        private float fLuongTT = 0;
        private int iSoThang_Ltt = 0;
        private string sThangKT = "";
        private string sNamKT = "";
        private string sThangNam = "";
        private int iToaThuocCA = 0;

        private bool bOpc = false;
        private System.Collections.Hashtable htSystem = new Hashtable();

        private void btnBar_ItemClick(object sender, Janus.Windows.ButtonBar.ItemEventArgs e)
        {
            // Dispatches on the bar's currently selected item key; keys with no case do nothing.
            switch (btnBar.SelectedItem.Key)
            {
                case "benhnhan":
                    loadHieuChinhBN();
                    break;
                case "mokhoadangkham":
                    loadSuCo();
                    break;
                case "bhyt":
                    loadBHYT();
                    break;
                case "thaymaba":
                    loadBenhBA();
                    break;
                case "thaymaicd":
                    loadBenh();
                    break;
                case "dong":
                    // Checks the most recently built patient-edit child, even when another screen
                    // is currently in the panel.
                    if (!frmHieuChinhBN.bKetThuc)
                    {
                        MsgBoxAdv.Information("Chưa hoàn thành thao tác. Không thể kết thúc đóng.");
                        return;
                    }
                    // Disposing the form closes it without going through the blocked path again.
                    this.Dispose();
                    break;
                default:
                    break;
            }
        }

        private void FrmHieuChinh_Load(object sender, EventArgs e)
        {
            // The patient-edit screen is shown on open, so frmHieuChinhBN holds a child before any
            // button is clicked.
            loadHieuChinhBN();
        }

        private void loadHieuChinhBN()
        {
            // A new instance is built on every click, so unsaved state from an earlier
            // patient-edit screen is not carried over.
            frmHieuChinhBN = new FrmHieuChinhBN(sMaBvKb, dNgay, sMaTinh, sMaBn, sTaiKhoan, sTenMay, sModule,
            iPhuongXa, iHangBv, bBANT, sMaKhoa, bChinhDoiTuong, iTreEmChonTuyen, iQlvc, fLuongTT, iSoThang_Ltt, iToaThuocCA,
            sThangKT, sNamKT, bOpc);
            // A Form must be non-top-level before it can be added to another control's Controls
            // collection; WinForms raises an exception otherwise.
            frmHieuChinhBN.TopLevel = false;
            // Removes whichever child screen was shown before, keeping only one screen in the
            // panel.
            panel1.Controls.Clear();
            panel1.Controls.Add(frmHieuChinhBN);
            // Fill docking makes the child track the panel's size.
            frmHieuChinhBN.Dock = DockStyle.Fill;
            frmHieuChinhBN.Show();
            frmHieuChinhBN.Activate();
        }

        private void loadSuCo()
        {
            // Only this screen receives both the month and month-year values.
            frmMoKhoaDangKham = new FrmMoKhoaDangKham(dNgay, sTaiKhoan, sTenMay, sModule, sThangKT, sThangNam);
            frmMoKhoaDangKham.TopLevel = false;
            panel1.Controls.Clear();
            panel1.Controls.Add(frmMoKhoaDangKham);
            frmMoKhoaDangKham.Dock = DockStyle.Fill;
            frmMoKhoaDangKham.Show();
            frmMoKhoaDangKham.Activate();
        }

        private void loadBHYT()
        {
            frmBHYT = new FrmBHYT(dNgay, sTaiKhoan, sTenMay, sModule);
            frmBHYT.TopLevel = false;
            panel1.Controls.Clear();
            panel1.Controls.Add(frmBHYT);
            frmBHYT.Dock = DockStyle.Fill;
            frmBHYT.Show();
            frmBHYT.Activate();
        }

        private void loadBenhBA()
        {
            // Receives the year value held in sNamKT.
            frmChuyenBA = new FrmChuyenBA(dNgay, sTaiKhoan, sTenMay, sModule, sNamKT);
            frmChuyenBA.TopLevel = false;
            panel1.Controls.Clear();
            panel1.Controls.Add(frmChuyenBA);
            frmChuyenBA.Dock = DockStyle.Fill;
            frmChuyenBA.Show();
            frmChuyenBA.Activate();
        }

        private void loadBenh()
        {
            frmChuyenICD = new FrmChuyenICD(dNgay, sTaiKhoan, sTenMay, sModule);
            frmChuyenICD.TopLevel = false;
            panel1.Controls.Clear();
            panel1.Controls.Add(frmChuyenICD);
            frmChuyenICD.Dock = DockStyle.Fill;
            frmChuyenICD.Show();
            frmChuyenICD.Activate();
        }

        private void FrmHieuChinh_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Releases the form and its child screens once closing completes.
            this.Dispose();
        }
    }
}
