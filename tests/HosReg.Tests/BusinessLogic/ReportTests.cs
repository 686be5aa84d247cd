/*
 * Checks the report queries of RegDmBenhNhan against seeded rows. The reports cover registration
 * and visit counts by ethnic group, room, doctor, sex and disease, the examination and surgery
 * books, service-order sums, health-check summaries, admissions, transfers and repeat
 * registrations, plus a fall-risk list. Most tests call Seed, which wipes RQ-coded rows from the
 * tables the reports read and builds six registrations in one month, each with its own outcome;
 * each test then adds the few rows its case needs. The first two tests clean and seed their own
 * RP-coded rows instead. Rows, N, A and B keep the asserts short, and every report result is
 * filtered to the seeded room, person or code before it is checked.
 */
using System;
using System.Data;
using System.Linq;
using BusinessLogic;
using Xunit;

namespace HosReg.Tests.BusinessLogic
{
    public class ReportTests
    {
        /// <summary>
        /// Deletes one patient prefix's rows from the five tables these tests fill. mabn is matched
        /// with like, so "RP1%" covers RP1001 to RP1004.
        /// </summary>
        private static void Clean(string mabn)
        {
            foreach (string t in new[] { "pstenga", "psdangky", "khambenh", "bnnoitru", "dmbenhnhan" })
                Db.Exec("delete from current." + t + " where mabn like :p0", mabn);
        }

        [Fact]
        public void RegistrationsByEthnicGroupCountCategoriesAndAgeBandsPerRoom()
        {
            Db.Open();
            Clean("RP1%");
            Db.Exec("delete from current.dmphong where maphong = 'RPP'");
            Db.Exec("delete from current.dmdantoc where madt = 'RP'");
            Db.Exec("delete from current.dmdoituong where madt in ('R1', 'R0')");
            Db.Exec("insert into current.dmphong (maphong, tenphong) values ('RPP', 'Phong RP')");
            Db.Exec("insert into current.dmdantoc (madt, tendt) values ('RP', 'Dan toc RP')");
            // R1 carries bhyt 1 and R0 carries bhyt 0, and that flag is what splits the bhyt and
            // thuphi counts.
            Db.Exec("insert into current.dmdoituong (madt, tendt, bhyt) values ('R1', 'BHYT', 1), ('R0', 'Thu phi', 0)");
            Db.Exec("insert into current.dmbenhnhan (mabn, madt) values ('RP1001', 'RP'), ('RP1002', 'RP'), ('RP1003', 'RP'), ('RP1004', 'RP')");
            // three counted registrations (two insured, one paying; ages 30, 65, 40), one from another month,
            // one sent on (tiepnhan set)
            Db.Exec("insert into current.psdangky (mabn, makb, maphong, madt, ngaydk, thangkt, ttkham, dvttuoi, tuoi, tiepnhan) values " +
                "('RP1001', 'K1', 'RPP', 'R1', '2091-07-02 08:00', '7', 1, 1, 30, null), " +
                "('RP1002', 'K1', 'RPP', 'R1', '2091-07-03 09:00', '7', 0, 1, 65, ''), " +
                "('RP1003', 'K1', 'RPP', 'R0', '2091-07-03 10:00', '7', 2, 1, 40, null), " +
                "('RP1004', 'K1', 'RPP', 'R0', '2091-06-03 10:00', '6', 1, 1, 40, null), " +
                "('RP1004', 'K2', 'RPP', 'R0', '2091-07-04 10:00', '7', 1, 1, 40, 'X')");

            // RP1004's two rows drop out, one for its month and one for tiepnhan 'X', while
            // RP1002's empty tiepnhan counts like null. That leaves three rows: bhyt 2 (RP1001,
            // RP1002), thuphi 1 (RP1003) and khambenh 2 (ttkham 1 and 2, but not RP1002's 0). Ages
            // 30 and 40 go into loai3 and 65 into loai4.
            DataTable dt = new RegDmBenhNhan().GetLuotKhamTheoDanToc(new DateTime(2091, 7, 1), new DateTime(2091, 7, 31), "7", true);
            DataRow r = dt.Rows.Cast<DataRow>().Single(x => x["maphong"] as string == "RPP");
            Assert.Equal("Dan toc RP", r["tendt"]);
            Assert.Equal(2L, Convert.ToInt64(r["khambenh"]));
            Assert.Equal(2L, Convert.ToInt64(r["bhyt"]));
            Assert.Equal(1L, Convert.ToInt64(r["thuphi"]));
            Assert.Equal(2L, Convert.ToInt64(r["loai3"]));
            Assert.Equal(1L, Convert.ToInt64(r["loai4"]));
        }

