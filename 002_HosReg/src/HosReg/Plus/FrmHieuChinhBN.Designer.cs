using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Janus.Windows.CalendarCombo;
using Janus.Windows.EditControls;
using Janus.Windows.GridEX;
using Janus.Windows.GridEX.EditControls;

namespace HosReg.Plus
{
    partial class FrmHieuChinhBN
    {
        private Control pnlRow;
        private int xRow, yRow;

        // Starts a row of captioned boxes on pParent at height pY.
        private void Row(Control pParent, int pY)
        {
            pnlRow = pParent;
            xRow = 6;
            yRow = pY;
        }

        // Puts the caption (when given) and then c, pW wide, at the next place of the row.
        private T F<T>(T c, string pCaption, int pW) where T : Control
        {
            if (pCaption != null)
            {
                Label l = new Label { Text = pCaption, AutoSize = true, Location = new Point(xRow, yRow + 3) };
                pnlRow.Controls.Add(l);
                xRow += l.PreferredWidth + 2;
            }
            c.Location = new Point(xRow, yRow);
            c.Width = pW;
            pnlRow.Controls.Add(c);
            xRow += pW + 6;
            return c;
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.imgList = new ImageList(this.components);
            // Blank images; the catalog of ID-card issuing places shows 7 (up) and 8 (down).
            for (int i = 0; i < 9; i++) this.imgList.Images.Add(new Bitmap(16, 16));
            this.SuspendLayout();

            // Left: the visit list and its filter.
            this.panel2 = new Panel { Dock = DockStyle.Left, Width = 330 };
            this.panel7 = new Panel { Dock = DockStyle.Top, Height = 58 };
            Row(panel7, 4);
            F(ccboTuNgay = new CalendarCombo(), "Từ ngày", 95);
            F(ccboDenNgay = new CalendarCombo(), "Đến", 95);
            Row(panel7, 30);
            F(btnCapNhat = new UIButton { Text = "Cập nhật" }, null, 80);
            F(chkAll = new CheckBox { Text = "Chọn hết" }, null, 75);
            F(btnCapNhatLuongTT = new UIButton { Text = "Cập nhật lương TT" }, null, 130);
            this.groupBox1 = new UIGroupBox { Text = "Danh sách bệnh nhân", Dock = DockStyle.Fill };
            this.dgBenhNhan = new GridEX { Dock = DockStyle.Fill };
            this.dgBenhNhan.DesignTimeLayout = new GridEXLayout
            {
                LayoutString = "mabn|Mã BN|70|true\nmakb|Mã KB|85|true\nid|ID|40|false\nmaba|Mã BA|60|true\nbant|BANT|30|false\n"
                    + "maphong|Phòng|45|true\ntaikhoan|Tài khoản|60|false\nholot|Họ lót|110|true\nten|Tên|55|true\nngaybd|Từ ngày|70|false\n"
                    + "ngaykt|Đến ngày|70|false\ndain|Đã in|30|false\nravien|Ra viện|30|false\nngaymienct|Ngày miễn CT|70|false"
            };
            // The tick box of each visit (column chon), for "Chọn hết" and "Cập nhật lương TT".
            this.dgBenhNhan.Columns.Insert(0, new DataGridViewCheckBoxColumn { Name = "chon", DataPropertyName = "chon", HeaderText = "", Width = 24 });
            this.groupBox1.Controls.Add(this.dgBenhNhan);
            this.panel2.Controls.Add(this.groupBox1);
            this.panel2.Controls.Add(this.panel7);

            // Right: the visit's details, the card, the vital signs and the buttons.
            this.panel3 = new Panel { Dock = DockStyle.Fill };
            this.groupBox4 = new UIGroupBox { Text = "Thông tin bệnh nhân", Dock = DockStyle.Top, Height = 238 };
            Row(groupBox4, 16);
            F(txtMabn = new EditBox { ReadOnly = true }, "Mã BN", 80);
            F(txtMakb = new EditBox { ReadOnly = true }, "Mã KB", 95);
            F(txtId = new EditBox { ReadOnly = true }, "ID", 60);
            F(txtHoLot = new EditBox { CharacterCasing = CharacterCasing.Upper }, "Họ lót", 160);
            F(txtTen = new EditBox { CharacterCasing = CharacterCasing.Upper }, "Tên", 80);
            Row(groupBox4, 42);
            // Each combo's columns are set before the code gives it its list, so that the binding
            // raises no value change with a whole row as the value.
            F(ccboNgaySinh = new CalendarCombo(), "Ngày sinh", 95);
            F(chkNamSinh = new CheckBox { Text = "Chỉ năm sinh" }, null, 90);
            F(numTuoi = new IntegerUpDown(), "Tuổi", 55);
            F(mcboDvtuoi = new MultiColumnCombo { ComboStyle = ComboStyle.DropDownList, ValueMember = "dvttuoi", DisplayMember = "diengiai" }, null, 60);
            F(mcboGioiTinh = new MultiColumnCombo { ComboStyle = ComboStyle.DropDownList, ValueMember = "gioitinh", DisplayMember = "tengioitinh" }, "Giới", 55);
            F(mcboQuocGia = new MultiColumnCombo { ValueMember = "maqg", DisplayMember = "tenqg" }, "Quốc tịch", 130);
            Row(groupBox4, 68);
            F(txtVietTat = new EditBox(), "Viết tắt", 84);
            F(chkTinh = new CheckBox { Text = "Trong tỉnh" }, null, 80);
            F(txtMaXa = new EditBox { ReadOnly = true }, "Mã xã", 60);
            F(txtPhuongXa = new EditBox(), "Phường xã", 330);
            Row(groupBox4, 94);
            F(txtDiaChi = new EditBox(), "Địa chỉ", 310);
            F(txtDienThoai = new EditBox(), "Điện thoại", 95);
            F(txtCMND = new EditBox(), "CMND/CCCD", 105);
            Row(groupBox4, 120);
            F(txtNoiCap = new EditBox { ButtonStyle = EditButtonStyle.Ellipsis }, "Nơi cấp", 200);
            F(cboNgayCap = new CalendarCombo(), "Ngày cấp", 95);
            F(txtGiayKS = new EditBox(), "Giấy khai sinh", 120);
            Row(groupBox4, 146);
            F(txtMaDToc = new EditBox(), "Dân tộc", 35);
            F(txtTenDToc = new EditBox { ReadOnly = true }, null, 100);
            F(txtMaTG = new EditBox(), "Tôn giáo", 35);
            F(txtTenTG = new EditBox { ReadOnly = true }, null, 100);
            F(txtMaNghe = new EditBox(), "Nghề", 40);
            F(txtTenNghe = new EditBox { ReadOnly = true }, null, 150);
            Row(groupBox4, 172);
            F(txtMaCV = new EditBox(), "Chức vụ", 35);
            F(txtTenCV = new EditBox { ReadOnly = true }, null, 100);
            F(txtNoiCT = new EditBox(), "Nơi công tác", 310);
            F(txtDiaChiNoiCT = new EditBox(), "Địa chỉ", 120);
            Row(groupBox4, 198);
            F(txtLoaiQH = new EditBox(), "Quan hệ", 55);
            F(txtTenQH = new EditBox(), "Họ tên", 130);
            F(txtDiaChiQH = new EditBox(), "Địa chỉ", 130);
            F(txtDienThoaiQH = new EditBox(), "ĐT", 85);
            F(txtCMQH = new EditBox(), "CMND", 90);

            this.grpBH = new UIGroupBox { Text = "Đối tượng - thẻ BHYT", Dock = DockStyle.Top, Height = 212 };
            Row(grpBH, 16);
            F(txtMaDT = new EditBox(), "Đối tượng", 35);
            F(txtTenDT = new EditBox { ReadOnly = true }, null, 130);
            F(txtCongKham = new EditBox { ReadOnly = true, ButtonStyle = EditButtonStyle.Ellipsis }, "Công khám", 110);
            F(txtBacLuong = new EditBox(), "Bậc lương", 50);
            F(chkCapCuu = new CheckBox { Text = "Cấp cứu" }, null, 70);
            Row(grpBH, 42);
            // The split card number lies over txtBH; the code brings either one to the front.
            this.palBHMoi = F(new Panel(), "Số thẻ", 236);
            this.palBHMoi.Height = 20;
            this.txtBH = new EditBox { CharacterCasing = CharacterCasing.Upper, Location = palBHMoi.Location, Width = 236 };
            this.grpBH.Controls.Add(this.txtBH);
            Row(palBHMoi, 0);
            int[] iDai = { 2, 1, 2, 3, 3, 4 };
            EditBox[] arrBH = { txtBHMoi1 = new EditBox(), txtBHMoi2 = new EditBox(), txtBHMoi3 = new EditBox(), txtBHMoi4 = new EditBox(), txtBHMoi5 = new EditBox(), txtBHMoi6 = new EditBox() };
            for (int i = 0; i < 6; i++)
            {
                arrBH[i].MaxLength = iDai[i];
                arrBH[i].CharacterCasing = CharacterCasing.Upper;
                F(arrBH[i], null, 12 + 8 * iDai[i]);
            }
            Row(grpBH, 42);
            xRow = 300;
            F(chkTheTam = new CheckBox { Text = "Thẻ tạm" }, null, 70);
            F(txtBHXH = new EditBox { ButtonStyle = EditButtonStyle.Ellipsis }, "Mã BHXH/QR", 150);
            F(btnCheckThongTuyen = new UIButton { Text = "Kiểm tra thông tuyến" }, null, 140).Height = 22;
            Row(grpBH, 68);
            F(ccboNgayBD = new CalendarCombo(), "Từ ngày", 95);
            F(ccboNgayKT = new CalendarCombo(), "Đến ngày", 95);
            F(cboNgay5Nam = new CalendarCombo(), "Đủ 5 năm", 95);
            F(mcboSS = new MultiColumnCombo { ValueMember = "sinhsong", DisplayMember = "sinhsong" }, "Sinh sống", 50);
            Row(grpBH, 94);
            F(txtMaBVDK = new EditBox(), "Nơi ĐKKCB", 60);
            F(txtTenBVDK = new EditBox { ReadOnly = true }, null, 230);
            F(txtMaNoiCap = new EditBox(), "Nơi cấp thẻ", 40);
            F(txtTenNoiCap = new EditBox { ReadOnly = true }, null, 170);
            Row(grpBH, 120);
            F(txtMaBVCap = new EditBox(), "BV cấp", 60);
            F(txtTenBVCap = new EditBox { ReadOnly = true }, null, 248);
            F(txtMaBVKB = new EditBox { ReadOnly = true }, "BV khám", 60);
            F(txtTenBVKB = new EditBox { ReadOnly = true }, null, 170);
            Row(grpBH, 146);
            F(txtMaNoiGT = new EditBox(), "Nơi giới thiệu", 60);
            F(txtNoiGT = new EditBox(), null, 220);
            F(txtChanDoanTD = new EditBox(), "Chẩn đoán TD", 220);
            Row(grpBH, 170);
            this.grpTuyen = F(new UIGroupBox(), null, 200);
            this.grpTuyen.Height = 38;
            this.grpTuyen.Controls.Add(this.optCungTuyen = new RadioButton { Text = "Đúng tuyến", Location = new Point(8, 14), AutoSize = true });
            this.grpTuyen.Controls.Add(this.optTraiTuyen = new RadioButton { Text = "Trái tuyến", Location = new Point(100, 14), AutoSize = true });
            yRow += 12;
            F(chkMienGiam = new CheckBox { Text = "Miễn cùng chi trả" }, null, 120);
            F(cboNgayMien = new CalendarCombo(), null, 95);
            F(txtMaHoNgheo = new EditBox(), "Mã hộ nghèo", 110);

            // Vital signs and the other details, on four pages; the referral page is the 4th.
            this.palSinhHieu = new Panel { Dock = DockStyle.Fill };
            this.tabControl = new TabControl { Dock = DockStyle.Fill };
            this.tabSinhHieu = new TabPage("Sinh hiệu");
            this.tabKhamLao = new TabPage("Khám lao");
            this.tabThongTin = new TabPage("Thông tin khác");
            this.tabChuyenTuyen = new TabPage("Chuyển tuyến");
            this.tabControl.TabPages.AddRange(new TabPage[] { tabSinhHieu, tabKhamLao, tabThongTin, tabChuyenTuyen });
            this.palSinhHieu.Controls.Add(this.tabControl);
            this.palSinhHieu.Controls.Add(this.lblDong = new LinkLabel { Text = "Đóng", AutoSize = true, Dock = DockStyle.Top, TextAlign = ContentAlignment.MiddleRight });
            Row(tabSinhHieu, 6);
            F(numMach = new EditBox(), "Mạch", 45);
            F(numNhietDo = new EditBox(), "Nhiệt độ", 45);
            F(numHuyetAp = new MaskedTextBox { Mask = "999/999" }, "Huyết áp", 60);
            F(numNhipTho = new EditBox(), "Nhịp thở", 45);
            F(numCanNang = new NumericEditBox(), "Cân nặng", 50);
            F(numChieuCao = new EditBox(), "Chiều cao", 45);
            Row(tabSinhHieu, 32);
            F(numVongNguc = new EditBox(), "Vòng ngực", 45);
            F(numVongDau = new EditBox(), "Vòng đầu", 45);
            F(txtHb = new EditBox(), "Hb", 45);
            F(txtFio2 = new EditBox(), "FiO2", 45);
            F(cboNhomMau = new ComboBox(), "Nhóm máu", 60).Items.AddRange(new object[] { "", "A", "B", "AB", "O" });
            Row(tabKhamLao, 6);
            this.grpLao = F(new UIGroupBox(), null, 240);
            this.grpLao.Height = 38;
            this.grpLao.Controls.Add(this.optLaoLanhThuoc = new RadioButton { Text = "Lãnh thuốc lao", Location = new Point(8, 14), AutoSize = true });
            this.grpLao.Controls.Add(this.optKhamLao = new RadioButton { Text = "Khám lao", Location = new Point(130, 14), AutoSize = true });
            F(ccboNgayChungNhanLao = new CalendarCombo(), "Ngày chứng nhận", 95).Top += 12;
            Row(tabKhamLao, 50);
            F(txtMaBvDieuTriLao = new EditBox(), "BV điều trị lao", 60);
            F(txtTenBvDieuTriLao = new EditBox { ReadOnly = true }, null, 260);
            Row(tabThongTin, 6);
            F(txtSoBHXH = new EditBox(), "Số BHXH", 120);
            F(txtEmail = new EditBox(), "Email", 200);
            Row(tabThongTin, 32);
            F(chkXNGiayLuu = new CheckBox { Text = "Giấy lưu trú" }, null, 90);
            F(txtGiayLuu = new EditBox { ReadOnly = true }, null, 250);
            F(btnGiayLuu = new UIButton { Text = "..." }, null, 30).Height = 20;
            Row(tabChuyenTuyen, 6);
            F(txtSoChuyenTuyenTD = new EditBox(), "Số chuyển tuyến", 110);
            F(mcboTTChuyenTuyen = new MultiColumnCombo { ComboStyle = ComboStyle.DropDownList, ValueMember = "trangthaichuyentuyen", DisplayMember = "diengiai" }, "Trạng thái", 280);
            Row(tabChuyenTuyen, 32);
            F(cboDTTuNgay = new CalendarCombo(), "Điều trị từ", 95);
            F(cboDTDenNgay = new CalendarCombo(), "đến", 95);
            F(txtGiayLuuCv = new EditBox { ReadOnly = true }, "Giấy chuyển tuyến", 200);
            F(btnGiayCv = new UIButton { Text = "..." }, null, 30).Height = 20;

            this.panel1 = new Panel { Dock = DockStyle.Bottom, Height = 36 };
            Row(panel1, 6);
            F(btnChinh = new UIButton { Text = "&Chỉnh" }, null, 85).Height = 26;
            F(btnLuu = new UIButton { Text = "&Lưu", Visible = false }, null, 85).Height = 26;
            F(btnBoqua = new UIButton { Text = "&Bỏ qua", Visible = false }, null, 85).Height = 26;
            F(lblSinhHieu = new LinkLabel { Text = "Sinh hiệu - thông tin khác" }, null, 150).Top += 6;
            F(lblChuyenTuyen = new LinkLabel { Text = "Chuyển tuyến" }, null, 90).Top += 6;
            // Esc while editing moves to the save button (btnEsc_Click).
            F(btnEsc = new UIButton(), null, 0).Height = 0;
            this.CancelButton = this.btnEsc;

            this.panel3.Controls.Add(this.palSinhHieu);
            this.panel3.Controls.Add(this.panel1);
            this.panel3.Controls.Add(this.grpBH);
            this.panel3.Controls.Add(this.groupBox4);
            // Boxes that only hold a value of the visit for the code.
            foreach (EditBox c in new EditBox[] { txtThe = new EditBox(), txtTheTam = new EditBox(), txtTuyen = new EditBox(), txtTuyenBv = new EditBox(), txtTinhTrang = new EditBox(),
                txtMienChiTra = new EditBox(), txtNamSinh = new EditBox(), txtMaBV = new EditBox(), txtTenBV = new EditBox() })
            {
                c.Visible = false;
                this.Controls.Add(c);
            }
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);

