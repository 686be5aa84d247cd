/*
 * A Windows Forms dialog whose constructor stores about twenty caller-supplied settings and reads
 * a few configuration parameters. It then limits two date pickers to a statistics period fetched
 * from the data layer and builds auto-complete lists for the ward-abbreviation box and the
 * txtBHMoi1 box. It also sizes two text boxes and settles the thongtu37 mode from a parameter and
 * the passed date. The helper methods fill the age-unit, sex and country combos. The catalog
 * lookups each open a modal FrmFind search over an SQL query, copy the chosen code and name into a
 * pair of boxes and move focus to the next field, so the ethnicity, religion, occupation and
 * position lookups chain one into the next. The ward lookup can also rebuild the address boxes,
 * and its 4750 variant hands all of that work to DmDiaphuong4750_2Cap.
 */
using DataAccess;
using System;
using System.Data;
using System.Windows.Forms;
using System.Collections;
using Janus.Windows.GridEX;
using Janus.Windows.GridEX.EditControls;
using DH.XML4750;
using DH.XML4750.Adapters;
using LibraryApp;

namespace HosReg.Plus
{
    public partial class FrmHieuChinhBN : Form
    {
        DataTable dtBenhNhan;
        DataTable dtThongTin;
        DataTable dtDVTuoi;
        DataTable dtTTChuyenTuyen;
        ClsBDmBenhNhan objBenhNhan = new ClsBDmBenhNhan();
        /// <summary>
        /// Public and starts true; none of the code here changes it, so a caller that reads it sees
        /// true unless other code of the class clears it.
        /// </summary>
        public bool bKetThuc = true;
        bool bChinh = false;
        bool bBoqua = false;
        int iRow = 0;
        String sMaBvKb;
        String sMaTinh;
        string strMaBN;
        string iMaBN;
        DateTime dNgay;
        bool cophieuthu;
        string taikhoan, tenmay, module, noidung;
        string sMaKhoa;
        string sMaDt;
        string SOID = "";
        Hashtable htBenhNhan;
        int iBHYT = 0, iPhuongXa = 0, iHangBv = 0, iTuyenBv = 0;
        bool bBANT = false;
        bool BANT_TheoMoDule = false;
        private bool bChinhDoiTuong = false;
        private int iTreEmChonTuyen = 0;
        private int iQlvc = 0;
        private float fLuongTT = 0;
        private int iSoThang_Ltt = 0;
        private int iToaThuocCA = 0;
        private String sThangkt = "";
        private String sNamkt = "";
        private DateTime ngaygiahan, tungay, denngay;
        /// <summary>
        /// Prefixing "0" lets a missing or empty parameter (null or "") parse as 0, while "1"
        /// becomes "01" and parses as 1; the same prefix trick is used for "tuyenbv" and
        /// "hotrocpkcb" in the constructor.
        /// </summary>
        private int SysNgoaitruPhieuthu = Convert.ToInt32("0" + ClsThamSo.GetThamSo("ngoaitru.phieuthu"));
        private Hashtable htDoiTuong = null;
        private Hashtable htTienCK = null;
        private OTH.XForms.HosBHXH.ECheckMaThe2018 clsThongTuyen;
        /// <summary>
        /// Both abbreviation lists are filled in the constructor by GetVietTat: this one with the
        /// flag true, arrTrongTinh with false, each for sMaTinh; chkTinh decides which one feeds
        /// the txtVietTat suggestions.
        /// </summary>
        private ArrayList arrToanQuoc = new ArrayList();
        private ArrayList arrTrongTinh = new ArrayList();
        private int iTuyenCMKT = 0;

        /// <summary>
        /// 0 - không sử dụng QĐ 37
        /// 1 - bản cũ (Chỉ đúng từ 1/3/2016)
        /// 2 - bản mới. Đúng từ 1/7/2016
        /// </summary>
        private string thongtu37 = "0";
        private string[] arrQR_CCCD;
        private bool bOpc = false;

        private DanhMucB.FrmDanhMuc frmNoiCap;
        private System.ComponentModel.IContainer components = null;