        [Fact]
        public void FallRiskStatisticsJoinOutpatientAndInpatientAssessments()
        {
            Db.Open();
            Clean("RP2%");
            Db.Exec("delete from current.dmdonvi where madv in ('RPK', 'RPV', 'RPR')");
            Db.Exec("insert into current.dmdonvi (madv, tendv) values ('RPK', 'Khoa Kham'), ('RPV', 'Khoa Noi'), ('RPR', 'Khoa Ngoai')");
            // gioitinh 1 is reported as "Nam" below.
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, gioitinh) values ('RP2001', 'Ngo', 'An', 1), ('RP2002', 'Ly', 'Binh', 0), ('RP2003', 'Vu', 'Cuc', 0)");
            // outpatient at risk, outpatient not at risk, inpatient admitted inside the period
            Db.Exec("insert into current.psdangky (mabn, makb, madv, ngaydk, thangkt, namkt, nguycotenga) values " +
                "('RP2001', 'K1', 'RPK', '2091-07-10 08:00', '7', '2091', 1), ('RP2002', 'K1', 'RPK', '2091-07-10 09:00', '7', '2091', 0)");
            // The inpatient's admission unit RPV and discharge unit RPR differ, so the tendv and
            // khoaxuatvien columns can be told apart.
            Db.Exec("insert into current.bnnoitru (mabn, makb, maba, madvvv, madv, ngayvv, ngayrv, thangkt, namkt) values ('RP2003', 'K1', 'BA1', 'RPV', 'RPR', '2091-07-11', '2091-07-15', '7', '2091')");
            Db.Exec("insert into current.khambenh (mabn, makb, maba, xutritenga, namkt) values ('RP2001', 'K1', '', 'Nam nghi', '2091'), ('RP2002', 'K1', '', '', '2091'), ('RP2003', 'K1', 'BA1', 'Rao giuong', '2091')");
            Db.Exec("insert into current.pstenga (mabn, makb, maba, diem) values ('RP2001', 'K1', '', '4'), ('RP2002', 'K1', '', '1'), ('RP2003', 'K1', 'BA1', '6')");

