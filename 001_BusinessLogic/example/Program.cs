/*
 * Opens the shared LibraryApp.ClsConnection.conn before any library call and takes the connection
 * string from the first argument when one is given. A patient number is drawn first, and a visit
 * number is drawn only after that succeeds. One DmBenhNhan carries the patient fields, the
 * registration hashtable and three object arrays, and AddBenhNhan receives it through
 * reg.benhnhan. The exit code is 0 only when GetBenhNhan returns exactly one row.
 */
using System;
using System.Collections;
using System.Data;
using BusinessLogic;
using DataAccess.Entities;
using Npgsql;

namespace Example
{
    /// <summary>
    /// Registers one patient through the library: a patient number and a visit number from their pools,
    /// the patient with a visit in room P01, then reads the visit back and prints it.
    /// </summary>
    internal static class Program
    {
        private static int Main(string[] args)
        {
            string cs = args.Length > 0 ? args[0] : "Host=127.0.0.1;Database=hosreg;Username=postgres;Password=postgres";
            LibraryApp.ClsConnection.conn = new NpgsqlConnection(cs);
            LibraryApp.ClsConnection.conn.Open();

            string mabn = new RegSoBN().GetMaBN();
            // An empty string marks a missing number, so when no patient number is free the visit
            // pool is never touched.
            string makb = mabn == "" ? "" : new RegSoKB().GetMaKB();
            if (mabn == "" || makb == "")
            {
                if (mabn != "")
                {
                    // No visit number: the patient number goes back to the pool.
                    RegSoBN back = new RegSoBN();
                    back.sobn.Mabn = mabn;
                    back.Update();
                }
                Console.WriteLine("No free number in current.sobn or current.sokb.");
                return 1;
            }

            // This one moment is the registration time and the read-back key; ToString("00") pads
            // the month, so May gives "05".
            DateTime ngay = DateTime.Now;
            DmBenhNhan bn = new DmBenhNhan();
            bn.Mabn = mabn; bn.Holot = "Nguyen Van"; bn.Ten = "An"; bn.Ngaysinh = new DateTime(1980, 5, 1); bn.Gioitinh = 1; bn.Madtuong = "06";
            Hashtable ps = new Hashtable();
            ps["mabn"] = mabn; ps["makb"] = makb; ps["ngaydk"] = ngay; ps["maphong"] = "P01"; ps["madt"] = "06"; ps["tinhtrang"] = 0;
            ps["thangkt"] = ngay.Month.ToString("00"); ps["namkt"] = ngay.Year.ToString(); ps["taikhoan"] = "example"; ps["tenmay"] = Environment.MachineName;
            bn.Psdangky = ps;
            bn.Dmthebhyt = new object[] { mabn, "" };
            bn.Sobn = new object[] { mabn, false, true };
            bn.Sokb = new object[] { makb, false, true };

            RegDmBenhNhan reg = new RegDmBenhNhan();
            reg.benhnhan = bn;
            reg.AddBenhNhan(false, false);

            // The read uses the same patient number, visit number and time that were just written.
            DataTable dt = reg.GetBenhNhan(mabn, makb, ngay);
            foreach (DataRow r in dt.Rows)
                Console.WriteLine("Patient {0} {1} {2}, visit {3} on {4:yyyy-MM-dd HH:mm}, room {5}, queue number {6}",
                    r["mabn"], r["holot"], r["ten"], r["makb"], r["ngaydk"], r["maphong"], r["sott"]);
            return dt.Rows.Count == 1 ? 0 : 1;
        }
    }
}
