/*
 * Builds catalogue, visit and order rows with direct SQL, then drives RegChiDinhCLS and the
 * catalogue readers and checks the rows they leave behind. Catalogue loads four services, Visit
 * writes a registration and its exam with a fixed accounting month and year, and Order adds one
 * order line with given paid and done flags. The write tests pass RegChiDinhCLS a DataTable of
 * order lines whose trangthai column picks the action. The queue-number test changes the mabvbh
 * system setting and restores it in a finally block.
 */
using System;
using System.Collections;
using System.Data;
using BusinessLogic;
using DataAccess.Entities;
using Xunit;

namespace HosReg.Tests.BusinessLogic
{
    /// <summary>
    /// Service orders: RegChiDinhCLS, RegDmCLS, RegDmLoaiCLS, RegDmBo. Codes start with "OD".
    /// </summary>
    public class OrderTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this setup runs before every test.
        /// </summary>
        public OrderTests() { Db.Open(); }

        /// <summary>
        /// Reloads the service types and four services. ODXN1 is a 50000 parent with gioitinh 2 and
        /// thuchien 1, ODXN2 is its child through macha with laybo 1, ODXN3 costs 120000 with
        /// gioitinh 0, and ODKB1 is the 30000 service of type KB.
        /// </summary>
        private static void Catalogue()
        {
            Db.Exec("delete from current.dmcls where macls like 'OD%'");
            Db.Exec("delete from current.dmloaicls where maloai in ('ODX', 'KB')");
            Db.Exec("insert into current.dmloaicls (maloai, tenloai, kho) values ('ODX', 'Xet nghiem OD', 'XN'), ('KB', 'Kham benh', 'KB')");
            // Values bind to :p0 and onward in the order given. sudung, tt37 and sttxn are fixed
            // at 1 for every service.
            string ins = "insert into current.dmcls (macls, tencls, maloai, kho, macha, laybo, sudung, tt37, gioitinh, thuchien, giadan07, sttxn) values (:p0, :p1, :p2, :p3, :p4, :p5, 1, 1, :p6, :p7, :p8, 1)";
            Db.Exec(ins, "ODXN1", "Cong thuc mau", "ODX", "XN", DBNull.Value, 0, 2, 1, 50000);
            Db.Exec(ins, "ODXN2", "Hong cau", "ODX", "XN", "ODXN1", 1, 2, 0, 0);
            Db.Exec(ins, "ODXN3", "Sieu am tu cung", "ODX", "XN", DBNull.Value, 0, 0, 0, 120000);
            Db.Exec(ins, "ODKB1", "Cong kham", "KB", "KB", DBNull.Value, 0, 2, 0, 30000);
        }

        /// <summary>
        /// Deletes the patient's registration, exam and order rows, then writes a registration with
        /// ttkham 1 and an exam with dakham 0. Both use room ODP1 and the accounting month and year
        /// '05', '2024' whatever the date passed.
        /// </summary>
        private static void Visit(string mabn, string makb, DateTime ngay)
        {
            foreach (string t in new[] { "current.psdangky", "current.khambenh", "current.chidinhcls" }) Db.Exec("delete from " + t + " where mabn = :p0", mabn);
            Db.Exec("insert into current.psdangky (mabn, makb, ngaydk, maphong, ttkham, thangkt, namkt, xoa, dain) values (:p0, :p1, :p2, 'ODP1', 1, '05', '2024', 0, 1)", mabn, makb, ngay);
            Db.Exec("insert into current.khambenh (mabn, makb, ngaykcb, maphong, dakham, xoa) values (:p0, :p1, :p2, 'ODP1', 0, 0)", mabn, makb, ngay);
        }

        /// <summary>
        /// Writes one live order line (xoa 0) whose dathu and dath flags the caller sets. It uses
        /// the same fixed month and year as Visit, which the month checks in the tests depend on.
        /// </summary>
        private static void Order(string mabn, string makb, string macls, DateTime ngay, int dathu, int dath, double thanhtien)
        {
            Db.Exec("insert into current.chidinhcls (mabn, makb, macls, ngaykcb, maphong, dathu, dath, xoa, thanhtien, thangkt, namkt) values (:p0, :p1, :p2, :p3, 'ODP1', :p4, :p5, 0, :p6, '05', '2024')",
                mabn, makb, macls, ngay, dathu, dath, thanhtien);
        }

