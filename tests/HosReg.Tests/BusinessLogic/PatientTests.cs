/*
 * Checks patient registration, search and the related registers against live tables. Clear wipes
 * one patient code from every table the register writes, Room recreates a room with a given
 * succhua, and NewPatient builds the entity with its visit hashtable and number arrays. The
 * register tests follow the sobn and sokb pools through their tam and dacap flags, and the queue
 * number through succhua. Every test deletes its own PT codes before inserting, so it can run
 * again.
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
    /// The patient register: RegDmBenhNhan, RegSoBN, RegDmFinger, RegDinhKem. Codes start with "PT".
    /// </summary>
    public class PatientTests
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so this runs before every test.
        /// </summary>
        public PatientTests() { Db.Open(); }

        /// <summary>
        /// Marked internal so other test classes can reuse it. sokb is not in the list, so tests
        /// clear visit numbers themselves.
        /// </summary>
        internal static void Clear(string mabn)
        {
            foreach (string t in new[] { "current.dmbenhnhan", "current.psdangky", "current.khambenh", "current.dmthebhyt", "current.chidinhcls",
                "current.capthe", "current.dmfinger", "current.sobn", "current.pstenga", "current.bnnoitru", "current.benhnhanno", "current.psdangkyksk", "current.chidinhclsksk" })
                Db.Exec("delete from " + t + " where mabn = :p0", mabn);
        }

        /// <summary>
        /// succhua is the counter the next queue number builds on: a room made with 4 hands out 5.
        /// </summary>
        internal static void Room(string maphong, int succhua)
        {
            Db.Exec("delete from current.dmphong where maphong = :p0", maphong);
            Db.Exec("insert into current.dmphong (maphong, tenphong, madv, succhua) values (:p0, :p1, 'DV', :p2)", maphong, "Phong " + maphong, succhua);
        }

        /// <summary>
        /// The visit hashtable takes the month as two digits (month 5 gives '05') and the year as
        /// text. Both the patient number and the visit number are passed with the flags false,
        /// true.
        /// </summary>
        internal static DmBenhNhan NewPatient(string mabn, string makb, string maphong, DateTime ngay)
        {
            DmBenhNhan bn = new DmBenhNhan();
            bn.Mabn = mabn; bn.Holot = "Nguyen Van"; bn.Ten = "An"; bn.Ngaysinh = new DateTime(1980, 5, 1); bn.Gioitinh = 1;
            bn.Dienthoai = "09" + mabn; bn.Madtuong = "06"; bn.Diachi = "1 Le Loi";
            Hashtable ps = new Hashtable();
            ps["mabn"] = mabn; ps["makb"] = makb; ps["ngaydk"] = ngay; ps["madv"] = "DV"; ps["maphong"] = maphong; ps["madt"] = "06";
            ps["thangkt"] = ngay.Month.ToString("00"); ps["namkt"] = ngay.Year.ToString(); ps["tinhtrang"] = 0; ps["taikhoan"] = "test"; ps["tenmay"] = "may1";
            bn.Psdangky = ps;
            bn.Dmthebhyt = new object[] { mabn, "" };
            bn.Sobn = new object[] { mabn, false, true };
            bn.Sokb = new object[] { makb, false, true };
            return bn;
        }

        [Fact]
        public void RegisterNewPatient_TakesNumberFromPool_WritesPatientVisitAndRoomCounter()
        {
            Clear("00PT0001"); Clear("00PT0002");
            Db.Exec("delete from current.sokb where makb = 'PTKB01'");
            // Two free patient numbers (tam false, dacap false) and one visit number already
            // reserved (tam true).
            Db.Exec("insert into current.sobn (mabn, tam, dacap) values ('00PT0001', false, false), ('00PT0002', false, false)");
            Db.Exec("insert into current.sokb (makb, tam, dacap) values ('PTKB01', true, false)");
            Room("PTP1", 4);

            // The first call hands out 00PT0001 and sets its tam to true. The second call
            // therefore gets 00PT0002.
            string mabn = new RegSoBN().GetMaBN();
            Assert.Equal("00PT0001", mabn);
            Assert.Equal(true, Db.Value("select tam from current.sobn where mabn = '00PT0001'"));
            Assert.Equal("00PT0002", new RegSoBN().GetMaBN());

            RegDmBenhNhan reg = new RegDmBenhNhan();
            reg.benhnhan = NewPatient(mabn, "PTKB01", "PTP1", DateTime.Now);
            // Registration marks both numbers as issued (dacap true). It takes the queue number
            // from the room: succhua 4 becomes 5, and 5 goes to the visit, the exam and the room.
            Assert.True(reg.AddBenhNhan(false, false));

            Assert.True(reg.KtExistBN(mabn));
            Assert.False(reg.KtExistBN("00pt0001")); // exact match only
            Assert.Equal(true, Db.Value("select dacap from current.sobn where mabn = :p0", mabn));
            Assert.Equal(true, Db.Value("select dacap from current.sokb where makb = 'PTKB01'"));
            Assert.Equal(5m, Convert.ToDecimal(Db.Value("select sott from current.psdangky where mabn = :p0 and makb = 'PTKB01'", mabn)));
            Assert.Equal(5m, Convert.ToDecimal(Db.Value("select sott from current.khambenh where mabn = :p0 and makb = 'PTKB01'", mabn)));
            Assert.Equal(5m, Convert.ToDecimal(Db.Value("select succhua from current.dmphong where maphong = 'PTP1'")));
            // The room board counts the new registration as registered and waiting.
            Db.Exec("update current.dmphong set noingoai = 0, xoa = 0 where maphong = 'PTP1'");
            DataRow board = new RegDmPhong().GetBNPhong(DateTime.Today).Select("maphong = 'PTP1'")[0];
            Assert.Equal("1|1", board["dangky"] + "|" + board["dangcho"]);

            DataTable dt = reg.GetTTBenhNhan(mabn);
            Assert.Single(dt.Rows);
            // hoten joins holot and ten with a space, and gioitinh 1 is shown as 'Nam'.
            Assert.Equal("Nguyen Van An", dt.Rows[0]["hoten"]);
            Assert.Equal("Nam", dt.Rows[0]["gt"]);
            Assert.Equal("PTKB01", reg.GetTTBenhNhanTheoMaBN("00pt0001").Rows[0]["makb"]); // ignores case
            Assert.Single(reg.GetBenhNhan(mabn, "PTKB01", DateTime.Now).Rows);
            // The visit is matched by its day, so the same codes with yesterday's date find
            // nothing.
            Assert.Empty(reg.GetBenhNhan(mabn, "PTKB01", DateTime.Now.AddDays(-1)).Rows);
        }

        [Fact]
        public void SimilarPatientChecks_MatchNameBirthYearSexAndPhone()
        {
            Clear("PTSIM1"); Clear("PTSIM2");
            // PTSIM1 has madtuong 06 and PTSIM2 has 01. Both share the birth date.
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, ngaysinh, gioitinh, madtuong, dienthoai, ttbenhnhan) values ('PTSIM1', 'Tran Thi', 'Binhsim', '1975-03-02', 0, '06', '0900111222', 0)");
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, ngaysinh, gioitinh, madtuong, dienthoai, ttbenhnhan) values ('PTSIM2', 'Le Van', 'Cuongsim', '1975-03-02', 1, '01', '0900111333', 0)");
            RegDmBenhNhan reg = new RegDmBenhNhan();

            Assert.True(reg.KtBNTuongTu("Tran Thi", "Binhsim", "1975", "0"));
            Assert.False(reg.KtBNTuongTu("Tran Thi", "Binhsim", "1975", "1"));  // other sex
            Assert.False(reg.KtBNTuongTu("Tran Thi", "Binhsim", "1976", "0"));  // other year
            Assert.False(reg.KtBNTuongTu("Le Van", "Cuongsim", "1975", "1"));   // only madtuong 06 counts
            // The phone check needs the whole number. A different ending finds nothing.
            Assert.True(reg.KtBNDienThoai("0900111222"));
            Assert.False(reg.KtBNDienThoai("0900111999"));
        }

        [Fact]
        public void FilterDSBenhNhan_ByNameOrField_LeavesOutPatientsAlreadyTakenIn()
        {
            Clear("PTF1"); Clear("PTF2"); Clear("PTF3");
            string ins = "insert into current.dmbenhnhan (mabn, holot, ten, ngaysinh, gioitinh, madtuong, ttbenhnhan) values (:p0, :p1, :p2, '1990-01-01', 1, '06', :p3)";
            Db.Exec(ins, "PTF1", "Pham Quoc", "Filterten", 0);
            Db.Exec(ins, "PTF2", "Pham Quoc", "Filtertam", 0);
            Db.Exec(ins, "PTF3", "Pham Quoc", "Filterxyz", 2);
            // PTF2 gets a visit taken in today (tiepnhan '1'). PTF3 gets ttbenhnhan 2. Only PTF1,
            // which also has a fingerprint row, should come back.
            Db.Exec("insert into current.psdangky (mabn, makb, ngaydk, tiepnhan) values ('PTF2', 'PTKBF2', now(), '1')");
            Db.Exec("insert into current.dmfinger (mabn, fingerindex) values ('PTF1', 1)");
            RegDmBenhNhan reg = new RegDmBenhNhan();

            // The search ignores case: upper-case PHAM QUOC still finds holot Pham Quoc, and
            // 'filt' matches the start of ten.
            DataTable byName = reg.FilterDSBenhNhan("hoten", "PHAM QUOC filt", false);
            Assert.Single(byName.Rows); // PTF2 is taken in, PTF3 has ttbenhnhan 2
            Assert.Equal("PTF1|Pham Quoc Filterten", byName.Rows[0]["mabn"] + "|" + byName.Rows[0]["hoten"]);
            Assert.Empty(reg.FilterDSBenhNhan("hoten", "Pham filt", false).Rows); // holot must match whole
            // Searching by mabn ignores case too. With the flag true the result gains a trai
            // column.
            DataTable byCode = reg.FilterDSBenhNhan("mabn", "ptf", true);
            Assert.Single(byCode.Rows);
            Assert.True(byCode.Columns.Contains("trai"));
            Assert.Single(reg.GetDSBenhNhan("PTF1", "").Rows);
            // PTF3, with ttbenhnhan 2, is left out here as well.
            Assert.Empty(reg.GetDSBenhNhan("PTF3", "").Rows);
        }

        [Fact]
        public void OnlineBookings_ListTheDaysUnregisteredBookingWithTheSpacedName()
        {
            Clear("PTW1");
            Db.Exec("delete from datlichkham.dangkykol where hisid = 'PTW1'");
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, ttbenhnhan) values ('PTW1', 'Vo Thi', 'Lan', 0)");
            // A booking for today at 08:00 whose patient has no registration yet.
            Db.Exec("insert into datlichkham.dangkykol (hisid, number, orderid, timeslot, date) values ('PTW1', 1, 'PTOW1', '08:00', :p0)", DateTime.Today.AddHours(8));

            DataRow[] rows = new RegDmBenhNhan().GetBenhNhanWeb(DateTime.Today, 1).Select("msbn = 'PTW1'");
            Assert.Single(rows);
            // hoten is holot and ten joined by a space, and maluotkham carries the booking's
            // orderid.
            Assert.Equal("Vo Thi Lan|PTOW1", rows[0]["hoten"] + "|" + rows[0]["maluotkham"]);
        }

        [Fact]
        public void UpdateAndCancel_RewritePatientAndVisit_FreeUnusedNumbers()
        {
            Clear("PTU1"); Clear("PTU9");
            Db.Exec("delete from current.sokb where makb in ('PTKBU1', 'PTKBU9')");
            Db.Exec("insert into current.sokb (makb, tam, dacap) values ('PTKBU1', true, false), ('PTKBU9', true, false)");
            Db.Exec("insert into current.sobn (mabn, tam, dacap) values ('PTU9', true, false)");
            Room("PTP2", 0);
            RegDmBenhNhan reg = new RegDmBenhNhan();
            reg.benhnhan = NewPatient("PTU1", "PTKBU1", "PTP2", DateTime.Now);
            // Sobn is null, so the patient is added without taking a number from the pool. PTU1
            // has no sobn row.
            reg.benhnhan.Sobn = null;
            Assert.True(reg.AddBenhNhan(false, false));

            reg.benhnhan.Ten = "Anh";
            reg.benhnhan.Psdangky["sott"] = 7;
            reg.benhnhan.Psdangky["noigt"] = "BV Cho Ray";
            // The true, false flags rewrite the patient and the visit but keep the queue number
            // set by hand, 7.
            Assert.True(reg.UpdBenhNhan(true, false));
            Assert.Equal("Anh", Db.Value("select ten from current.dmbenhnhan where mabn = 'PTU1'"));
            Assert.Equal("BV Cho Ray", Db.Value("select noigt from current.psdangky where mabn = 'PTU1' and makb = 'PTKBU1'"));
            Assert.Equal(7m, Convert.ToDecimal(Db.Value("select sott from current.psdangky where mabn = 'PTU1' and makb = 'PTKBU1'")));
            // A room change gives the visit, its exam and the new room the room's next number.
            Room("PTP3", 4);
            reg.benhnhan.Psdangky["maphong"] = "PTP3";
            // With the second flag true and the new room PTP3 at succhua 4, the number 5 replaces
            // 7.
            Assert.True(reg.UpdBenhNhan(true, true));
            Assert.Equal("5|5|5", Db.Value("select ps.sott || '|' || kb.sott || '|' || ph.succhua from current.psdangky ps, current.khambenh kb, current.dmphong ph " +
                "where ps.makb = 'PTKBU1' and kb.makb = 'PTKBU1' and ph.maphong = 'PTP3'"));

            // Cancel frees a reserved patient number only while no patient holds it, and the visit number.
            reg.benhnhan = NewPatient("PTU9", "PTKBU9", "PTP2", DateTime.Now);
            // No patient PTU9 exists yet, so both reserved numbers go back to tam false.
            Assert.True(reg.Cancel());
            Assert.Equal(false, Db.Value("select tam from current.sobn where mabn = 'PTU9'"));
            Assert.Equal(false, Db.Value("select tam from current.sokb where makb = 'PTKBU9'"));
            Db.Exec("update current.sobn set tam = true where mabn = 'PTU9'");
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, ttbenhnhan) values ('PTU9', 'X', 'Y', 0)");
            // Now a patient row holds PTU9, so Cancel leaves that number reserved.
            Assert.True(reg.Cancel());
            Assert.Equal(true, Db.Value("select tam from current.sobn where mabn = 'PTU9'"));
        }

        [Fact]
        public void CardIssueAndLookupByCard()
        {
            Clear("PTC1");
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, ngaysinh, gioitinh, madtuong, ttbenhnhan) values ('PTC1', 'Vo', 'Cardtest', '1970-01-01', 1, '01', 0)");
            Db.Exec("insert into current.dmthebhyt (mabn, mathe, ngaybd, ngaykt) values ('PTC1', 'DN4797930000001', '2024-01-01', '2030-12-31')");
            RegDmBenhNhan reg = new RegDmBenhNhan();

            // Gives null while the patient has no issue row.
            Assert.Null(reg.GetNgayCapThe("PTC1"));
            Assert.True(reg.CapThe("PTC1"));
            // Moves the first issue ten days back, so the two rows have different dates and the
            // latest one can be told apart.
            Db.Exec("update current.capthe set ngaycap = ngaycap - interval '10 days' where mabn = 'PTC1'");
            Assert.True(reg.CapThe("PTC1"));
            Assert.Equal(2L, Convert.ToInt64(Db.Value("select count(*) from current.capthe where mabn = 'PTC1'")));
            Assert.Equal(DateTime.Today, ((DateTime)reg.GetNgayCapThe("PTC1")).Date); // the latest issue

            Assert.Equal("PTC1", reg.GetMaBn("DN4797930000001"));
            // An unknown card gives an empty string, not null.
            Assert.Equal("", reg.GetMaBn("XX0000000000000"));
            // The card lookup ignores case, so the lower-case card number finds PTC1.
            DataTable dt = reg.GetTTBenhNhanTheoMaThe("dn4797930000001");
            Assert.Equal("PTC1", dt.Rows[0]["mabn"]);
            Assert.Equal("Cardtest", dt.Rows[0]["ten"]);
        }

        [Fact]
        public void Fingerprints_CheckReadDeleteByPatientAndIndex()
        {
            Clear("PTV1");
            Db.Exec("insert into current.dmfinger (mabn, fingerindex) values ('PTV1', 1), ('PTV1', 2)");
            RegDmFinger reg = new RegDmFinger();

            Assert.True(reg.KtExistVanTay("PTV1", 1));
            Assert.False(reg.KtExistVanTay("PTV1", 3));
            Assert.Equal(2, reg.getVanTay("PTV1").Rows.Count);
            // Deletes only finger index 1. Index 2 stays, as the last check shows.
            Assert.True(reg.DeleteVanTay("PTV1", 1));
            Assert.False(reg.KtExistVanTay("PTV1", 1));
            Assert.True(reg.KtExistVanTay("PTV1", 2));
        }

        [Fact]
        public void Attachments_InsertUpdateReadDelete_OnTheSecondConnection()
        {
            // Cleans public.dinhkem, a table in another schema, before the insert below.
            Db.Exec("delete from public.dinhkem where mabn = 'PTD1'");
            RegDinhKem reg = new RegDinhKem();
            reg.dinhkem = new DinhKem { Mabn = "PTD1", Hinh1 = new byte[] { 1, 2, 3 } };

            Assert.False(reg.KtExistDinhKem("PTD1"));
            Assert.True(reg.Insert());
            Assert.Equal(new byte[] { 1, 2, 3 }, Db.Value("select hinh1 from public.dinhkem where mabn = 'PTD1'"));
            reg.dinhkem.Pdf1 = new byte[] { 9 };
            // Adding Pdf1 and calling Update rewrites the existing row instead of adding a second
            // one.
            Assert.True(reg.Update());
            Assert.Equal(1L, Convert.ToInt64(Db.Value("select count(*) from public.dinhkem where mabn = 'PTD1'")));
            DataTable dt = reg.getDinhKem("PTD1");
            Assert.Equal(new byte[] { 9 }, dt.Rows[0]["pdf1"]);
            Assert.True(reg.DeleteDinhKem("PTD1"));
            Assert.False(reg.KtExistDinhKem("PTD1"));

            // A fresh entity with only Hinh2, after the row was deleted.
            reg.dinhkem = new DinhKem { Mabn = "PTD1", Hinh2 = new byte[] { 4 } };
            Assert.True(reg.Update()); // no row yet: Update inserts
            Assert.True(reg.KtExistDinhKem("PTD1"));
            // Cleanup for the next run. The result is not checked.
            reg.DeleteDinhKem("PTD1");
        }
    }
}