            // The result is filtered to RP2 patients and ordered by code. RP2002 has an assessment
            // but nguycotenga 0, so it is not listed.
            DataRow[] rows = new RegDmBenhNhan().GetThongKeNguyCoTeNga(new DateTime(2091, 7, 1), new DateTime(2091, 7, 31), "7", "2091", false)
                .Rows.Cast<DataRow>().Where(x => ((string)x["mabn"]).StartsWith("RP2")).OrderBy(x => x["mabn"]).ToArray();
            Assert.Equal(new[] { "RP2001", "RP2003" }, rows.Select(x => (string)x["mabn"]).ToArray());
            Assert.Equal("Nam", rows[0]["gioitinh"]);
            Assert.Equal("Khoa Kham", rows[0]["khoaxuatvien"]);
            Assert.Equal("Nam nghi", rows[0]["xutritenga"]);
            Assert.Equal("Khoa Noi", rows[1]["tendv"]);
            Assert.Equal("Khoa Ngoai", rows[1]["khoaxuatvien"]);
            // For an inpatient, ngaykcb is the admission day and the discharge day, each written
            // as dd/MM/yyyy, joined by " - ".
            Assert.Equal("11/07/2091 - 15/07/2091", rows[1]["ngaykcb"]);
            // by quarter the same two are found from the months alone
            Assert.Equal(2, new RegDmBenhNhan().GetThongKeNguyCoTeNga(new DateTime(2091, 7, 20), new DateTime(2091, 9, 1), "", "2091", true)
                .Rows.Cast<DataRow>().Count(x => ((string)x["mabn"]).StartsWith("RP2")));
        }
            // Month 3/2092: rooms RQA, RQB of unit RQD; payers Q1 insured, Q0 paying. RQ01 M 30 Q1, RQ02 F 65 Q0, RQ03 F 24 months
        // not yet seen, RQ04 M sent on (tiepnhan), RQ05 M 70 admitted (dakham 5), RQ06 F 20 transferred (6); RQN1 doctor, RQN2 nurse.
        private static void Seed()
        {
            // Every RQ-coded row is deleted first, so the reports below see exactly the six seeded
            // visits plus whatever the calling test adds.
            Db.Open();
            foreach (string t in new[] { "psdangky", "khambenh", "dmbenhnhan", "bnnoitru", "chidinhcls", "chuyenvien", "qtdieutri", "phauthuat", "pskhamsk", "psmotaxn", "pskhamha" })
                Db.Exec("delete from current." + t + " where mabn like 'RQ%'");
            // Each entry names a table and its key column. For "dmdonvi madv" the statement
            // becomes delete from current.dmdonvi where madv like 'RQ%' or madv in ('Q1', 'Q0'),
            // which also clears the two payer codes that do not start with RQ.
            foreach (string t in new[] { "dmdonvi madv", "dmphong maphong", "dmdoituong madt", "dmnhanvien manv", "dmicd maicd", "dmcls macls", "dmloaicls maloai", "dmlydocv malydocv", "dmloaipt maloai", "dmppvc mappvc", "ekippt id" })
                Db.Exec("delete from current." + t.Replace(" ", " where ") + " like 'RQ%' or " + t.Split(' ')[1] + " in ('Q1', 'Q0')");
            Db.Exec("insert into current.dmdonvi (madv, tendv) values ('RQD', 'Khoa RQ')");
            Db.Exec("insert into current.dmphong (maphong, tenphong, madv, noingoai, xoa) values ('RQA', 'Phong RQA', 'RQD', 0, 0), ('RQB', 'Phong RQB', 'RQD', 0, 0)");
            Db.Exec("insert into current.dmdoituong (madt, tendt, bhyt) values ('Q1', 'BHYT', 1), ('Q0', 'Thu phi', 0)");
            Db.Exec("insert into current.dmnhanvien (manv, holot, ten, loai, taikhoan) values ('RQN1', 'Bs', 'Mot', '1', 'rqn1'), ('RQN2', 'Yta', 'Hai', '2', 'rqn2')");
            Db.Exec("insert into current.dmicd (maicd, tenviet) values ('RQI1', 'Benh mot'), ('RQI2', 'Benh hai')");
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, gioitinh) values ('RQ01', 'Ngo', 'An', 1), ('RQ02', 'Ly', 'Binh', 0), ('RQ03', 'Vu', 'Cuc', 0), ('RQ04', 'Le', 'Dung', 1), ('RQ05', 'Do', 'Em', 1), ('RQ06', 'Ha', 'Giang', 0)");
            // The fields of each visit are patient, room, payer, age, age unit, exam status,
            // tiepnhan, staff and disease code. For RQ04 this gives a registration with tiepnhan
            // 'X' and ttkham 1, and an exam with dakham 1 by RQN1, account rqn1, coded RQI1.
            string[] v = { "RQ01,RQA,Q1,30,1,1,,RQN1,RQI1", "RQ02,RQA,Q0,65,1,1,,RQN2,RQI2", "RQ03,RQA,Q1,24,2,0,,,", "RQ04,RQA,Q1,40,1,1,X,RQN1,RQI1", "RQ05,RQB,Q1,70,1,5,,RQN1,RQI1", "RQ06,RQB,Q0,20,1,6,,RQN1,RQI2" };
            for (int i = 0; i < v.Length; i++)
            {
                string[] f = v[i].Split(',');
                // Visit i registers at 08:00, one day after visit i - 1, starting on the fifth of
                // the month, and its exam row is stamped an hour later.
                DateTime d = new DateTime(2092, 3, 5 + i, 8, 0, 0);
                // ttkham is 0 only where the exam status is 0 (RQ03) and 1 otherwise, and an empty
                // tiepnhan is stored as null.
                Db.Exec("insert into current.psdangky (mabn, makb, maba, maphong, madv, madt, tuoi, dvttuoi, ttkham, tiepnhan, ngaydk, thangkt, namkt) values (:p0, 'K1', '', :p1, 'RQD', :p2, :p3::numeric, :p4::numeric, :p5::numeric, nullif(:p6, ''), :p7, '3', '2092')", f[0], f[1], f[2], f[3], f[4], f[5] == "0" ? "0" : "1", f[6], d);
                // Empty staff and disease fields become null. taikhoan is the lower-cased staff
                // code, which is what the reports grouped by account show.
                Db.Exec("insert into current.khambenh (mabn, makb, maba, maphong, madv, dakham, manv, taikhoan, maicd, kqcdoan, ngaykcb, thangkt, namkt) values (:p0, 'K1', '', :p1, 'RQD', :p2::numeric, nullif(:p3, ''), lower(nullif(:p3, '')), nullif(:p4, ''), nullif(:p4, ''), :p5, '3', '2092')", f[0], f[1], f[5], f[7], f[8], d.AddHours(1));
            }
        }

        private static DataRow[] Rows(DataTable dt, string col, string val)
        {
            // Compares cells by ToString, so numeric, string and null cells can all be matched
            // against text; a DBNull cell matches "".
            return dt.Rows.Cast<DataRow>().Where(x => x[col].ToString() == val).ToArray();
        }

        /// <summary>
        /// Converting to Int64 lets counts compare alike whatever integer or decimal type the query
        /// returns.
        /// </summary>
        private static long N(DataRow r, string col) { return Convert.ToInt64(r[col]); }

        /// <summary>
        /// One whole month, matching the thangkt '3' stamped on the seeded rows.
        /// </summary>
        private static readonly DateTime A = new DateTime(2092, 3, 1), B = new DateTime(2092, 3, 31);

        [Fact]
        public void VisitsCountInTheRoomWhereTheyEndedAndAdmissionsAndTransfersByRoom()
        {
            Seed();
            // RQ01 moved on to room RQB after RQA: counted in RQB by its last exam row
            Db.Exec("insert into current.khambenh (mabn, makb, maba, maphong, madv, dakham, ngaykcb, thangkt, namkt) values ('RQ01', 'K1', '', 'RQB', 'RQD', 1, '2092-03-05 11:00', '3', '2092')");
            DataTable dt = new RegDmBenhNhan().GetLuotKhamTheoPhongCuoi(A, B, "3");
            DataRow a = Rows(dt, "maphong", "RQA").Single(), b = Rows(dt, "maphong", "RQB").Single();
            // Worked counts: RQA keeps RQ03, not yet seen, and RQ02, examined, while RQ04, sent
            // on, is not counted. RQB has RQ01, RQ05 and RQ06 examined; RQ05 (dakham 5) also
            // counts as an admission and RQ06 (dakham 6) as a transfer. bhyt_dk is 2, from the
            // insured RQ01 and RQ05.
            Assert.Equal(new long[] { 1, 1, 0, 0 }, new[] { N(a, "chuakham"), N(a, "dakham"), N(a, "nhapvien"), N(a, "chuyenvien") });
            Assert.Equal(new long[] { 0, 3, 1, 1, 2 }, new[] { N(b, "chuakham"), N(b, "dakham"), N(b, "nhapvien"), N(b, "chuyenvien"), N(b, "bhyt_dk") });

            // RQ05, insured and aged 70, is the room's only admission and is counted in both bhyt
            // and loai4.
            DataRow nv = Rows(new RegDmBenhNhan().GetLuotNhapVienTheoPhong(A, B, "3", "2092", "", false), "maphong", "RQB").Single();
            Assert.Equal(new long[] { 1, 1, 1 }, new[] { N(nv, "nhapvien"), N(nv, "bhyt"), N(nv, "loai4") });
            DataRow cv = Rows(new RegDmBenhNhan().GetLuotChuyenVienTheoPhong(A, B, "3", "2092", "Q1", false), "maphong", "RQB").FirstOrDefault();
            Assert.Null(cv); // the transferred patient pays: filtered out by the payer list
        }

        [Fact]
        public void VisitsByDoctorAndByPerformingStaffPerDay()
        {
            Seed();
            // Counted by staff code, three of RQN1's four seeded exams are counted: two men and
            // one woman, two insured and one paying. RQN2 has RQ02 alone.
            DataTable dt = new RegDmBenhNhan().GetLuotKhamTheoBacSi(A, B, false, "", "", "3", false, false, false, false);
            DataRow n1 = Rows(dt, "manv", "RQN1").Single(), n2 = Rows(dt, "manv", "RQN2").Single();
            Assert.Equal(new long[] { 3, 2, 1, 2, 1 }, new[] { N(n1, "tong"), N(n1, "nam"), N(n1, "nu"), N(n1, "bhyt"), N(n1, "thuphi") });
            Assert.Equal(1L, N(n2, "tong"));
            // doctors only, by the account that performed the exam, one line a day
            dt = new RegDmBenhNhan().GetLuotKhamTheoBacSi(A, B, true, "RQD", "", "3", false, false, true, true);
            // In this form the manv column carries the lower-case account, so the lookups use
            // "rqn1" and "rqn2".
            Assert.Equal(3, Rows(dt, "manv", "rqn1").Length);
            Assert.Empty(Rows(dt, "manv", "rqn2"));
        }

        [Fact]
        public void RegistrationsBySexAddInpatientCarePeriodsUnlessOutpatientOnly()
        {
            Seed();
            // This care period is the only row the test adds for a man, so it accounts for the
            // drop from 3 men to 2 when the last argument goes from "0" to "1".
            Db.Exec("insert into current.qtdieutri (mabn, makb, maba, madv, maphong, maicd, ngaygio, thangkt, namkt) values ('RQ05', 'K1', '', 'RQD', 'RQB', 'RQI2', '2092-03-12 08:00', '3', '2092')");
            DataRow[] rows = Rows(new RegDmBenhNhan().GetLuotDangKyTheoGioiTinh(A, B, "", "3", false, "0"), "tendv", "Khoa RQ");
            DataRow nam = rows.Single(x => (string)x["gioitinh"] == "Nam"), nu = rows.Single(x => (string)x["gioitinh"] == "Nữ");
            Assert.Equal(new long[] { 3, 3, 0 }, new[] { N(nam, "khambenh"), N(nam, "bhyt"), N(nam, "thuphi") });
            // The three women are RQ02, RQ03 and RQ06, and two of them pay under Q0.
            Assert.Equal(new long[] { 3, 2, 1, 1 }, new[] { N(nu, "khambenh"), N(nu, "thuphi"), N(nu, "loai1"), N(nu, "loai4") });
            nam = Rows(new RegDmBenhNhan().GetLuotDangKyTheoGioiTinh(A, B, "", "3", false, "1"), "tendv", "Khoa RQ").Single(x => (string)x["gioitinh"] == "Nam");
            Assert.Equal(2L, N(nam, "khambenh"));
        }

        [Fact]
        public void DiseaseStatisticsByRoomJoinExamsAndInpatientCarePeriods()
        {
            Seed();
            // RQ05's care period carries disease RQI2 in room RQB, so RQI2 counts twice there:
            // RQ06's exam, a woman, and this period, a man.
            Db.Exec("insert into current.qtdieutri (mabn, makb, maba, madv, maphong, maicd, ngaygio, thangkt, namkt) values ('RQ05', 'K1', '', 'RQD', 'RQB', 'RQI2', '2092-03-12 08:00', '3', '2092')");
            DataTable dt = new RegDmBenhNhan().GetThongKeBenh(A, B, "", true, false, "3", "2092", false, "0");
            DataRow[] rqb = Rows(dt, "maphong", "RQB");
            // RQB's RQI1 comes from RQ05's exam. In RQA, RQ01 and RQ04 are both coded RQI1, but
            // one visit is counted.
            Assert.Equal(1L, N(rqb.Single(x => (string)x["maicd"] == "RQI1"), "soluot"));
            DataRow b2 = rqb.Single(x => (string)x["maicd"] == "RQI2");
            Assert.Equal(new long[] { 2, 1, 1 }, new[] { N(b2, "soluot"), N(b2, "nam"), N(b2, "nu") });
            Assert.Equal(1L, N(Rows(dt, "maphong", "RQA").Single(x => (string)x["maicd"] == "RQI1"), "soluot"));
        }

        [Fact]
        public void ExaminationBookListsExaminedVisitsWithOutcomeAndPayerMarks()
        {
            Seed();
            // RQ03, never examined, is absent from the book, while RQ04, sent on, is listed.
            DataRow[] rows = new RegDmBenhNhan().GetSoKhamBenh(A, B, "", "3", "2092", 0, "", 0, false, 0, false, "0", false, false, false, false, false, 0, 0, false, false)
                .Rows.Cast<DataRow>().Where(x => ((string)x["mabn"]).StartsWith("RQ")).OrderBy(x => x["mabn"]).ToArray();
            Assert.Equal(new[] { "RQ01", "RQ02", "RQ04", "RQ05", "RQ06" }, rows.Select(x => (string)x["mabn"]).ToArray());
            // The indexes follow the mabn order above. Index 3 is RQ05, admitted; index 1 is RQ02,
            // paying, whose age 65 appears in the women's age column; index 0 is RQ01, whose
            // doctor RQN1 is shown as holot and ten.
            Assert.Equal("X", rows[3]["nhapvien"]);
            Assert.Equal("X", rows[1]["thuphi"]);
            Assert.Equal("65 ", rows[1]["tuoinu"]);
            Assert.Equal("Bs Mot", rows[0]["bacsi"]);
        }

        [Fact]
        public void ServiceOrdersSumByServicePayerAndServiceRateAndListByStaff()
        {
            Seed();
            Db.Exec("insert into current.dmloaicls (maloai, tenloai) values ('RQL', 'Xet nghiem')");
            Db.Exec("insert into current.dmcls (macls, tencls, maloai, kho, dvt) values ('RQX1', 'Cong thuc mau', 'RQL', 'KB', 'lan')");
            // The first order is insured and already paid. The second is at the service rate
            // (dichvu 1), carries a chenhlech of 50 on 120, and is not yet paid.
            Db.Exec("insert into current.chidinhcls (mabn, makb, macls, madt, madv, maphong, ngaykcb, thangkt, namkt, soluong, dongia, thanhtien, chenhlech, dichvu, bhyt, dathu, noitru, manv) values " +
                "('RQ01', 'K1', 'RQX1', 'Q1', 'RQD', 'RQA', '2092-03-05 09:10', '3', '2092', 1, 100, 100, 0, 0, 1, 1, 0, 'RQN1'), " +
                "('RQ02', 'K1', 'RQX1', 'Q0', 'RQD', 'RQA', '2092-03-06 09:10', '3', '2092', 1, 120, 120, 50, 1, 0, 0, 0, 'RQN2')");
            DataRow[] cls = Rows(new RegDmBenhNhan().GetChiDinhCLS(A, B, "", "3", false, false, false, "0"), "macls", "RQX1");
            Assert.Equal(100m, Convert.ToDecimal(cls.Single(x => (bool)x["thanhbhyt"])["bhyt"]));
            DataRow dv = cls.Single(x => (bool)x["dichvu"]);
            Assert.Equal(new[] { 120m, 50m }, new[] { Convert.ToDecimal(dv["thuphi"]), Convert.ToDecimal(dv["tongchenhlech"]) });
            // the registration-side sum takes chenhlech for a service-rate order and labels it
            DataRow ck = Rows(new RegDmBenhNhan().GetLoaiTienCK(A, B, "", "3", "", true), "tencls", "Cong thuc mau (làm dịch vụ)").Single();
            // For the registration-side sum, only the 50 difference of the service-rate order is
            // taken, not its 120.
            Assert.Equal(50m, Convert.ToDecimal(ck["thanhtien"]));
            // the detail list grouped by ordering staff splits paid and unpaid
            DataTable ct = new RegDmBenhNhan().GetChiDinhCLSCt(A, B, "'RQA'", "3", false, 2, "", "", "");
            DataRow c2 = Rows(ct, "mabn", "RQ02").Single();
            Assert.Equal(new object[] { "Nhân viên: RQN2-Yta Hai", 120m, 0m }, new[] { c2["benhnhan"], c2["chuathu"], c2["dathu"] });
        }

        [Fact]
        public void HealthCheckSummaryLeavesOutTheContractsExcludedServices()
        {
            Seed();
            Db.Exec("insert into current.dmloaicls (maloai, tenloai) values ('RQL', 'Xet nghiem')");
            Db.Exec("insert into current.dmcls (macls, tencls, maloai) values ('RQX1', 'Duong huyet', 'RQL'), ('RQX2', 'Sieu am', 'RQL')");
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, gioitinh) values ('RQ07', 'Mai', 'Hoa', 1), ('RQ08', 'Lam', 'Ha', 0)");
            // RQ07 and RQ08 belong to contract RQH. RQ09, added below under RQZ, carries a finding
            // that must not appear in RQH's summary.
            Db.Exec("insert into current.psdangky (mabn, makb, madvhd) values ('RQ07', 'K1', 'RQH'), ('RQ08', 'K1', 'RQH')");
            Db.Exec("insert into current.pskhamsk (mabn, makb, plsuckhoe, tuanhoan, pltuanhoan, hohap, plhohap, pltheluc) values " +
                "('RQ07', 'K1', 'II', 'Tang huyet ap', 'II', 'Tang huyet ap', 'III', 'I'), ('RQ08', 'K1', 'II', 'Binh thuong', 'I', null, null, 'I')");
            Db.Exec("insert into current.psdangky (mabn, makb, madvhd) values ('RQ09', 'K1', 'RQZ')"); // another contract
            Db.Exec("insert into current.pskhamsk (mabn, makb, than, plthan) values ('RQ09', 'K1', 'Soi than', 'II')");
            Db.Exec("insert into current.psmotaxn (mabn, makb, macls, maloai, ketqua) values ('RQ07', 'K1', 'RQX1', 'RQL', '5.0'), ('RQ07', 'K1', 'RQX2', 'RQL', 'Gan nhiem mo')");
            Db.Exec("insert into current.pskhamha (mabn, makb, macls, ketluan_plaintext) values ('RQ08', 'K1', 'RQX1', '4.8')");

            // The second argument is a quoted SQL list of excluded services. RQX2 therefore drops
            // from the service list along with RQ07's RQX2 result, leaving RQ07's 5.0 from
            // psmotaxn and RQ08's 4.8 from the plain-text conclusion in pskhamha.
            DataSet ds = new RegDmBenhNhan().GetTongHopKSK("RQH", "'RQX2'");
            Assert.Equal(2, ds.Tables["benhnhan"].Rows.Count);
            Assert.Equal(new[] { "Duong huyet" }, ds.Tables["cls"].Rows.Cast<DataRow>().Select(x => (string)x["tencls"]).ToArray());
            Assert.Equal(new[] { "4.8", "5.0" }, ds.Tables["ketqua"].Rows.Cast<DataRow>().Select(x => (string)x["ketqua"]).OrderBy(x => x).ToArray());

            DataTable benh = new RegDmBenhNhan().GetTongHopBenhKSK("RQH");
            Func<string, string, long> count = (muc, b) => N(benh.Rows.Cast<DataRow>().Single(x => (string)x["muc"] == muc && x["benh"].ToString() == b), "soluong");
            Assert.Equal(2L, count("1. Nội khoa", "Tang huyet ap")); // the same finding under two systems sums
            Assert.DoesNotContain(benh.Rows.Cast<DataRow>(), x => x["benh"].ToString() == "Soi than");
            // Both RQH patients have plsuckhoe II, which gives 2 under the classification heading,
            // and only RQ08 has gioitinh 0.
            Assert.Equal(2L, count("Phân loại", "Loại II"));
            Assert.Equal(1L, count("Giới tính", "Nữ"));
            Assert.Equal(2, new RegDmBenhNhan().GetTongBenhKSK("RQH"));
        }

        [Fact]
        public void SurgeryBookNamesTheMainSurgeonAndTheRestOfTheTeam()
        {
            Seed();
            Db.Exec("insert into current.dmcls (macls, tencls, kho, bhyt) values ('RQPT', 'Cat ruot thua', 'PT', 1)");
            Db.Exec("insert into current.dmloaipt (maloai, tenloai) values ('RQLP', 'Loai 1')");
            Db.Exec("insert into current.dmppvc (mappvc, diengiai) values ('RQVC', 'Gay me')");
            // The order and the surgery share id RQPT1, which also keys the team rows in ekippt.
            Db.Exec("insert into current.chidinhcls (id, mabn, makb, macls, maphong) values ('RQPT1', 'RQ01', 'K1', 'RQPT', 'RQA')");
            Db.Exec("insert into current.phauthuat (id, mabn, makb, maba, macls, madv, maloai, mappvc, ngaygiobd, thangkt, namkt) values ('RQPT1', 'RQ01', 'K1', '', 'RQPT', 'RQD', 'RQLP', 'RQVC', '2092-03-05 13:00', '3', '2092')");
            // RQN1 appears with role 1 and again with role 2, and RQN2 with role 0.
            Db.Exec("insert into current.ekippt (id, manv, phauthuat) values ('RQPT1', 'RQN1', 1), ('RQPT1', 'RQN2', 0), ('RQPT1', 'RQN1', 2)");
            // Dates are passed as integers made of year, month and day digits. RQ01, a man aged
            // 30, shows in the nam column as "30 T". The role 1 member is named as surgeon, and
            // the other two team rows are joined with ", " in bsgayme.
            DataRow r = new RegDmBenhNhan().GetSoPhauThuatThuThuat(20920301, 20920331, "3", "2092", "RQD", "RQA", true, "PT").Rows.Cast<DataRow>().Single();
            Assert.Equal("RQ01", r["mabn"]);
            Assert.Equal("30 T", r["nam"]);
            Assert.Equal("Bs Mot", r["bsphauthuat"]);
            Assert.Equal("Yta Hai, Bs Mot", r["bsgayme"]);
            // Starting the range the day after the surgery leaves the surgery out.
            Assert.Empty(new RegDmBenhNhan().GetSoPhauThuatThuThuat(20920306, 20920331, "3", "2092", "RQD", "RQA", true, "PT").Rows);
        }

        [Fact]
        public void AdmissionsOutpatientRecordsAndTransfersListThePatients()
        {
            Seed();
            Db.Exec("insert into current.dmlydocv (malydocv, diengiai) values ('RQLD', 'Vuot tuyen')");
            // RQ05's admission row is in room RQB, with namvien 1 and ravien 0.
            Db.Exec("insert into current.bnnoitru (mabn, makb, maba, madt, madvvv, madv, maphong, ngayvv, thangkt, namkt, namvien, ravien) values ('RQ05', 'K1', '', 'Q1', 'RQD', 'RQD', 'RQB', '2092-03-09 10:00', '3', '2092', 1, 0)");
            // RQ02 gets record RQBA on both its registration and its exam, plus a record row with
            // namvien 0 and ravien 1, so it can appear in the outpatient record list.
            Db.Exec("update current.psdangky set maba = 'RQBA' where mabn = 'RQ02'");
            Db.Exec("update current.khambenh set maba = 'RQBA' where mabn = 'RQ02'");
            Db.Exec("insert into current.bnnoitru (mabn, makb, maba, madt, madvvv, ngayvv, ngayrv, namvien, ravien) values ('RQ02', 'K1', 'RQBA', 'Q0', 'RQD', '2092-03-06 10:00', '2092-03-20 10:00', 0, 1)");
            // CV2 is marked xoa 1, and both transfer lists below return only CV1.
            Db.Exec("insert into current.chuyenvien (mabn, makb, maba, malydocv, manv, ngaycv, socv, xoa) values ('RQ06', 'K1', '', 'RQLD', 'RQN1', '2092-03-10 11:00', 'CV1', 0), ('RQ06', 'K1', '', 'RQLD', 'RQN1', '2092-03-10 12:00', 'CV2', 1)");

            DataRow nv = Rows(new RegDmBenhNhan().GetLuotNhapVien(A, B, "", "3", false, false), "mabn", "RQ05").Single();
            Assert.Equal(new object[] { "Khoa RQ", "Phong RQB", "BHYT" }, new[] { nv["tendv"], nv["phongkham"], nv["tendt"] });
            // Only the call with "1" as the seventh argument lists RQ02.
            Assert.Single(Rows(new RegDmBenhNhan().GetLuotBANgoaiTru(A, B, "", "3", false, false, "1", ""), "mabn", "RQ02"));
            Assert.Empty(Rows(new RegDmBenhNhan().GetLuotBANgoaiTru(A, B, "", "3", false, false, "0", ""), "mabn", "RQ02"));
            // In this list, tendv holds the transfer reason text and hotenbs the transferring
            // staff's holot and ten.
            DataRow cv = Rows(new RegDmBenhNhan().GetLuotChuyenVien(A, B, "", "3", false, "", true, false), "mabn", "RQ06").Single();
            Assert.Equal(new object[] { "Vuot tuyen", "CV1", "Bs Mot" }, new[] { cv["tendv"], cv["socv"], cv["hotenbs"] });
            // the quarter's list leaves the deleted transfer CV2 out too
            Assert.Equal(new[] { "CV1" }, Rows(new RegDmBenhNhan().GetLuotChuyenVien(A, B, "", "2092", true, "", true, false), "mabn", "RQ06").Select(x => x["socv"]));
        }

        [Fact]
        public void RegistrationsOnConsecutiveDaysAreListed()
        {
            Seed();
            // RQ02 registers again the day after its seeded visit, 25 hours later, while RQ03 does
            // so thirteen days after its own. Only RQ02's pair is listed, with both of its rows.
            Db.Exec("insert into current.psdangky (mabn, makb, maphong, ngaydk, thangkt, namkt) values ('RQ02', 'K2', 'RQB', '2092-03-07 09:00', '3', '2092'), ('RQ03', 'K2', 'RQB', '2092-03-20 09:00', '3', '2092')");
            DataRow[] rows = new RegDmBenhNhan().GetDangKy24h(A, B, "3", "2092").Rows.Cast<DataRow>().Where(x => ((string)x["mabn"]).StartsWith("RQ")).ToArray();
            Assert.Equal(new[] { "RQ02 K1", "RQ02 K2" }, rows.Select(x => x["mabn"] + " " + x["makb"]).OrderBy(x => x).ToArray());
        }
    }
}