        [Fact]
        public void OrderInsertUpdateDelete_KeepVisitAndExamStateInStep()
        {
            Catalogue();
            DateTime ngay = DateTime.Now;
            Visit("OD1", "ODKB1", ngay);
            // Most columns are untyped. trangthai, dichvu and miengiam get int and bool types
            // because the code under test reads them that way.
            DataTable cd = new DataTable();
            foreach (string c in new[] { "macls", "tygia", "soluong", "dongia", "giabh", "giadan", "chenhlech", "ptmiengiam", "thanhtienmg", "thanhtien", "stt", "bhyt",
                "ktcao", "ldanh", "pttraituyen", "chiphint", "tile", "giabhdm", "macha", "laybo", "dongiausd", "thanhtienusd" }) cd.Columns.Add(c, typeof(object));
            cd.Columns.Add("trangthai", typeof(int)); cd.Columns.Add("dichvu", typeof(bool)); cd.Columns.Add("miengiam", typeof(bool));
            DataRow r = cd.NewRow();
            // trangthai 1 makes Insert write this line as a new order. It is set to 2 before
            // Update.
            r["macls"] = "ODXN1"; r["tygia"] = "0"; r["soluong"] = 1; r["dongia"] = 50000; r["giabh"] = 40000; r["thanhtien"] = 50000; r["stt"] = 1;
            r["chenhlech"] = 0; r["ptmiengiam"] = 0; r["thanhtienmg"] = 0; r["tile"] = 100; r["trangthai"] = 1; r["dichvu"] = false; r["miengiam"] = false;
            cd.Rows.Add(r);
            // The Khambenh table carries dakham 2.0, which Insert writes onto the exam row.
            ChiDinhCLS o = new ChiDinhCLS { Mabn = "OD1", Makb = "ODKB1", Madt = "01", Madv = "DV", Maphong = "ODP1", Ngaykcb = ngay, Manv = "ODNV1",
                Taikhoan = "test", Tenmay = "may1", Thangkt = "05", Namkt = "2024", Maicd = "", Kqcdoan = "", Manoigt = "", Chidinh = cd,
                Khambenh = new Hashtable { { "dakham", 2.0 } } };
            RegChiDinhCLS reg = new RegChiDinhCLS { chidinhcls = o };

            Assert.True(reg.Insert(""));
            Assert.Equal(50000m, Convert.ToDecimal(Db.Value("select dongia from current.chidinhcls where mabn = 'OD1' and macls = 'ODXN1'")));
            // The generated idchidinh is expected to begin with the patient code and an
            // underscore.
            Assert.StartsWith("OD1_", (string)Db.Value("select idchidinh from current.chidinhcls where mabn = 'OD1' and macls = 'ODXN1'"));
            Assert.Equal(0m, Convert.ToDecimal(Db.Value("select dathu from current.psdangky where mabn = 'OD1'")));
            // After one new unpaid order, the registration has dathu 0 and psphaitra 1.
            Assert.Equal(1m, Convert.ToDecimal(Db.Value("select psphaitra from current.psdangky where mabn = 'OD1'")));
            Assert.Equal(2m, Convert.ToDecimal(Db.Value("select dakham from current.khambenh where mabn = 'OD1'")));
            Assert.Equal("ODNV1", Db.Value("select manv from current.khambenh where mabn = 'OD1'"));

            DataTable read = reg.GetChiDinhCLS("OD1", "ODKB1", ngay, 1, "2");
            Assert.Single(read.Rows);
            Assert.Equal("Cong thuc mau", read.Rows[0]["tencls"]);

            // giadan is filled in here so the update has the 50000 public price to store as giabh,
            // replacing the 40000 that Insert wrote.
            r["trangthai"] = 2; r["soluong"] = 2; r["thanhtien"] = 100000; r["giadan"] = 50000;
            Assert.True(reg.Update());
            Assert.Equal(100000m, Convert.ToDecimal(Db.Value("select thanhtien from current.chidinhcls where mabn = 'OD1' and macls = 'ODXN1'")));
            Assert.Equal(50000m, Convert.ToDecimal(Db.Value("select giabh from current.chidinhcls where mabn = 'OD1' and macls = 'ODXN1'"))); // no card: the public price

            // Deleting the last order of an exam without a diagnosis puts the visit back to waiting.
            o.Macls = "ODXN1"; o.Ngayxoa = ngay;
            Assert.True(reg.Delete());
            // Delete marks the row with xoa 1 instead of removing it.
            Assert.Equal(1m, Convert.ToDecimal(Db.Value("select xoa from current.chidinhcls where mabn = 'OD1' and macls = 'ODXN1'")));
            Assert.Equal(0m, Convert.ToDecimal(Db.Value("select dakham from current.khambenh where mabn = 'OD1'")));
            Assert.Equal(0m, Convert.ToDecimal(Db.Value("select ttkham from current.psdangky where mabn = 'OD1'")));
            // With no unpaid order left, dathu on the registration returns to 1.
            Assert.Equal(1m, Convert.ToDecimal(Db.Value("select dathu from current.psdangky where mabn = 'OD1'")));
            Assert.Empty(reg.GetChiDinhCLS("OD1", "ODKB1", ngay, 1, "2").Rows);
        }

