/*
 * Tests the visit-registration business classes against a live database opened through Db. Each
 * test seeds rows with plain SQL, calls RegPsDangKy, RegSoKB, RegDmBenhNhan or RegCapSoCT, and
 * reads the tables back to check the effects. Every test first deletes or clears the rows it uses,
 * so reruns start from the same state; patient cleanup and room setup come from PatientTests. All
 * tests share the static LibraryApp.ClsConnection.conn, which the archive-number test swaps only
 * while it builds its desks. Dates come from the clock, so expected values are built from the same
 * DateTime or compared by date only.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using BusinessLogic;
using DataAccess.Entities;
using Xunit;

namespace HosReg.Tests.BusinessLogic
{
    /// <summary>
    /// Visit registration: RegPsDangKy, RegSoKB, RegCapSoCT, and the visit part of RegDmBenhNhan. Codes start with "VS".
    /// </summary>
    public class VisitTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test method, so the database is opened before every
        /// test.
        /// </summary>
        public VisitTests() { Db.Open(); }

        /// <summary>
        /// Deletes before inserting so a rerun doesn't hit the existing row, and uses madt as both
        /// code and name; the bhyt column takes the caller's value.
        /// </summary>
        private static void Doituong(string madt, int bhyt)
        {
            Db.Exec("delete from current.dmdoituong where madt = :p0", madt);
            Db.Exec("insert into current.dmdoituong (madt, tendt, bhyt) values (:p0, :p0, :p1)", madt, bhyt);
        }

        /// <summary>
        /// Takes the first free visit number, registers an existing patient with an insurance card,
        /// then moves the visit to a second room.
        /// </summary>
        [Fact]
        public void RegisterVisitForKnownPatient_WithCard_ThenReRegisterInAnotherRoom()
        {
            PatientTests.Clear("VS1");
            Db.Exec("delete from current.sokb where makb in ('0VSKB01', '0VSKB02')");
            Db.Exec("insert into current.sokb (makb, tam, dacap) values ('0VSKB01', false, false), ('0VSKB02', false, false)");
            // The patient already exists under category 06, so AddBenhNhan has to update this row
            // rather than insert it; the name check below shows the new values were written.
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, ttbenhnhan, madtuong) values ('VS1', 'Old', 'Name', 0, '06')");
            Doituong("VB", 1);
            // The later assertions expect the next number in a room to be one above this seeded
            // value: VSP2 is seeded with 10 and its visit gets 11.
            PatientTests.Room("VSP1", 2); PatientTests.Room("VSP2", 10);
            RegPsDangKy ps = new RegPsDangKy();

            string makb = new RegSoKB().GetMaKB();
            Assert.Equal("0VSKB01", makb);
            // Before registering, neither the visit number nor the patient has a registration row.
            Assert.False(ps.KTTrungMaKb(makb));
            Assert.False(ps.KTTrungMaBn("VS1"));

            DateTime ngay = DateTime.Now;
            RegDmBenhNhan reg = new RegDmBenhNhan();
            reg.benhnhan = PatientTests.NewPatient("VS1", makb, "VSP1", ngay);
            reg.benhnhan.Sobn = null;
            reg.benhnhan.Psdangky["madt"] = "VB";
            reg.benhnhan.Psdangky["mathe"] = "GD4797900000001";
            // The card's validity runs from a year ago to a year ahead, so it is valid on the
            // registration day.
            reg.benhnhan.Dmthebhyt = new object[] { "VS1", "GD4797900000001", ngay.Date.AddYears(-1), ngay.Date.AddYears(1), "79001", "79001", "79", "GD", ngay.Year, 1, 0 };
            Assert.True(reg.AddBenhNhan(false, true));

            Assert.Equal("Nguyen Van", Db.Value("select holot from current.dmbenhnhan where mabn = 'VS1'")); // existing patient updated
            Assert.Equal("GD4797900000001", Db.Value("select mathe from current.dmthebhyt where mabn = 'VS1'"));
            // A different patient asking about the same card gets true, because the card is now
            // held by VS1.
            Assert.True(new RegDmTheBHYT { thebhyt = new DmTheBHYT { Mabn = "VS9", Mathe = "GD4797900000001" } }.ktExistBHYT()); // the card is taken
            // Lower-case codes still match, so these lookups ignore case.
            Assert.True(ps.KTTrungMaKb("0vskb01"));
            Assert.True(ps.KTTrungMaBn("vs1"));
            Assert.Equal(ngay.Date, ((DateTime)ps.GetNgayDk("VS1", makb)).Date);
            // Visits on this card are counted per day: one today, none tomorrow.
            Assert.Equal(1, ps.KTBenhNhan("GD4797900000001", ngay, false));
            Assert.Equal(0, ps.KTBenhNhan("GD4797900000001", ngay.AddDays(1), false));
            Db.Exec("update current.dmphong set thannhantao = 1 where maphong = 'VSP1'");
            // With the room flagged and the last argument true, visits in flagged rooms are no
            // longer counted, so the same day drops to 0.
            Assert.Equal(0, ps.KTBenhNhan("GD4797900000001", ngay, true)); // dialysis rooms left out
            Assert.Equal(1, ps.SoLanKhamTrongThang("VS1", "1", ngay.Month.ToString("00"), ngay.Year.ToString()));
            // The day's list with the follow-up bookings (a UNION of two halves) holds the visit.
            Assert.Contains(reg.GetBenhNhanDK(ngay, ngay.Month.ToString("00"), ngay.Year.ToString(), 1, false, "").Select("mabn = 'VS1'"), r => r["makb"].ToString() == makb);

            // Re-registration moves the visit to another room: the new room's next number.
            reg.benhnhan.Psdangky["maphong"] = "VSP2";
            // 11 is the room's seeded counter of 10 plus one.
            reg.benhnhan.Psdangky["sott"] = 11;
            // The move rewrites both the registration row and the examination row, and it also
            // raises the room counter to the new number.
            Assert.True(reg.UpdBenhNhan(true, true));
            Assert.Equal("VSP2", Db.Value("select maphong from current.psdangky where mabn = 'VS1' and makb = :p0", makb));
            Assert.Equal(11m, Convert.ToDecimal(Db.Value("select sott from current.psdangky where mabn = 'VS1' and makb = :p0", makb)));
            Assert.Equal("VSP2", Db.Value("select maphong from current.khambenh where mabn = 'VS1' and makb = :p0", makb));
            Assert.Equal(11m, Convert.ToDecimal(Db.Value("select succhua from current.dmphong where maphong = 'VSP2'")));
        }

        /// <summary>
        /// Checks the pre-visit look-ups for return-visit bookings, inpatient discharge and unpaid
        /// debt for one patient.
        /// </summary>
        [Fact]
        public void ChecksBeforeVisit_ReExamDischargeDebt()
        {
            PatientTests.Clear("VS2");
            DateTime hom = DateTime.Today.AddHours(9);
            // The registration has a return visit booked for a week later under record BA1.
            Db.Exec("insert into current.psdangky (mabn, makb, madt, maba, ngaydk, taikham, cotk, ngaytaikham, thangkt, namkt) values ('VS2', 'VSKB2', 'VB', 'BA1', :p0, 1, 0, :p1, '01', '2000')", hom, hom.AddDays(7));
            RegPsDangKy ps = new RegPsDangKy();

            Assert.Equal(1, ps.KTBenhNhanTaiKham("VS2", "VB", "BA1", hom));
            // A different record code, BA2, finds no booked return visit.
            Assert.Equal(0, ps.KTBenhNhanTaiKham("VS2", "VB", "BA2", hom));
            Assert.True(ps.KTBNHenTaiKham("VS2"));
            Assert.False(ps.KTXacNhanLan2("VS2"));
            Assert.True(ps.KTNgayTaiKham("VS2", hom.AddDays(7)));
            // Only the booked date counts, not the registration day.
            Assert.False(ps.KTNgayTaiKham("VS2", hom));

            Assert.False(ps.KTBenhNhanXuatVien("VS2", "VB", hom));
            // The category is stored in lower case but queried as VB, and the match still
            // succeeds.
            Db.Exec("insert into current.bnnoitru (mabn, maba, madt, ravien, ngayrv) values ('VS2', 'BA1', 'vb', 1, :p0)", hom);
            Assert.True(ps.KTBenhNhanXuatVien("VS2", "VB", hom));
            // Discharge only counts on the day the patient left.
            Assert.False(ps.KTBenhNhanXuatVien("VS2", "VB", hom.AddDays(1)));

            Assert.Null(ps.KTBenhNhanNo("VS2"));
            Db.Exec("insert into current.benhnhanno (mabn, tongno, ngaydk, dathu, xoa) values ('VS2', 150000, :p0, 1, 0)", hom);
            // Rows with dathu = 1 are skipped, so the result stays null.
            Assert.Null(ps.KTBenhNhanNo("VS2")); // paid debts don't count
            Db.Exec("insert into current.benhnhanno (mabn, tongno, ngaydk, dathu, xoa) values ('VS2', 250000, :p0, 0, 0)", hom);
            // The unpaid row's amount and date come back in a Hashtable.
            Hashtable no = ps.KTBenhNhanNo("VS2");
            Assert.Equal(250000m, Convert.ToDecimal(no["tongno"]));
            Assert.Equal(hom.Date, (DateTime)no["ngaydk"]);
        }

        /// <summary>
        /// Document-number counters are stored under a key that includes the type, so changing
        /// Maloai makes the same record unreadable.
        /// </summary>
        [Fact]
        public void DocumentNumbers_InsertReadUpdateDelete()
        {
            Db.Exec("delete from current.capsoct where tenmay = 'VSMAY'");
            // Inside namespace HosReg.Tests.BusinessLogic, a plain BusinessLogic prefix would
            // resolve to the test namespace. An unqualified RegCapSoCT would be ambiguous with the
            // entity class of the same name.
            global::BusinessLogic.RegCapSoCT reg = new global::BusinessLogic.RegCapSoCT();
            // Machine name VSMAY matches the cleanup above; Stt starts at 1 and Maloai is PT.
            reg.capsoct = new DataAccess.Entities.RegCapSoCT("05", "2024", "XN", "VSMAY", 1, "PT");

            // With no stored row the counter reads null.
            Assert.Null(reg.GetSott());
            Assert.True(reg.Insert());
            Assert.Equal(1, Convert.ToInt32(reg.GetSott()));
            reg.capsoct.Stt = 2;
            Assert.True(reg.Update());
            Assert.Equal(2, Convert.ToInt32(reg.GetSott()));
            reg.capsoct.Maloai = "TU";
            Assert.Null(reg.GetSott()); // the type is part of the key
            reg.capsoct.Maloai = "PT";
            Assert.True(reg.Delete());
            Assert.Null(reg.GetSott());
        }

        /// <summary>
        /// Builds a one-row patient table with the columns the contract check-up reads. The name
        /// parts carry padding spaces, and the check below shows holot stored trimmed as "Do Thi".
        /// </summary>
        private static DataRow KskPatient(string mabn)
        {
            DataTable t = new DataTable();
            foreach (string c in new[] { "mabn", "holot", "ten", "gioitinh", "diachi", "sdt", "cmnd", "maxa", "madvhd" }) t.Columns.Add(c);
            t.Columns.Add("tuoi", typeof(int)); t.Columns.Add("dvttuoi", typeof(int));
            t.Columns.Add("ngaysinh", typeof(DateTime));
            DataRow r = t.NewRow();
            r["mabn"] = mabn; r["holot"] = " Do Thi "; r["ten"] = "Ksk "; r["gioitinh"] = "0"; r["ngaysinh"] = new DateTime(1995, 1, 1);
            r["madvhd"] = "HD01"; r["tuoi"] = 29; r["dvttuoi"] = 1;
            return r;
        }

        /// <summary>
        /// Contract health check: registers the patient, the visit and the ordered tests, and
        /// reserves the visit number.
        /// </summary>
        [Fact]
        public void ContractHealthCheck_RegistersPatientVisitAndPackageTests()
        {
            PatientTests.Clear("VSK1"); PatientTests.Clear("VSK2"); PatientTests.Clear("VSK3");
            Db.Exec("delete from current.sokb where makb in ('VSKB11', '00VSKB12')");
            Db.Exec("insert into current.sokb (makb, tam, dacap) values ('VSKB11', false, false), ('00VSKB12', false, false)");
            Db.Exec("delete from current.dmcls where macls in ('VSGOI', 'VSCON')");
            // VSCON is a child of package VSGOI, with laybo set.
            Db.Exec("insert into current.dmcls (macls, tencls, macha, laybo, sudung, tt37) values ('VSGOI', 'Goi', null, 0, 1, 1), ('VSCON', 'Con', 'VSGOI', 1, 1, 1)");
            PatientTests.Room("VSP3", 3);
            DataTable cls = new DataTable();
            cls.Columns.Add("macls"); cls.Columns.Add("dongia", typeof(double));
            // Only the package is ordered, priced at 300000.
            cls.Rows.Add("VSGOI", 300000);
            RegPsDangKy ps = new RegPsDangKy();
            DateTime ngay = DateTime.Now;

            Assert.True(ps.DangKyKSKHopDong_HoaHao(KskPatient("VSK1"), "VSKB11", "KS", "VSP3", ngay, "test", "may1", "05", "2024", cls, "", "", "", "", "", "", true));
            Assert.Equal("Do Thi", Db.Value("select holot from current.dmbenhnhan where mabn = 'VSK1'"));
            // 4 is room VSP3's seeded 3 plus one.
            Assert.Equal(4m, Convert.ToDecimal(Db.Value("select sott from current.psdangky where mabn = 'VSK1' and makb = 'VSKB11'")));
            Assert.Equal(0m, Convert.ToDecimal(Db.Value("select dakham from current.khambenh where mabn = 'VSK1' and makb = 'VSKB11'")));
            Assert.Equal(4m, Convert.ToDecimal(Db.Value("select succhua from current.dmphong where maphong = 'VSP3'")));
            // The visit number passed in is marked reserved (tam).
            Assert.Equal(true, Db.Value("select tam from current.sokb where makb = 'VSKB11'"));
            Assert.Equal(300000m, Convert.ToDecimal(Db.Value("select dongia from current.chidinhcls where mabn = 'VSK1' and macls = 'VSGOI'")));
            // The child test is added at price 0 and already marked paid, so only the package
            // carries a charge.
            Assert.Equal(0m, Convert.ToDecimal(Db.Value("select dongia from current.chidinhcls where mabn = 'VSK1' and macls = 'VSCON'")));
            Assert.Equal(1m, Convert.ToDecimal(Db.Value("select dathu from current.chidinhcls where mabn = 'VSK1' and macls = 'VSCON'")));

            // This variant picks its own visit number and returns it. No tests are ordered here
            // because cls is null.
            string makb = ps.DangKyKSKHopDong_PhuSanCT(KskPatient("VSK2"), "KS", "VSP3", ngay, "test", "may1", "05", "2024", null, "", "", "", "", "", "", false);
            Assert.Equal("00VSKB12", makb); // the lowest free visit number
            // The room counter continues from 4 to 5.
            Assert.Equal(5m, Convert.ToDecimal(Db.Value("select sott from current.psdangky where mabn = 'VSK2' and makb = :p0", makb)));
            Assert.Equal(1m, Convert.ToDecimal(Db.Value("select dakham from current.khambenh where mabn = 'VSK2' and makb = :p0", makb)));

            // With no free visit number nothing is registered.
            Db.Exec("update current.sokb set tam = true where tam = false and dacap = false");
            // Registration returns an empty string and writes nothing; count returns a 64-bit
            // value, hence 0L.
            Assert.Equal("", ps.DangKyKSKHopDong_PhuSanCT(KskPatient("VSK3"), "KS", "VSP3", ngay, "test", "may1", "05", "2024", null, "", "", "", "", "", "", false));
            Assert.Equal(0L, Db.Value("select count(*) from current.psdangky where mabn = 'VSK3'"));
        }

        /// <summary>
        /// Print and registered flags, the SMS reminder list, and address updates for one patient
        /// with two visits.
        /// </summary>
        [Fact]
        public void PrintRegisteredSmsAndAddressUpdates()
        {
            PatientTests.Clear("VS3");
            DateTime ngay = DateTime.Today.AddHours(8);
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, dienthoai, ttbenhnhan) values ('VS3', 'Ngo', 'Sms', '0911', 0)");
            // Only VSKB4 belongs to contract HD.
            Db.Exec("insert into current.psdangky (mabn, makb, ngaydk, madvhd, thangkt, namkt, maphong) values ('VS3', 'VSKB3', :p0, '', '01', '1999', 'VSP4'), ('VS3', 'VSKB4', :p0, 'HD', '01', '1999', 'VSP4')", ngay);
            Db.Exec("insert into current.khambenh (mabn, makb, ngaykcb, thangkt, namkt, maphong) values ('VS3', 'VSKB3', :p0, '01', '1999', 'VSP4'), ('VS3', 'VSKB4', :p0, '01', '1999', 'VSP4')", ngay);
            Db.Exec("insert into current.psdangkyksk (mabn, madvhd, dadangky) values ('VS3', 'HD', 0)");
            RegPsDangKy ps = new RegPsDangKy();

            ps.UpdateDaIn("VS3", "VSKB3", true);
            ps.UpdateDaIn("VS3", "VSKB4", true);
            // The visit without a contract keeps a null dain.
            Assert.Equal(DBNull.Value, Db.Value("select dain from current.psdangky where makb = 'VSKB3'")); // only contract visits
            Assert.Equal(1m, Convert.ToDecimal(Db.Value("select dain from current.psdangky where makb = 'VSKB4'")));
            ps.UpdateDaDangKy("VS3", "HD");
            Assert.Equal(1m, Convert.ToDecimal(Db.Value("select dadangky from current.psdangkyksk where mabn = 'VS3'")));

            // Before any SMS, both visits of the day are listed when the flag argument is 0.
            Assert.Equal(2, ps.GetDanhSachSms(ngay, "VSP4", "01", "1999", 0, false).Rows.Count);
            // Recording the SMS for VSKB3 also sets its return date, which is checked below as 14
            // days ahead.
            Assert.True(ps.UpdateSMS("VS3", "VSKB3", ngay, ngay.AddDays(14)));
            DataTable chua = ps.GetDanhSachSms(ngay, "VSP4", "01", "1999", 0, false);
            Assert.Single(chua.Rows);
            Assert.Equal("VSKB4", chua.Rows[0]["makb"]);
            // Flag 1 lists the visit already messaged; an empty room still finds it.
            Assert.Equal("VSKB3", ps.GetDanhSachSms(ngay, "", "01", "1999", 1, false).Rows[0]["makb"]);
            Assert.Equal(ngay.AddDays(14), Db.Value("select ngaytaikham from current.psdangky where makb = 'VSKB3'"));

            Assert.True(ps.UpdateDiaChi("VS3", "26734", "12 Tran Hung Dao"));
            Assert.Equal("26734", Db.Value("select maxa from current.dmbenhnhan where mabn = 'VS3'"));
            // Returns false for a patient code with no row.
            Assert.False(ps.UpdateDiaChi("VSNONE", "1", "x"));
        }

        /// <summary>
        /// The history lists only examined visits in the month range, and both forms of the query
        /// give the same result.
        /// </summary>
        [Fact]
        public void History_ListsExaminedVisitsOfTheMonths_InBothForms()
        {
            PatientTests.Clear("VSH1");
            DateTime ngay = DateTime.Today, truoc = ngay.AddMonths(-1);
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, ngaysinh, gioitinh, ttbenhnhan) values ('VSH1', 'Ly', 'Hist', '1960-01-01', 1, 0)");
            Db.Exec("insert into current.psdangky (mabn, makb, ngaydk) values ('VSH1', 'VSHKB1', :p0), ('VSH1', 'VSHKB2', :p0)", ngay);
            // Only VSHKB1 has dakham = 1.
            Db.Exec("insert into current.khambenh (mabn, makb, dakham, thangkt, namkt) values ('VSH1', 'VSHKB1', 1, :p0, :p1), ('VSH1', 'VSHKB2', 0, :p0, :p1)",
                ngay.Month.ToString("00"), ngay.Year.ToString());
            RegPsDangKy ps = new RegPsDangKy();

            foreach (bool tk in new[] { false, true })
            {
                // The range runs from last month to this month, once for each value of the last
                // flag.
                DataTable dt = ps.GetLichSuBenh("VSH1", truoc.Month.ToString(), truoc.Year.ToString(), ngay.Month.ToString(), ngay.Year.ToString(), "", tk);
                // hoten joins holot and ten with a space.
                Assert.Equal("VSHKB1|Ly Hist", string.Join(",", dt.Select().Select(r => r["makb"] + "|" + r["hoten"])));
            }
        }

        /// <summary>
        /// Two desks issue archive numbers at the same time; every one of the 40 visits must get a
        /// distinct number.
        /// </summary>
        [Fact]
        public void ArchiveNumbers_TwoDesksAtOnce_GetDifferentNumbers()
        {
            Doituong("VSA", 1);
            // Year 2093 keeps these 40 printed visits apart from other data.
            Db.Exec("delete from current.psdangky where namkt = '2093'");
            for (int i = 0; i < 40; i++)
                Db.Exec("insert into current.psdangky (mabn, makb, madt, dain, thangkt, namkt) values ('VSA', :p0, 'VSA', 1, '1', '2093')", "VSAKB" + i);
            // each desk has its own connection
            RegPsDangKy[] desks = new RegPsDangKy[2];
            Npgsql.NpgsqlConnection shared = LibraryApp.ClsConnection.conn;
            for (int d = 0; d < 2; d++)
            {
                // Each desk is built while the static connection points at its own opened clone,
                // so the desks don't share one connection.
                LibraryApp.ClsConnection.conn = (Npgsql.NpgsqlConnection)((ICloneable)shared).Clone();
                LibraryApp.ClsConnection.conn.Open();
                desks[d] = new RegPsDangKy();
            }
            // The shared connection is restored so later code keeps using it.
            LibraryApp.ClsConnection.conn = shared;
            System.Threading.Tasks.Parallel.For(0, 2, d =>
            {
                // Desk 0 takes the even visits and desk 1 the odd ones, running in parallel.
                for (int i = d; i < 40; i += 2) desks[d].CapSoLuuTru("VSA", "VSAKB" + i, "1", "2093");
            });
            // 40 distinct non-empty numbers means no number was issued twice.
            Assert.Equal(40L, Db.Value("select count(distinct soluutru) from current.psdangky where namkt = '2093' and soluutru <> ''"));
        }
    }
}