        private Panel panel2;
        private Panel panel3;
        private Panel panel4;
        private Janus.Windows.EditControls.UIGroupBox groupBox1;
        private Janus.Windows.GridEX.GridEX dgBenhNhan;
        private Janus.Windows.EditControls.UIGroupBox groupBox4;
        private Janus.Windows.GridEX.EditControls.EditBox txtVietTat;
        private CheckBox chkTinh;
        private Janus.Windows.EditControls.UIGroupBox groupBox11;
        private Label label52;
        private Label label25;
        private Janus.Windows.GridEX.EditControls.EditBox txtLoaiQH;
        private Label label27;
        private Janus.Windows.GridEX.EditControls.EditBox txtDiaChiQH;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenQH;
        private Janus.Windows.GridEX.EditControls.EditBox txtPhuongXa;
        private Janus.Windows.GridEX.EditControls.EditBox txtCMND;
        private Janus.Windows.GridEX.EditControls.EditBox txtDienThoai;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaXa;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaCV;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaNghe;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenTG;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenDToc;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaTG;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaDToc;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenCV;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenNghe;
        private Label label48;
        private Janus.Windows.GridEX.EditControls.EditBox txtNoiCT;
        private Label label15;
        private Label label12;
        private Label label13;
        private Label label11;
        private Label label10;
        private Label label9;
        private Label label8;
        private Label label7;
        private Janus.Windows.GridEX.EditControls.EditBox txtDiaChi;
        private Label label6;
        private Label label5;
        private Label label4;
        private Janus.Windows.GridEX.EditControls.EditBox txtTen;
        private Janus.Windows.GridEX.EditControls.EditBox txtHoLot;
        private Label label3;
        private Panel panel5;
        private Janus.Windows.GridEX.EditControls.MultiColumnCombo mcboGioiTinh;
        private Janus.Windows.CalendarCombo.CalendarCombo ccboNgaySinh;
        private Janus.Windows.GridEX.EditControls.MultiColumnCombo mcboQuocGia;
        private Janus.Windows.GridEX.EditControls.MultiColumnCombo mcboDvtuoi;
        private Janus.Windows.GridEX.EditControls.IntegerUpDown numTuoi;
        private Panel panel1;
        private Janus.Windows.EditControls.UIButton btnLuu;
        private Janus.Windows.EditControls.UIButton btnBoqua;
        private Janus.Windows.EditControls.UIButton btnChinh;
        private Label label14;
        private Janus.Windows.GridEX.EditControls.EditBox txtMakb;
        private Janus.Windows.GridEX.EditControls.EditBox txtMabn;
        private Label label2;
        private Janus.Windows.GridEX.EditControls.EditBox txtGiayKS;
        private Label label17;
        private Janus.Windows.EditControls.UIButton btnEsc;
        private Janus.Windows.EditControls.UIButton btnCapNhat;
        private Janus.Windows.EditControls.UIGroupBox grpBH;
        private Label label20;
        private Label label23;
        private Label label22;
        private Label label21;
        private Janus.Windows.CalendarCombo.CalendarCombo ccboNgayBD;
        private Janus.Windows.CalendarCombo.CalendarCombo ccboNgayKT;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaNoiCap;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenBVDK;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenNoiCap;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaBVDK;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenBVKB;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaBVKB;
        private Janus.Windows.GridEX.EditControls.EditBox txtBHMoi1;
        private Janus.Windows.GridEX.EditControls.EditBox txtBHMoi2;
        private Janus.Windows.GridEX.EditControls.EditBox txtBHMoi3;
        private Janus.Windows.GridEX.EditControls.EditBox txtBHMoi4;
        private Janus.Windows.GridEX.EditControls.EditBox txtBHMoi5;
        private Janus.Windows.GridEX.EditControls.EditBox txtBHMoi6;
        private Panel palBHMoi;
        private Janus.Windows.GridEX.EditControls.EditBox txtThe;
        private RadioButton optTraiTuyen;
        private RadioButton optCungTuyen;
        private Janus.Windows.EditControls.UIGroupBox grpTuyen;
        private Janus.Windows.GridEX.EditControls.EditBox txtTuyen;
        private Label label18;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenBVCap;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaBVCap;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenBV;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaBV;
        private Janus.Windows.GridEX.EditControls.EditBox txtNoiGT;
        private Label label19;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaNoiGT;
        private CheckBox chkCapCuu;
        private Janus.Windows.GridEX.EditControls.EditBox txtTinhTrang;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaDT;
        private Label label28;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenDT;
        private Janus.Windows.GridEX.EditControls.EditBox txtCongKham;
        private Label label29;
        private Janus.Windows.GridEX.EditControls.EditBox txtDiaChiNoiCT;
        private Label label30;
        private Label label26;
        private Janus.Windows.GridEX.EditControls.EditBox txtBacLuong;
        private CheckBox chkNamSinh;
        private Label label16;
        private Janus.Windows.GridEX.EditControls.EditBox txtNamSinh;
        private Janus.Windows.GridEX.EditControls.EditBox txtBH;
        private Janus.Windows.GridEX.EditControls.EditBox txtTuyenBv;
        private Label label85;
        private Janus.Windows.GridEX.EditControls.MultiColumnCombo mcboSS;
        private CheckBox chkMienGiam;
        private Janus.Windows.GridEX.EditControls.EditBox txtMienChiTra;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaHoNgheo;
        private Label label86;
        private Janus.Windows.GridEX.EditControls.EditBox txtChanDoanTD;
        private Label label31;
        private Panel palSinhHieu;
        private Label label44;
        private Label label34;
        private Label label1;
        private Label label35;
        private Label label41;
        private Label label40;
        private Label label32;
        private MaskedTextBox numHuyetAp;
        private Label label33;
        private Label label39;
        private Label label43;
        private Label label36;
        private Label label45;
        private Label label38;
        private Label label46;
        private Label label37;
        private Label label42;
        private Label label47;
        private LinkLabel lblDong;
        private LinkLabel lblSinhHieu;
        private Janus.Windows.EditControls.UIButton btnCheckThongTuyen;
        private Janus.Windows.CalendarCombo.CalendarCombo cboNgayMien;
        private Label lblCM;
        private Label label24;
        private Janus.Windows.GridEX.EditControls.EditBox txtCMQH;
        private Janus.Windows.GridEX.EditControls.EditBox txtDienThoaiQH;
        private Janus.Windows.GridEX.EditControls.EditBox numNhipTho;
        private Janus.Windows.GridEX.EditControls.EditBox numMach;
        private Janus.Windows.GridEX.EditControls.EditBox numNhietDo;
        private Janus.Windows.GridEX.EditControls.EditBox numVongDau;
        private Janus.Windows.GridEX.EditControls.EditBox numVongNguc;
        private Janus.Windows.GridEX.EditControls.EditBox numChieuCao;
        private Panel panel7;
        private Label label49;
        private Label label50;
        private Janus.Windows.CalendarCombo.CalendarCombo ccboTuNgay;
        private Janus.Windows.CalendarCombo.CalendarCombo ccboDenNgay;
        private CheckBox chkAll;
        private Janus.Windows.EditControls.UIButton btnCapNhatLuongTT;
        private Janus.Windows.CalendarCombo.CalendarCombo cboNgay5Nam;
        private Label label201;
        private Janus.Windows.GridEX.EditControls.EditBox txtId;
        private CheckBox chkTheTam;
        private Janus.Windows.GridEX.EditControls.EditBox txtTheTam;
        private Janus.Windows.GridEX.EditControls.EditBox txtBHXH;
        private Janus.Windows.GridEX.EditControls.EditBox txtHb;
        private Label label206;
        private Label label205;
        private Janus.Windows.GridEX.EditControls.EditBox txtFio2;
        private Label label208;
        private Label label207;
        private TabControl tabControl;
        private TabPage tabSinhHieu;
        private TabPage tabKhamLao;
        private Janus.Windows.CalendarCombo.CalendarCombo ccboNgayChungNhanLao;
        private Label label210;
        private Label label209;
        private Janus.Windows.GridEX.EditControls.EditBox txtMaBvDieuTriLao;
        private Janus.Windows.GridEX.EditControls.EditBox txtTenBvDieuTriLao;
        private TabPage tabThongTin;
        private Janus.Windows.GridEX.EditControls.EditBox txtSoBHXH;
        private Janus.Windows.GridEX.EditControls.EditBox txtEmail;
        private Label label51;
        private Label label53;
        private ComboBox cboNhomMau;
        private Label label215;
        private Janus.Windows.GridEX.EditControls.EditBox txtSoChuyenTuyenTD;
        private Label label202;
        private Janus.Windows.GridEX.EditControls.MultiColumnCombo mcboTTChuyenTuyen;
        private Label label212;
        private TabPage tabChuyenTuyen;
        private LinkLabel lblChuyenTuyen;
        private Janus.Windows.CalendarCombo.CalendarCombo cboDTDenNgay;
        private Janus.Windows.CalendarCombo.CalendarCombo cboDTTuNgay;
        private Label label203;
        private Label label204;
        private Janus.Windows.GridEX.EditControls.EditBox txtGiayLuuCv;
        private Label label214;
        private Janus.Windows.EditControls.UIButton btnGiayCv;
        private CheckBox chkXNGiayLuu;
        private Janus.Windows.GridEX.EditControls.EditBox txtGiayLuu;
        private Label label213;
        private Janus.Windows.EditControls.UIButton btnGiayLuu;
        private Janus.Windows.EditControls.UIGroupBox grpLao;
        private RadioButton optLaoLanhThuoc;
        private RadioButton optKhamLao;
        private Janus.Windows.GridEX.EditControls.NumericEditBox numCanNang;
        private Label label217;
        private Label label216;
        private Janus.Windows.GridEX.EditControls.EditBox txtNoiCap;
        private Janus.Windows.CalendarCombo.CalendarCombo cboNgayCap;
        private ImageList imgList;