        [Fact]
        public void PaidRunningAndUnpaidChecks()
        {
            Catalogue();
            DateTime ngay = DateTime.Today.AddHours(9);
            Visit("OD2", "ODKB2", ngay);
            // ODXN1 is paid (dathu 1), ODXN3 is running (dath 2), and the ODKB1 fee is neither.
            Order("OD2", "ODKB2", "ODXN1", ngay, 1, 0, 50000);
            Order("OD2", "ODKB2", "ODXN3", ngay, 0, 2, 120000);
            Order("OD2", "ODKB2", "ODKB1", ngay, 0, 0, 30000);
            RegChiDinhCLS reg = new RegChiDinhCLS();

            // The codes are lower-case here, so the paid check is expected to ignore case.
            Assert.True(reg.KtClsDaThu("od2", "odkb2", "odxn1", ngay, "05", "2024"));
            Assert.False(reg.KtClsDaThu("OD2", "ODKB2", "ODXN3", ngay, "05", "2024"));
            Assert.False(reg.KtClsDaThu("OD2", "ODKB2", "ODXN1", ngay, "06", "2024"));   // other accounting month
            // The running check returns the dath value as text, and an empty string when dath is
            // 0.
            Assert.Equal("2", reg.KtClsDangThucHien("OD2", "ODKB2", "ODXN3", ngay, "05", "2024"));
            Assert.Equal("", reg.KtClsDangThucHien("OD2", "ODKB2", "ODXN1", ngay, "05", "2024"));
            // True while ODXN3 is unpaid. With the flag true the ODKB1 fee does not count, as the
            // next two checks show.
            Assert.True(reg.CheckClsChuaThu("OD2", "ODKB2", true));
            Db.Exec("update current.chidinhcls set dathu = 1 where mabn = 'OD2' and macls = 'ODXN3'");
            Assert.False(reg.CheckClsChuaThu("OD2", "ODKB2", true));  // only the exam fee is unpaid
            Assert.True(reg.CheckClsChuaThu("OD2", "ODKB2", false));
            // Finds the unpaid ODKB1 order whose thanhtien equals the 30000 given. With 35000 no
            // order matches and the result is empty.
            Assert.Equal("ODKB1", reg.GetCKChuaThu("OD2", "ODKB2", 30000m, "05", "2024"));
            Assert.Equal("", reg.GetCKChuaThu("OD2", "ODKB2", 35000m, "05", "2024"));
            // True only for the '05' month that the Visit fixture wrote.
            Assert.True(reg.KtIn01BV("OD2", "ODKB2", "05", "2024"));
            Assert.False(reg.KtIn01BV("OD2", "ODKB2", "06", "2024"));
        }

