using System.Drawing;
using System.Windows.Forms;
using Janus.Windows.CalendarCombo;
using Janus.Windows.EditControls;
using Janus.Windows.GridEX;
using Janus.Windows.GridEX.EditControls;

namespace HosReg.Plus
{
    partial class FrmChuyenICD
    {
        private System.ComponentModel.IContainer components = null;
        private UIGroupBox grpLoc;
        private CalendarCombo ccboTuNgay;
        private CalendarCombo ccboDenNgay;
        private MultiColumnCombo mcboLoai;
        private EditBox txtMaIcdCu;
        private UIButton btnThongKe;
        private GridEX dgBenhNhan;
        private UIGroupBox grpChuyen;
        private EditBox txtMaBn;
        private EditBox txtMaKb;
        private EditBox txtMaIcdMoi;
        private UIButton btnChuyen;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.grpLoc = new UIGroupBox { Text = "Bệnh nhân có mã ICD", Dock = DockStyle.Top, Height = 50 };
            this.ccboTuNgay = new CalendarCombo { Location = new Point(60, 18), Width = 95 };
            this.ccboDenNgay = new CalendarCombo { Location = new Point(195, 18), Width = 95 };
            this.mcboLoai = new MultiColumnCombo { Location = new Point(300, 18), Width = 90, ComboStyle = ComboStyle.DropDownList };
            this.txtMaIcdCu = new EditBox { Location = new Point(450, 18), Width = 70, CharacterCasing = CharacterCasing.Upper };
            this.btnThongKe = new UIButton { Text = "&Xem danh sách bệnh nhân", Location = new Point(530, 14), Size = new Size(170, 28) };
            this.grpLoc.Controls.AddRange(new Control[] { new Label { Text = "Từ ngày", Location = new Point(8, 21), AutoSize = true }, ccboTuNgay,
                new Label { Text = "Đến", Location = new Point(162, 21), AutoSize = true }, ccboDenNgay, mcboLoai,
                new Label { Text = "Mã ICD", Location = new Point(400, 21), AutoSize = true }, txtMaIcdCu, btnThongKe });
            this.grpChuyen = new UIGroupBox { Text = "Đổi chẩn đoán", Dock = DockStyle.Right, Width = 220 };
            this.txtMaBn = new EditBox { Location = new Point(100, 20), Width = 110, ReadOnly = true };
            this.txtMaKb = new EditBox { Location = new Point(100, 46), Width = 110, ReadOnly = true };
            this.txtMaIcdMoi = new EditBox { Location = new Point(100, 72), Width = 110, CharacterCasing = CharacterCasing.Upper };
            this.btnChuyen = new UIButton { Text = "&Đổi chẩn đoán", Location = new Point(10, 100), Size = new Size(200, 30) };
            this.grpChuyen.Controls.AddRange(new Control[] { new Label { Text = "Mã bệnh nhân :", Location = new Point(8, 23), AutoSize = true }, txtMaBn,
                new Label { Text = "Mã khám bệnh :", Location = new Point(8, 49), AutoSize = true }, txtMaKb,
                new Label { Text = "Mã ICD mới :", Location = new Point(8, 75), AutoSize = true }, txtMaIcdMoi, btnChuyen });
            this.dgBenhNhan = new GridEX { Dock = DockStyle.Fill, AllowEdit = InheritableBoolean.False, ColumnAutoResize = true };
            this.dgBenhNhan.DesignTimeLayout = new GridEXLayout
            {
                LayoutString = "mabn|Mã BN|80|true\nmakb|Mã KB|90|true\nmaba|Mã BA|70|true\nmaicd|Mã ICD|60|true\nmaicdp|ICD phụ|100|true\n"
                    + "holot|Họ lót|130|true\nten|Tên|60|true\nngaysinh|Ngày sinh|75|true\ngioitinh|Giới|40|true\ndiachi|Địa chỉ|180|true"
            };
            this.btnThongKe.Click += new System.EventHandler(this.btnThongKe_Click);
            this.btnChuyen.Click += new System.EventHandler(this.btnChuyen_Click);
            this.ClientSize = new Size(1006, 662);
            this.Controls.Add(this.dgBenhNhan);
            this.Controls.Add(this.grpChuyen);
            this.Controls.Add(this.grpLoc);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FrmChuyenICD";
            this.Text = "Đổi chẩn đoán";
        }
    }
}