        /// <summary>
        /// InitializeComponent has to run first, because the rest of the constructor writes to
        /// controls such as chkAll, the date pickers and the text boxes, which do not exist before
        /// it.
        /// </summary>
        public FrmHieuChinhBN(String pMaBvKb, DateTime pNgay, String pMaTinh, string pMaBn, string pTaiKhoan, string pTenMay, string pModule, int pPhuongXa, int pHangBv, bool pBANT, string pMaKhoa, bool pChinhDoiTuong, int pTreEmChonTuyen, int pQlvc, float pLuongTT, int pSoThang_Ltt, int pToaThuocCA, string pThangKt, string pNamKt, bool pOpc)
        {
            InitializeComponent();
            sMaBvKb = pMaBvKb;
            dNgay = pNgay;
            sMaTinh = pMaTinh;
            iMaBN = pMaBn;
            bBANT = pBANT;
            // bBANT and BANT_TheoMoDule start with the same value, so other code can change bBANT
            // while BANT_TheoMoDule keeps the value the caller passed in.
            BANT_TheoMoDule = pBANT;
            taikhoan = pTaiKhoan;
            tenmay = pTenMay;
            module = pModule;
            iPhuongXa = pPhuongXa;
            iHangBv = pHangBv;
            sMaKhoa = pMaKhoa;
            bChinhDoiTuong = pChinhDoiTuong;
            iTreEmChonTuyen = pTreEmChonTuyen;
            iQlvc = pQlvc;
            fLuongTT = pLuongTT;
            iSoThang_Ltt = pSoThang_Ltt;
            iToaThuocCA = pToaThuocCA;
            // The hospital-level parameter is read once here rather than passed in, using the same
            // "0" prefix so that an unset parameter gives 0.
            iTuyenBv = Convert.ToInt32("0" + ClsThamSo.GetThamSo("tuyenbv"));
            sThangkt = pThangKt;
            sNamkt = pNamKt;
            bOpc = pOpc;
            // The chkAll check box is only offered when the caller did not pass pBANT as true.
            this.chkAll.Visible = !bBANT;

            // Both pickers first show the working date and are then limited to the period's
            // bounds; they share one window, so any range picked with them stays inside the
            // statistics period.
            this.ccboTuNgay.Value = pNgay;
            this.ccboDenNgay.Value = pNgay;

            // The period is looked up by month and year joined with a slash; the casts below need
            // both "tungay" and "denngay" in the returned Hashtable to hold DateTime values,
            // otherwise the cast throws and the form is never built.
            Hashtable hashSNKT = objBenhNhan.GetNgayThongKe(pThangKt + "/" + pNamKt);
            this.tungay = (DateTime)hashSNKT["tungay"];
            this.denngay = (DateTime)hashSNKT["denngay"];

            this.ccboTuNgay.MinDate = tungay;
            this.ccboTuNgay.MaxDate = denngay;

            this.ccboDenNgay.MinDate = tungay;
            this.ccboDenNgay.MaxDate = denngay;

            // A ward setting of 0 starts the form limited to the current province; any other value
            // starts it nationwide, which changes both the suggestions built below and the WHERE
            // clause in show_DMXa.
            chkTinh.Checked = (iPhuongXa == 0) ? true : false;

            // Khởi tạo các item tự động hoàn thành cho ô viết tắt
            AutoCompleteStringCollection autoCompleteStringCollection = new AutoCompleteStringCollection();
            DataAccess.Adapters.DmXaAdapter daoDmXa = new DataAccess.Adapters.DmXaAdapter();

            // Both lists are loaded now so that later code can swap the suggestion source when
            // chkTinh changes without going back to the database; only the one that matches
            // chkTinh is used here.
            arrTrongTinh = daoDmXa.GetVietTat(sMaTinh, false);
            arrToanQuoc = daoDmXa.GetVietTat(sMaTinh, true);
            if (chkTinh.Checked)
            {
                for (int i = 0; i < arrTrongTinh.Count; i++)
                {
                    // A null entry becomes an empty string, because AutoCompleteStringCollection
                    // takes strings and null has no ToString.
                    autoCompleteStringCollection.Add((arrTrongTinh[i] ?? "").ToString());
                }
            }
            else
            {
                for (int i = 0; i < arrToanQuoc.Count; i++)
                {
                    autoCompleteStringCollection.Add((arrToanQuoc[i] ?? "").ToString());
                }
            }
            // Suggest mode shows a drop-down of matches without filling in the box, and
            // CustomSource makes txtVietTat use only the collection built above.
            txtVietTat.AutoCompleteMode = AutoCompleteMode.Suggest;
            txtVietTat.AutoCompleteSource = AutoCompleteSource.CustomSource;
            txtVietTat.AutoCompleteCustomSource = autoCompleteStringCollection;

            //Khởi tạo auto complete cho Ô mã cc 149-BHXHVN
            AutoCompleteStringCollection aMaCC = new AutoCompleteStringCollection();
            ArrayList arrCC = new ArrayList();
            // The new ArrayList made on the line above is replaced by the list returned from
            // GetMaCC(true), whose entries, with null turned into "", become the suggestions for
            // txtBHMoi1.
            arrCC = objBenhNhan.GetMaCC(true);
            for (int i = 0; i < arrCC.Count; i++)
            {
                aMaCC.Add((arrCC[i] ?? "").ToString());
            }
            txtBHMoi1.AutoCompleteMode = AutoCompleteMode.Suggest;
            txtBHMoi1.AutoCompleteSource = AutoCompleteSource.CustomSource;
            txtBHMoi1.AutoCompleteCustomSource = aMaCC;

            // Fix Noi CT
            if (iToaThuocCA == 1)
            {
                // When iToaThuocCA is 1 the box shrinks from 310 to 208 pixels wide; the height
                // stays 20 in both cases.
                txtNoiCT.Size = new System.Drawing.Size(208, 20);
            }
            else
            {
                txtNoiCT.Size = new System.Drawing.Size(310, 20);
            }

            // Thay đổi UI Địa chỉ BN
            if (Convert.ToInt32("0" + ClsThamSo.GetThamSo("hotrocpkcb")) == 1)
            {
                // The address box follows the same 208-or-310 width rule, driven by the
                // "hotrocpkcb" parameter instead of a constructor argument.
                txtDiaChi.Size = new System.Drawing.Size(208, 20);
            }
            else
            {
                txtDiaChi.Size = new System.Drawing.Size(310, 20);
            }

            // Thong tu 37
            if (LibraryApp.ClsThamSo.GetThamSo("thongtu37") == "1")
            {
                if (pNgay >= new DateTime(2016, 3, 1)) thongtu37 = "1";
                else thongtu37 = "0";
            }
            else if (LibraryApp.ClsThamSo.GetThamSo("thongtu37") == "2") //2016/7/1
            {
                if (pNgay >= new DateTime(2016, 7, 1)) thongtu37 = "2";
                else thongtu37 = "1";
            }
            else thongtu37 = "0";


            Helper.SetMaxLengthControlSoDienThoai(txtDienThoai);
            Helper.SetMaxLengthControlSoDienThoai(txtDienThoaiQH);
        }
        /// <summary>
        /// Builds an in-memory table of three age units with codes 1, 2 and 3 and binds it to
        /// mcboDvtuoi. ValueMember is the integer code, so the combo's value is 1, 2 or 3, while
        /// the user sees the caption. The table is kept in dtDVTuoi, unlike the sex table, which
        /// lives only as long as its binding.
        /// </summary>
        private void loadDVTuoi()
        {
            dtDVTuoi = new DataTable("dvttuoi");
            dtDVTuoi.Columns.Add(new DataColumn("dvttuoi", typeof(int)));
            dtDVTuoi.Columns.Add(new DataColumn("diengiai", typeof(string)));
            DataRow dr = dtDVTuoi.NewRow();
            dr["dvttuoi"] = 1;
            dr["diengiai"] = "Tuổi";
            dtDVTuoi.Rows.Add(dr);
            // AcceptChanges after each Add marks the row Unchanged, so the finished table reports
            // no pending changes to anything bound to it.
            dtDVTuoi.AcceptChanges();
            dr = dtDVTuoi.NewRow();
            dr["dvttuoi"] = 2;
            dr["diengiai"] = "Tháng";
            dtDVTuoi.Rows.Add(dr);
            dtDVTuoi.AcceptChanges();
            dr = dtDVTuoi.NewRow();
            dr["dvttuoi"] = 3;
            dr["diengiai"] = "Ngày";
            dtDVTuoi.Rows.Add(dr);
            dtDVTuoi.AcceptChanges();
            // The data source is set before ValueMember and DisplayMember, and both name columns
            // created above; a misspelt name would fail to match a column.
            mcboDvtuoi.DataSource = dtDVTuoi;
            mcboDvtuoi.ValueMember = "dvttuoi";
            mcboDvtuoi.DisplayMember = "diengiai";
        }
        /// <summary>
        /// Same pattern as loadDVTuoi with two rows. The first caption maps to 1 and the second to
        /// 0, so code that reads the combo's value gets 1 or 0, not the caption.
        /// </summary>
        private void loadGioiTinh()
        {
            DataTable dtGioiTinh = new DataTable("gioitinh");
            dtGioiTinh.Columns.Add(new DataColumn("gioitinh", typeof(int)));
            dtGioiTinh.Columns.Add(new DataColumn("tengioitinh", typeof(string)));
            DataRow dr = dtGioiTinh.NewRow();
            dr["gioitinh"] = 1;
            dr["tengioitinh"] = "Nam";
            dtGioiTinh.Rows.Add(dr);
            dtGioiTinh.AcceptChanges();
            dr = dtGioiTinh.NewRow();
            dr["gioitinh"] = 0;
            dr["tengioitinh"] = "Nữ";
            dtGioiTinh.Rows.Add(dr);
            dtGioiTinh.AcceptChanges();
            mcboGioiTinh.DataSource = dtGioiTinh;
            mcboGioiTinh.ValueMember = "gioitinh";
            mcboGioiTinh.DisplayMember = "tengioitinh";
        }
        /// <summary>
        /// Any exception from the query or from binding is caught and shown as an error box. The
        /// form stays open with mcboQuocGia unbound, so no country can be picked.
        /// </summary>
        private void loadQuocGia()
        {
            try
            {
                // The returned table must have "maqg" and "tenqg" columns, because the value and
                // display members below name them.
                DataTable dtQuocGia = objBenhNhan.GetQuocGia();
                mcboQuocGia.DataSource = dtQuocGia;
                mcboQuocGia.ValueMember = "maqg";
                mcboQuocGia.DisplayMember = "tenqg";
            }
            catch
            {
                MsgBoxAdv.Error("Lỗi khi nạp danh sách quốc gia.");
            }
        }