        [Fact]
        public void FreeServices_FeeChange_AndDeletingFreeOrdersKeepsTheExamFee()
        {
            Catalogue();
            DateTime ngay = DateTime.Today.AddHours(9);
            Visit("OD3", "ODKB3", ngay);
            // The visit starts with only the 30000 ODKB1 order, unpaid.
            Order("OD3", "ODKB3", "ODKB1", ngay, 0, 0, 30000);
            RegChiDinhCLS reg = new RegChiDinhCLS();

            Assert.False(reg.KtCLSTuDo("OD3", "ODKB3", false, false));   // no order besides the exam fee
            Assert.True(reg.KtCLSTuDo("OD3", "ODKB3", false, true));     // an exam fee above 0
            Assert.False(reg.KtCLSTuDo("OD3", "ODKB3", true, true));     // ... not yet paid
            // Adds an unpaid ODXN1 order, so the visit now has an order besides ODKB1.
            Order("OD3", "ODKB3", "ODXN1", ngay, 0, 0, 50000);
            Assert.True(reg.KtCLSTuDo("OD3", "ODKB3", false, false));
            // True for ODKB1, which this visit ordered. False for ODXN3, which it never ordered.
            Assert.True(reg.KtChangeTCK("OD3", "ODKB3", "ODKB1"));
            Assert.False(reg.KtChangeTCK("OD3", "ODKB3", "ODXN3"));

            Assert.True(reg.DelCLSTuDo("OD3", "ODKB3"));
            // The string_agg reads every OD3 row whatever its xoa, so ODXN1 must be gone from the
            // table while ODKB1 stays.
            Assert.Equal("ODKB1", Db.Value("select string_agg(macls, ',') from current.chidinhcls where mabn = 'OD3'"));
        }

        [Fact]
        public void RoomQueueNumbers_NextNumberForEachNewOrderOfTheRoom_AndStoredOrdersSavedAgain()
        {
            Catalogue();
            DateTime ngay = DateTime.Now;
            Visit("OD4", "ODKB4", ngay);
            Db.Exec("delete from current.cauhinh_phong_cls where maphong = 'ODR1'");
            Db.Exec("delete from current.dmphong_cls where maphong = 'ODR1'");
            // Both ODXN1 and ODXN3 are mapped to room ODR1, whose counter row starts at stt 5 with
            // sophong P5 for the given day.
            Db.Exec("insert into current.cauhinh_phong_cls (macls, maphong) values ('ODXN1', 'ODR1'), ('ODXN3', 'ODR1')");
            Db.Exec("insert into current.dmphong_cls (maphong, sophong, stt, ngay) values ('ODR1', 'P5', 5, :p0)", ngay);
            DataTable cd = new DataTable();
            foreach (string c in new[] { "macls", "tygia", "soluong", "dongia", "giabh", "chenhlech", "ptmiengiam", "thanhtienmg", "thanhtien", "stt", "bhyt",
                "ktcao", "ldanh", "pttraituyen", "chiphint", "tile", "macha", "laybo", "sophong", "stt_led", "giabhdm" }) cd.Columns.Add(c, typeof(object));
            cd.Columns.Add("trangthai", typeof(int)); cd.Columns.Add("dichvu", typeof(bool)); cd.Columns.Add("miengiam", typeof(bool));
            foreach (string macls in new[] { "ODXN1", "ODXN3" })
                cd.Rows.Add(macls, "0", 1, 50000, 0, 0, 0, 0, 50000, 1, null, null, null, null, null, 100, null, 0, null, null, 0, 1, false, false);
            RegChiDinhCLS reg = new RegChiDinhCLS { chidinhcls = new ChiDinhCLS { Mabn = "OD4", Makb = "ODKB4", Madt = "01", Madv = "DV", Maphong = "ODP1", Ngaykcb = ngay,
                Manv = "ODNV1", Taikhoan = "test", Tenmay = "may1", Thangkt = "05", Namkt = "2024", Maicd = "", Kqcdoan = "", Manoigt = "", Chidinh = cd,
                Khambenh = new Hashtable { { "dakham", 2.0 } } } };
            object old = Db.Value("select giatri from current.system where tents = 'mabvbh'");
            // The test runs with mabvbh set to a fixed value, and the finally block writes back
            // the value read just before.
            Db.Exec("update current.system set giatri = '79029' where tents = 'mabvbh'");
            try
            {
                Assert.True(reg.Insert(""));
                // Starting from stt 5, the two new orders for ODR1 get 6 and 7, in macls order,
                // each with the room's sophong P5.
                Assert.Equal("P5:6|P5:7", Db.Value("select string_agg(sophong || ':' || stt_led, '|' order by macls) from current.chidinhcls where mabn = 'OD4'"));
                Assert.Equal(7m, Convert.ToDecimal(Db.Value("select stt from current.dmphong_cls where maphong = 'ODR1'"))); // the next save goes on from 8

                // trangthai 0 sends these lines through Insert without making new orders. The live
                // count stays 2, with no copies.
                foreach (DataRow r in cd.Rows) r["trangthai"] = 0;  // saved again with no new order
                Assert.True(reg.Insert(""));
                Assert.Equal(2L, Db.Value("select count(*) from current.chidinhcls where mabn = 'OD4' and xoa = 0"));
            }
            finally
            {
                Db.Exec("update current.system set giatri = :p0 where tents = 'mabvbh'", old);
            }
        }