            foreach (FieldInfo f in typeof(FrmHieuChinhBN).GetFields(BindingFlags.NonPublic | BindingFlags.Instance))
                if (f.GetValue(this) is Control c) c.Name = f.Name;

            this.Load += FrmHieuChinhBN_Load;
            this.dgBenhNhan.SelectionChanged += dgBenhNhan_SelectionChanged;
            this.dgBenhNhan.RowCountChanged += dgBenhNhan_RowCountChanged;
            this.dgBenhNhan.Click += dgBenhNhan_Click;
            this.groupBox4.Click += groupBox4_Click;
            foreach (Control c in new Control[] { txtVietTat, txtLoaiQH, txtDiaChiQH, txtTenQH, txtCMND, txtDienThoai, txtMaCV, txtMaNghe, txtMaTG, txtMaDToc,
                txtNoiCT, txtDiaChi, txtTen, txtHoLot, txtGiayKS, txtDiaChiNoiCT, txtCMQH, txtDienThoaiQH })
                c.KeyDown += keyDownText;
            this.txtVietTat.Enter += txtVietTat_Enter;
            this.txtVietTat.Leave += txtVietTat_Leave;
            this.txtVietTat.TextChanged += txtVietTat_TextChanged;
            this.chkTinh.CheckedChanged += chkTinh_CheckedChanged;
            this.txtCMND.KeyPress += txtCMND_KeyPress;
            this.txtCMQH.KeyPress += txtCMQH_KeyPress;
            this.txtMaCV.Leave += txtMaCV_Leave;
            this.txtMaCV.TextChanged += txtMaCV_TextChanged;
            this.txtMaNghe.Leave += txtMaNghe_Leave;
            this.txtMaNghe.TextChanged += txtMaNghe_TextChanged;
            this.txtMaTG.Leave += txtMaTG_Leave;
            this.txtMaTG.TextChanged += txtMaTG_TextChanged;
            this.txtMaDToc.Leave += txtMaDToc_Leave;
            this.txtMaDToc.TextChanged += txtMaDToc_TextChanged;
            this.txtDiaChi.Enter += txtDiaChi_Enter;
            this.txtTen.Leave += txtTen_Leave;
            this.txtHoLot.Leave += txtHoLot_Leave;
            this.mcboGioiTinh.KeyDown += mcboGioiTinh_KeyDown;
            this.mcboQuocGia.KeyDown += mcboQuocGia_KeyDown;
            this.mcboDvtuoi.Leave += mcboDvtuoi_Leave;
            this.mcboDvtuoi.KeyDown += mcboDvtuoi_KeyDown;
            this.ccboNgaySinh.Leave += ccboNgaySinh_Leave;
            this.ccboNgaySinh.KeyDown += ccboNgaySinh_KeyDown;
            this.numTuoi.Leave += numTuoi_Leave;
            this.numTuoi.KeyDown += numTuoi_KeyDown;
            this.btnChinh.Click += btnClick;
            this.btnLuu.Click += btnClick;
            this.btnBoqua.Click += btnClick;
            this.btnBoqua.MouseHover += btnBoqua_MouseHover;
            this.btnBoqua.MouseLeave += btnBoqua_MouseLeave;
            this.txtMakb.TextChanged += txtMakb_TextChanged;
            this.btnEsc.Click += btnEsc_Click;
            this.btnCapNhat.Click += btnCapNhat_Click;
            this.ccboNgayBD.KeyDown += ccboNgayBD_KeyDown;
            this.ccboNgayKT.KeyDown += ccboNgayKT_KeyDown;
            this.txtMaNoiCap.TextChanged += txtMaNoiCap_TextChanged;
            this.txtMaBVDK.TextChanged += txtMaBVDK_TextChanged;
            this.txtMaBVDK.Leave += txtMaBVDK_Leave;
            this.txtMaBVDK.KeyDown += txtMaBVDK_KeyDown;
            this.txtMaBVKB.TextChanged += txtMaBVKB_TextChanged;
            foreach (EditBox c in arrBH)
            {
                c.KeyPress += txtBHMoi_KeyPress;
                c.KeyDown += keyDownBH;
                c.TextChanged += textChangedBH;
            }
            this.txtBHMoi1.Leave += txtBHMoi1_Leave;
            this.txtBHMoi3.Leave += txtBHMoi3_Leave;
            this.txtThe.TextChanged += txtThe_TextChanged;
            this.optCungTuyen.CheckedChanged += optCungTuyen_CheckedChanged;
            this.txtTuyen.TextChanged += txtTuyen_TextChanged;
            this.txtMaBVCap.KeyDown += txtMaBVCap_KeyDown;
            this.txtMaBVCap.Leave += txtMaBVCap_Leave;
            this.txtMaNoiGT.KeyDown += txtMaNoiGT_KeyDown;
            this.txtMaNoiGT.Leave += txtMaNoiGT_Leave;
            this.txtMaNoiGT.TextChanged += txtMaNoiGT_TextChanged;
            this.txtMaBvDieuTriLao.KeyDown += txtMaBvDieuTriLao_KeyDown;
            this.txtMaBvDieuTriLao.Leave += txtMaBvDieuTriLao_Leave;
            this.chkCapCuu.CheckedChanged += chkCapCuu_CheckedChanged;
            this.txtTinhTrang.TextChanged += txtTinhTrang_TextChanged;
            this.txtMaDT.KeyDown += txtMaDT_KeyDown;
            this.txtMaDT.Leave += txtMaDT_Leave;
            this.txtMaDT.TextChanged += txtMaDT_TextChanged;
            this.txtCongKham.ButtonClick += btnCongKham_Click;
            this.txtNamSinh.TextChanged += txtNamSinh_TextChanged;
            this.txtBH.KeyPress += txtBH_KeyPress;
            this.txtBH.KeyDown += txtBH_KeyDown;
            this.txtBH.TextChanged += txtBH_TextChanged;
            this.mcboSS.Leave += mcboSS_Leave;
            this.mcboSS.KeyDown += mcboSS_KeyDown;
            this.chkMienGiam.CheckedChanged += chkMienGiam_CheckedChanged;
            this.txtMienChiTra.TextChanged += txtMienChiTra_TextChanged;
            this.lblDong.LinkClicked += lblDong_LinkClicked;
            this.lblSinhHieu.LinkClicked += lblSinhHieu_LinkClicked;
            this.lblChuyenTuyen.LinkClicked += lblChuyenTuyen_LinkClicked;
            this.btnCheckThongTuyen.Click += btnCheckThongTuyen_Click;
            foreach (Control c in new Control[] { numNhipTho, numMach, numNhietDo, numVongDau, numVongNguc, numChieuCao, txtHb, txtFio2, numCanNang })
                c.KeyPress += txtSinhHieu_KeyPress;
            this.numCanNang.Leave += numCanNang_Leave;
            this.chkAll.CheckedChanged += chkAll_CheckedChanged;
            this.btnCapNhatLuongTT.Click += btnCapNhatLuongTT_Click;
            this.txtTheTam.TextChanged += txtTheTam_TextChanged;
            this.txtBHXH.ButtonClick += txtBHXH_ButtonClick;
            this.mcboTTChuyenTuyen.ValueChanged += mcboTTChuyenTuyen_ValueChanged;
            this.btnGiayCv.Click += btnGiayCv_Click;
            this.chkXNGiayLuu.CheckedChanged += chkXNGiayLuu_CheckedChanged;
            this.btnGiayLuu.Click += btnGiayLuu_Click;
            this.optLaoLanhThuoc.CheckedChanged += optLaoLanhThuoc_CheckedChanged;
            this.optKhamLao.CheckedChanged += optLaoLanhThuoc_CheckedChanged;
            this.txtNoiCap.ButtonClick += txtNoiCap_ButtonClick;

            this.ClientSize = new Size(1006, 662);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Text = "Hiệu chỉnh thông tin bệnh nhân";
            this.ResumeLayout(false);
        }
    }
}