        /// <summary>
        /// The lookup lists every row ordered by code. If the user picks a row, its code and name
        /// go into the two boxes, a null cell becoming "", and focus moves to the religion code
        /// box. If the user cancels (resultRow is null), the boxes keep their old text and focus
        /// returns to the ethnicity code box. The next three lookups follow the same pattern.
        /// </summary>
        private void show_DMDanToc()
        {
            // The second argument is the full SQL text run over ClsConnection.conn, and the string
            // array supplies one caption per selected column, in the same order as madt, tendt.
            DanhMucB.FrmFind showRow = new DanhMucB.FrmFind(Janus.Windows.Common.VisualStyle.Standard, "select madt,tendt from " + ClsTableName.tbl_dmdantoc + " order by madt", "Danh mục dân tộc", new string[] { "Mã dân tộc", "Tên dân tộc" }, ClsConnection.conn);
            showRow.AddRowCondition("tendt", "Tên dân tộc");
            showRow.ShowDialog();
            if (showRow.resultRow != null)
            {
                txtMaDToc.Text = showRow.resultRow.Cells["madt"].Value?.ToString() ?? "";
                txtTenDToc.Text = showRow.resultRow.Cells["tendt"].Value?.ToString() ?? "";
                // Moving focus to the next code box chains data entry: ethnicity leads to
                // religion, religion to occupation and occupation to position.
                txtMaTG.Focus();
            }
            else
            {
                txtMaDToc.Focus();
            }
        }