        [Fact]
        public void Catalogues_ServicesTypesAndPackages()
        {
            Catalogue();
            Db.Exec("delete from current.bocls where mabo like 'ODB%'");
            Db.Exec("delete from current.dmbo where mabo like 'ODB%'");
            // ODB1 holds two services, ODB2 none, and ODB3 belongs to another unit (ODH2).
            Db.Exec("insert into current.dmbo (mabo, tenbo, madvhd) values ('ODB1', 'Goi 1', 'ODHD'), ('ODB2', 'Goi rong', 'ODHD'), ('ODB3', 'Goi khac', 'ODH2')");
            Db.Exec("insert into current.bocls (mabo, macls, thutu) values ('ODB1', 'ODXN1', 1), ('ODB1', 'ODXN3', 2), ('ODB3', 'ODXN1', 1)");
            RegDmCLS cls = new RegDmCLS();

            Assert.Equal("Cong thuc mau", cls.GetTenCls("ODXN1"));
            Assert.Equal("", cls.GetTenCls("ODNONE"));
            Assert.True(cls.KtGioiTinh("ODXN1", 1));    // 2 fits both sexes
            // ODXN3 has gioitinh 0, so it fits 0 but not 1.
            Assert.True(cls.KtGioiTinh("ODXN3", 0));
            Assert.False(cls.KtGioiTinh("ODXN3", 1));
            // Returns the service's thuchien value, and 0 for an unknown code.
            Assert.Equal(1, cls.GetThucHien("ODXN1"));
            Assert.Equal(0, cls.GetThucHien("ODNONE"));
            // Children are found through macha, so the only child of ODXN1 is ODXN2.
            DataTable con = cls.GetCLSCon("ODXN1", 1, "2");
            Assert.Single(con.Rows);
            Assert.Equal("ODXN2", con.Rows[0]["macls"]);

            RegDmLoaiCLS loai = new RegDmLoaiCLS();
            Assert.Single(loai.GetLoaiCLS().Select("maloai in ('ODX', 'KB')"));       // the exam-fee type is left out
            // The combo list keeps the KB type that GetLoaiCLS leaves out.
            Assert.Equal(2, loai.GetLoaiCLSComBo().Select("maloai in ('ODX', 'KB')").Length);

            RegDmBo bo = new RegDmBo();
            // The unit code is passed already wrapped in single quotes. ODHD owns ODB1 and ODB2,
            // so both come back, the empty ODB2 included.
            Assert.Equal(2, bo.GetBoClsComBo("'ODHD'").Rows.Count);
            Assert.Equal(2, bo.GetClsBo("ODB1").Rows.Count);
            // bocls stores no price, so dongia comes from the service catalogue, where ODXN1 has
            // giadan07 50000.
            Assert.Equal(50000m, Convert.ToDecimal(bo.GetClsBo("ODB1").Select("macls = 'ODXN1'")[0]["dongia"]));
            // Returns packages with their services joined through a relation named ChiTiet. ODB2
            // has no services and ODB3 belongs to another unit, so only ODB1 remains.
            DataSet ds = bo.GetDmBo("ODHD", 1, "2");
            Assert.Single(ds.Tables[0].Rows);                                         // only packages with services
            Assert.Equal(2, ds.Tables[0].Rows[0].GetChildRows("ChiTiet").Length);
        }
    }
}
