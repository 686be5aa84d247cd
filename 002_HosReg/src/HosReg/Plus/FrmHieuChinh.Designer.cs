namespace HosReg.Plus
{
    partial class FrmHieuChinh
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
            Janus.Windows.ButtonBar.ButtonBarGroup buttonBarGroup1 = new Janus.Windows.ButtonBar.ButtonBarGroup();
            Janus.Windows.ButtonBar.ButtonBarItem buttonBarItem1 = new Janus.Windows.ButtonBar.ButtonBarItem();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmHieuChinh));
            Janus.Windows.ButtonBar.ButtonBarItem buttonBarItem2 = new Janus.Windows.ButtonBar.ButtonBarItem();
            Janus.Windows.ButtonBar.ButtonBarItem buttonBarItem3 = new Janus.Windows.ButtonBar.ButtonBarItem();
            Janus.Windows.ButtonBar.ButtonBarItem buttonBarItem4 = new Janus.Windows.ButtonBar.ButtonBarItem();
            Janus.Windows.ButtonBar.ButtonBarItem buttonBarItem5 = new Janus.Windows.ButtonBar.ButtonBarItem();
            Janus.Windows.ButtonBar.ButtonBarItem buttonBarItem6 = new Janus.Windows.ButtonBar.ButtonBarItem();
            this.btnBar = new Janus.Windows.ButtonBar.ButtonBar();
            this.panel1 = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.btnBar)).BeginInit();
            this.SuspendLayout();
            // 
            // btnBar
            // 
            this.btnBar.Dock = System.Windows.Forms.DockStyle.Left;
            buttonBarItem1.Icon = ((System.Drawing.Icon)(resources.GetObject("btnBar_Item_0_0.Icon")));
            buttonBarItem1.Key = "benhnhan";
            buttonBarItem1.Text = "Bệnh nhân";
            buttonBarItem2.Icon = ((System.Drawing.Icon)(resources.GetObject("btnBar_Item_0_1.Icon")));
            buttonBarItem2.Key = "mokhoadangkham";
            buttonBarItem2.Text = "Mở khóa đang khám";
            buttonBarItem3.Icon = ((System.Drawing.Icon)(resources.GetObject("btnBar_Item_0_2.Icon")));
            buttonBarItem3.Key = "bhyt";
            buttonBarItem3.Text = "Bảo hiểm y tế";
            buttonBarItem4.Icon = ((System.Drawing.Icon)(resources.GetObject("btnBar_Item_0_3.Icon")));
            buttonBarItem4.Key = "thaymaba";
            buttonBarItem4.Text = "Đổi mã bệnh án";
            buttonBarItem5.Icon = ((System.Drawing.Icon)(resources.GetObject("btnBar_Item_0_4.Icon")));
            buttonBarItem5.Key = "thaymaicd";
            buttonBarItem5.Text = "Đổi chẩn đoán";
            buttonBarItem6.Icon = ((System.Drawing.Icon)(resources.GetObject("btnBar_Item_0_5.Icon")));
            buttonBarItem6.Key = "dong";
            buttonBarItem6.Text = "Đóng";
            buttonBarGroup1.Items.AddRange(new Janus.Windows.ButtonBar.ButtonBarItem[] {
            buttonBarItem1,
            buttonBarItem2,
            buttonBarItem3,
            buttonBarItem4,
            buttonBarItem5,
            buttonBarItem6});
            buttonBarGroup1.Key = "Group1";
            buttonBarGroup1.Text = "New Group";
            this.btnBar.Groups.AddRange(new Janus.Windows.ButtonBar.ButtonBarGroup[] {
            buttonBarGroup1});
            this.btnBar.HeaderGroupVisible = false;
            this.btnBar.Location = new System.Drawing.Point(0, 0);
            this.btnBar.Name = "btnBar";
            this.btnBar.SelectionArea = Janus.Windows.ButtonBar.SelectionArea.SelectedItemWithIcon;
            this.btnBar.ShadowOnHover = true;
            this.btnBar.Size = new System.Drawing.Size(118, 662);
            this.btnBar.TabIndex = 1;
            this.btnBar.Text = "buttonBar1";
            this.btnBar.VisualStyle = Janus.Windows.ButtonBar.VisualStyle.Office2007;
            this.btnBar.ItemClick += new Janus.Windows.ButtonBar.ItemEventHandler(this.btnBar_ItemClick);
            // 
            // panel1
            // 
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(118, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(1006, 662);
            this.panel1.TabIndex = 2;
            // 
            // FrmHieuChinh
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ClientSize = new System.Drawing.Size(1124, 662);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnBar);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmHieuChinh";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FrmHieuChinh_FormClosed);
            this.Load += new System.EventHandler(this.FrmHieuChinh_Load);
            ((System.ComponentModel.ISupportInitialize)(this.btnBar)).EndInit();
            this.ResumeLayout(false);
        }

        private Janus.Windows.ButtonBar.ButtonBar btnBar;
        private System.Windows.Forms.Panel panel1;
    }
}