        /// <summary>
        /// Same flow as show_DMDanToc over the religion table; a pick fills the matg and tentg
        /// boxes and moves on to the occupation code.
        /// </summary>
        private void show_DMTonGiao()
        {
            DanhMucB.FrmFind showRow = new DanhMucB.FrmFind(Janus.Windows.Common.VisualStyle.Standard, "select matg,tentg from " + ClsTableName.tbl_dmtongiao + " order by matg", "Danh mục tôn giáo", new string[] { "Mã tôn giáo", "Tên tôn giáo" }, ClsConnection.conn);
            showRow.AddRowCondition("tentg", "Tên tôn giáo");
            showRow.ShowDialog();
            if (showRow.resultRow != null)
            {
                txtMaTG.Text = showRow.resultRow.Cells["matg"].Value?.ToString() ?? "";
                txtTenTG.Text = showRow.resultRow.Cells["tentg"].Value?.ToString() ?? "";
                txtMaNghe.Focus();
            }
            else
            {
                txtMaTG.Focus();
            }
        }

        /// <summary>
        /// Same flow over the occupation table; a pick fills the manghe and tennghe boxes and moves
        /// focus to the position code.
        /// </summary>
        private void show_DMNghe()
        {
            DanhMucB.FrmFind showRow = new DanhMucB.FrmFind(Janus.Windows.Common.VisualStyle.Standard, "select manghe,tennghe from " + ClsTableName.tbl_dmnghe + " order by manghe", "Danh mục nghề nghiệp", new string[] { "Mã nghề", "Tên nghề" }, ClsConnection.conn);
            showRow.AddRowCondition("tennghe", "Tên nghề nghiệp");
            showRow.ShowDialog();
            if (showRow.resultRow != null)
            {
                txtMaNghe.Text = showRow.resultRow.Cells["manghe"].Value?.ToString() ?? "";
                txtTenNghe.Text = showRow.resultRow.Cells["tennghe"].Value?.ToString() ?? "";
                txtMaCV.Focus();
            }
            else
            {
                txtMaNghe.Focus();
            }
        }
        /// <summary>
        /// Last link of the chain; a pick fills the macv and tencv boxes and moves focus to
        /// txtNoiCT instead of another lookup.
        /// </summary>
        private void show_DMChucVu()
        {
            DanhMucB.FrmFind showRow = new DanhMucB.FrmFind(Janus.Windows.Common.VisualStyle.Standard, "select macv,tencv from " + ClsTableName.tbl_dmchucvu + " order by macv", "Danh mục chức vụ", new string[] { "Mã chức vụ", "Tên chức vụ" }, ClsConnection.conn);
            showRow.AddRowCondition("tencv", "Tên chức vụ");
            showRow.ShowDialog();
            if (showRow.resultRow != null)
            {
                txtMaCV.Text = showRow.resultRow.Cells["macv"].Value?.ToString() ?? "";
                txtTenCV.Text = showRow.resultRow.Cells["tencv"].Value?.ToString() ?? "";
                txtNoiCT.Focus();
            }
            else
            {
                txtMaCV.Focus();
            }
        }

