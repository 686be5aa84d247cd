using System.Drawing;
using System.Windows.Forms;
using Janus.Windows.CalendarCombo;
using Janus.Windows.EditControls;
using Janus.Windows.GridEX;
using Janus.Windows.GridEX.EditControls;

namespace HosReg.Plus
{
    partial class FrmMoKhoaDangKham
    {
        private System.ComponentModel.IContainer components = null;
        private UIGroupBox grpLoc;
        private CalendarCombo ccboTuNgay;
        private CalendarCombo ccboDenNgay;
        private CheckedComboBox cboDonVi;
        private UIButton btnThongKe;
        private UIButton btnMoKhoa;
        private GridEX dgBenhNhan;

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
            this.grpLoc = new UIGroupBox { Text = "Bệnh nhân đang khám", Dock = DockStyle.Top, Height = 50 };
            this.ccboTuNgay = new CalendarCombo { Location = new Point(60, 18), Width = 95 };
            this.ccboDenNgay = new CalendarCombo { Location = new Point(195, 18), Width = 95 };
            this.cboDonVi = new CheckedComboBox { Location = new Point(370, 18), Width = 150 };
            this.btnThongKe = new UIButton { Text = "&Xem danh sách bệnh nhân", Location = new Point(530, 14), Size = new Size(170, 28) };
            this.btnMoKhoa = new UIButton { Text = "&Mở khóa đang khám", Location = new Point(710, 14), Size = new Size(150, 28) };
            this.grpLoc.Controls.AddRange(new Control[] { new Label { Text = "Từ ngày", Location = new Point(8, 21), AutoSize = true }, ccboTuNgay,
                new Label { Text = "Đến", Location = new Point(162, 21), AutoSize = true }, ccboDenNgay,
                new Label { Text = "Hợp đồng", Location = new Point(305, 21), AutoSize = true }, cboDonVi, btnThongKe, btnMoKhoa });
            this.dgBenhNhan = new GridEX { Dock = DockStyle.Fill, AllowEdit = InheritableBoolean.False, ColumnAutoResize = true, SelectionMode = Janus.Windows.GridEX.SelectionMode.MultipleSelection };
            this.dgBenhNhan.DesignTimeLayout = new GridEXLayout
            {
                LayoutString = "mabn|Mã BN|80|true\nmakb|Mã KB|90|true\nmaba|Mã BA|70|true\nmaphong|Phòng|50|true\nholot|Họ lót|130|true\nten|Tên|60|true\n"
                    + "ngaysinh|Ngày sinh|75|true\ndiachi|Địa chỉ|200|true\nphuongxa|Phường xã|200|true"
            };
            this.btnThongKe.Click += new System.EventHandler(this.btnThongKe_Click);
            this.btnMoKhoa.Click += new System.EventHandler(this.btnMoKhoa_Click);
            this.ClientSize = new Size(1006, 662);
            this.Controls.Add(this.dgBenhNhan);
            this.Controls.Add(this.grpLoc);
            this.FormBorderStyle = FormBorderStyle.None;
            this.Name = "FrmMoKhoaDangKham";
            this.Text = "Mở khóa đang khám";
        }
    }
}
