using System;
using System.Configuration;
using System.Windows.Forms;
using LibraryApp;
using Npgsql;

namespace HosReg
{
    static class Program
    {
        /// <summary>
        /// Opens the shared connection (App.config, "hosreg") and shows the correction window with
        /// every menu on, for the server's day, this machine's user and the month of that day;
        /// "HosReg.exe ksk" shows the contract health-check window instead.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            ClsConnection.conn = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["hosreg"].ConnectionString);
            ClsConnection.conn.Open();
            if (args.Length > 0 && args[0] == "ksk")
            {
                Application.Run(new LORDELIX.HospitalLib.Forms.FrmKSKHopDong());
                return;
            }
            DateTime dNgay = ((DateTime)new NpgsqlCommand("select now()", ClsConnection.conn).ExecuteScalar()).Date;
            string sThang = dNgay.Month.ToString(), sNam = dNgay.Year.ToString();
            Application.Run(new HosReg.Plus.FrmHieuChinh("Hiệu chỉnh thông tin bệnh nhân", dNgay, "", true, true, true, Environment.UserName, Environment.MachineName,
                "HosReg", false, "", true, sThang, sThang + "/" + sNam, sNam, false));
        }
    }
}