        /// <summary>
        /// Builds a query that joins each ward to its district and the district to its province, so
        /// each result row carries the abbreviation, the ward code and all three names needed to
        /// rebuild the address.
        /// </summary>
        private void show_DMXa()
        {
            String sSql = " SELECT viettat, maxa, tenxa, tenhuyen, tentinh";
            sSql += " FROM " + ClsTableName.tbl_dmxa + " as xa ";

            sSql += " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " as huyen ";
            sSql += " ON xa.mahuyen =huyen.mahuyen";

            sSql += " LEFT JOIN " + ClsTableName.tbl_dmtinh + " as tinh ";
            sSql += " ON huyen.matinh = tinh.matinh";

            if (this.chkTinh.Checked)
            {
                // The province code is embedded as a literal with single quotes doubled, so a code
                // that contains a quote still gives valid SQL. Filtering on the district's
                // province column also drops wards with no matching district, so in the
                // province-only mode the left join keeps no unmatched rows.
                sSql += " WHERE huyen.matinh = '" + (this.sMaTinh ?? "").Replace("'", "''") + "'";
            }
            // Sorting by abbreviation matches the column the user types into txtVietTat.
            sSql += " ORDER BY viettat";

            // Five captions for the five selected columns, in the order viettat, maxa, tenxa,
            // tenhuyen, tentinh.
            DanhMucB.FrmFind showRow = new DanhMucB.FrmFind(Janus.Windows.Common.VisualStyle.Standard, sSql, "Danh mục phường xã", new string[] { "Viết tắt", "Mã xã", "Tên xã", "Tên huyện", "Tên tỉnh" }, ClsConnection.conn);
            showRow.AddRowCondition("tenxa", "Tên xã");
            showRow.AddRowCondition("tenhuyen", "Tên huyện");
            showRow.AddRowCondition("tentinh", "Tên tỉnh");
            showRow.AddRowCondition("viettat", "Viết tắt");
            showRow.ShowDialog();
            if (showRow.resultRow != null)
            {
                txtVietTat.Text = showRow.resultRow.Cells["viettat"].Value?.ToString() ?? "";
                txtMaXa.Text = showRow.resultRow.Cells["maxa"].Value?.ToString() ?? "";
                // The ward, district and province names, with null cells turned into "", are
                // passed with txtDiaChi and txtPhuongXa, so this one call handles both address
                // boxes instead of this method writing them.
                DH.XML4750.Adapters.DmDiaphuong4750_2Cap.taoDiaChi(txtDiaChi, txtPhuongXa,
                    showRow.resultRow.Cells["tenxa"].Value?.ToString() ?? "",
                    showRow.resultRow.Cells["tenhuyen"].Value?.ToString() ?? "",
                    showRow.resultRow.Cells["tentinh"].Value?.ToString() ?? "");

                txtDienThoai.Focus();
            }
            else
            {
                // Unlike the other lookups, cancelling here clears the abbreviation and ward code,
                // so the form is not left with an abbreviation that no ward in the list matched.
                txtVietTat.Text = "";
                txtMaXa.Text = "";
                txtVietTat.Focus();
            }
        }

        /// <summary>
        /// Passes the same boxes as show_DMXa plus chkTinh and sMaTinh to
        /// DmDiaphuong4750_2Cap.show_DMXa4750Reg, so the query, the province filter, filling the
        /// fields and moving focus all happen inside that call.
        /// </summary>
        private void show_DMXa4750()
        {
            DmDiaphuong4750_2Cap.show_DMXa4750Reg(txtVietTat, txtMaXa, txtDienThoai, txtDiaChi, txtPhuongXa, chkTinh, sMaTinh);
        }
    }
}
