/*
 * Exercises the room and staff lookups of RegDmPhong and RegDmNhanVien against the shared test
 * database. Each test first deletes rows under its own "RS" codes and then inserts fresh ones, so
 * a rerun starts from a known state without touching other data. Rows are made with Room or raw
 * SQL through Db.Exec and read back through the business classes. Where a method writes, the test
 * also checks the table directly with Db.Value.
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
    /// Rooms and staff: RegDmPhong, RegDmNhanVien. Codes start with "RS".
    /// </summary>
    public class RoomStaffTests
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so this runs before every test, but Db.Open
        /// only creates and opens the connection the first time.
        /// </summary>
        public RoomStaffTests() { Db.Open(); }

        /// <summary>
        /// Deleting before inserting leaves exactly one row per code across reruns; the name is
        /// "Phong " plus the code, which GetTenPhongStr is expected to echo, and succhua and
        /// thannhantao start at 0.
        /// </summary>
        private static void Room(string maphong, string madv, int noingoai, int xoa, string sophong)
        {
            Db.Exec("delete from current.dmphong where maphong = :p0", maphong);
            Db.Exec("insert into current.dmphong (maphong, tenphong, madv, noingoai, xoa, sophong, succhua, thannhantao) values (:p0, :p1, :p2, :p3, :p4, :p5, 0, 0)",
                maphong, "Phong " + maphong, madv, noingoai, xoa, sophong);
        }

        [Fact]
        public void RoomLookups_OnlyListExamRoomsInUse()
        {
            // Four rooms in one department cover the filter cases: RSP1 has noingoai 0 and is in
            // use, RSP2 has noingoai 5, RSP3 has noingoai 1, and RSP4 has noingoai 0 but xoa 1.
            Room("RSP1", "RSDL", 0, 0, "101"); Room("RSP2", "RSDL", 5, 0, "102"); Room("RSP3", "RSDL", 1, 0, "103"); Room("RSP4", "RSDL", 0, 1, "104");
            RegDmPhong reg = new RegDmPhong();

            Assert.Equal("RSDL", reg.Find_Madv("RSP1"));
            // An unknown room code gives an empty string rather than null, and GetTenPhongStr
            // behaves the same way.
            Assert.Equal("", reg.Find_Madv("RSNONE"));
            Assert.Equal("101", reg.GetSoPhong("RSP1"));
            Assert.Equal("Phong RSP1", reg.GetTenPhongStr("RSP1"));
            Assert.Equal("", reg.GetTenPhongStr("RSNONE"));
            // GetTenPhong returns an indexable result whose first element is the room code itself,
            // not the name.
            Assert.Equal("RSP1", reg.GetTenPhong("RSP1")[0]);
            Assert.NotNull(reg.GetTenPhongKham("RSP2"));           // noingoai 5 counts as an exam room
            Assert.Null(reg.GetTenPhongKham("RSP3"));              // other noingoai
            Assert.Null(reg.GetTenPhongKham("RSP4"));              // deleted
            // Passing a department other than the room's own yields null even for a room that
            // would otherwise qualify.
            Assert.Null(reg.GetTenPhongKham("RSP1", "OTHER"));     // another department
            // Only RSP1 and RSP2 are listed, in that order; RSP3 drops out for its noingoai value
            // and RSP4 for xoa 1.
            Assert.Equal(new[] { "RSP1", "RSP2" }, Codes(reg.GetPhong("RSDL")));
            // KtPhongTuDo separates the noingoai 5 room (true) from the noingoai 0 room (false).
            Assert.True(reg.KtPhongTuDo("RSP2"));
            Assert.False(reg.KtPhongTuDo("RSP1"));
            // The thannhantao value inserted as 0 comes back as the string "0".
            Assert.Equal("0", reg.GetThanNhanTao("RSP1"));
        }

        /// <summary>
        /// Pulls maphong from each row in table order, so a whole listing can be compared with one
        /// Assert.Equal.
        /// </summary>
        private static string[] Codes(DataTable dt)
        {
            string[] s = new string[dt.Rows.Count];
            for (int i = 0; i < s.Length; i++) s[i] = dt.Rows[i]["maphong"].ToString();
            return s;
        }

        [Fact]
        public void QueueOrder_CapacityAndBookedNumbers()
        {
            Room("RSQ1", "RSDV", 0, 0, "201");
            RegDmPhong reg = new RegDmPhong();

            // With succhua 0 the highest number is 0; after UpdateSucChua sets 12 it reads 12, and
            // an unknown room reads 0.
            Assert.Equal(0, reg.GetMaxStt("RSQ1"));
            Assert.True(reg.UpdateSucChua("RSQ1", 12));
            Assert.Equal(12, reg.GetMaxStt("RSQ1"));
            Assert.Equal(0, reg.GetMaxStt("RSNONE"));

            // With the 79035 setting, numbers already given to today's online bookings are skipped.
            object old = Db.Value("select giatri from current.system where tents = 'mabvbh'");
            // Bookings for RSQ1 are cleared before the setting changes, so rows left by an earlier
            // run cannot shift the expected number.
            Db.Exec("delete from datlichkham.dangkykol where roomid = 'RSQ1'");
            Db.Exec("update current.system set giatri = '79035' where tents = 'mabvbh'");
            try
            {
                Db.Exec("insert into datlichkham.dangkykol (roomid, number, date) values ('RSQ1', '13', now()), ('RSQ1', '14', now()), ('RSQ1', '16', now())");
                // Trace: capacity is 12, the next number 13 is booked, 14 is booked, and 15 is
                // free, so 14 is returned; the booking for 16 lies beyond the gap and is not
                // reached.
                Assert.Equal(14, reg.GetMaxStt("RSQ1")); // 13 and 14 are taken, 15 is next
                // GetMaxStt also writes the skipped-to value back into succhua, so the call has a
                // lasting effect on the room row.
                Assert.Equal(14m, Convert.ToDecimal(Db.Value("select succhua from current.dmphong where maphong = 'RSQ1'")));
            }
            finally
            {
                // The finally block restores the shared mabvbh setting and removes the bookings
                // even when an assertion fails, so later tests see the original configuration.
                Db.Exec("update current.system set giatri = :p0 where tents = 'mabvbh'", old);
                Db.Exec("delete from datlichkham.dangkykol where roomid = 'RSQ1'");
            }
        }

        [Fact]
        public void RoomBoard_CountsAndMarksExaminedVisits()
        {
            Room("RSB1", "RSDV", 0, 0, "301");
            // Clears registrations and examinations for the RSB patients in both tables, so the
            // counts below cover only these three visits.
            foreach (string t in new[] { "current.psdangky", "current.khambenh" }) Db.Exec("delete from " + t + " where mabn like 'RSB%'");
            DateTime ngay = DateTime.Today.AddHours(10);
            string ps = "insert into current.psdangky (mabn, makb, ngaydk, maphong, ttkham) values (:p0, :p1, :p2, 'RSB1', :p3)";
            string kb = "insert into current.khambenh (mabn, makb, ngaykcb, maphong, dakham) values (:p0, :p1, :p2, 'RSB1', :p3)";
            // Each visit pairs a psdangky ttkham value with a khambenh dakham value: 0/0, then
            // 1/3, then 1/1.
            Db.Exec(ps, "RSB01", "RSKB1", ngay, 0); Db.Exec(kb, "RSB01", "RSKB1", ngay, 0);   // waiting
            Db.Exec(ps, "RSB02", "RSKB2", ngay, 1); Db.Exec(kb, "RSB02", "RSKB2", ngay, 3);   // examined, not yet closed
            Db.Exec(ps, "RSB03", "RSKB3", ngay, 1); Db.Exec(kb, "RSB03", "RSKB3", ngay, 1);   // in the room
            RegDmPhong reg = new RegDmPhong();

            DataRow r = reg.GetBNPhong(ngay).Select("maphong = 'RSB1'")[0];
            // dangky counts all three visits, dangcho counts the one with ttkham 0, and dangkham
            // counts the two with ttkham 1.
            Assert.Equal(3L, Convert.ToInt64(r["dangky"]));
            Assert.Equal(1L, Convert.ToInt64(r["dangcho"]));
            Assert.Equal(2L, Convert.ToInt64(r["dangkham"]));
            // UpdateTTKham raises ttkham to 2 only for the visit whose dakham is 3; the visit with
            // dakham 1 keeps ttkham 1.
            Assert.True(reg.UpdateTTKham(ngay));
            Assert.Equal(2m, Convert.ToDecimal(Db.Value("select ttkham from current.psdangky where mabn = 'RSB02'")));
            Assert.Equal(1m, Convert.ToDecimal(Db.Value("select ttkham from current.psdangky where mabn = 'RSB03'")));
            r = reg.GetBNPhong(ngay).Select("maphong = 'RSB1'")[0];
            // After the update, the one visit now at ttkham 2 is counted as examined.
            Assert.Equal(1L, Convert.ToInt64(r["dakham"]));
        }

        [Fact]
        public void Transfers_GiveTheTransferRoomOrNull()
        {
            // Both codes are cleared, but only RST1 gets a transfer row, so RST2 exercises the
            // no-row path.
            Db.Exec("delete from current.psdieuchuyen where maphong in ('RST1', 'RST2')");
            Db.Exec("insert into current.psdieuchuyen (maphong, maphongdc) values ('RST1', 'RST9')");
            RegDmPhong reg = new RegDmPhong();

            Assert.Equal("RST9", reg.GetPhongDieuChuyen("RST1")[0]);
            Assert.Null(reg.GetPhongDieuChuyen("RST2"));
        }

        [Fact]
        public void Login_PasswordChange_AndDoctorLists()
        {
            Db.Exec("delete from current.dmnhanvien where manv like 'RSNV%'");
            Db.Exec("delete from current.lichtruc where manv like 'RSNV%'");
            // Every staff row starts with password 'old' and loai '1'; only the name, account,
            // trangthai and duockham vary per call.
            string ins = "insert into current.dmnhanvien (manv, holot, ten, taikhoan, matkhau, trangthai, duockham, loai) values (:p0, 'Bs', :p1, :p2, 'old', :p3, :p4, '1')";
            Db.Exec(ins, "RSNV1", "Mot", "rsuser1", 1, "1");
            Db.Exec(ins, "RSNV2", "Hai", "rsuser2", 0, "1");   // no longer active
            Db.Exec(ins, "RSNV3", "Ba", "rsuser3", 1, "0");    // not allowed to examine
            // The duty row makes RSNV3 count as on duty for GetDsBacSiKhongTruc.
            Db.Exec("insert into current.lichtruc (manv, trangthai) values ('RSNV3', 1)");
            RegDmNhanVien reg = new RegDmNhanVien();

            // ttLogin takes the account from the dmnhanvien property and returns a Hashtable
            // holding manv and matkhau. An account whose trangthai is 0 gives null.
            reg.dmnhanvien = new DmNhanVien { Taikhoan = "rsuser1" };
            Hashtable login = reg.ttLogin();
            Assert.Equal("RSNV1", login["manv"]);
            Assert.Equal("old", login["matkhau"]);
            reg.dmnhanvien = new DmNhanVien { Taikhoan = "rsuser2" };
            Assert.Null(reg.ttLogin());

            // UpdatePass keys on Manv and writes Matkhau; the check on RSNV2 shows no other row
            // changes.
            reg.dmnhanvien = new DmNhanVien { Manv = "RSNV1", Matkhau = "new" };
            Assert.True(reg.UpdatePass());
            Assert.Equal("new", Db.Value("select matkhau from current.dmnhanvien where manv = 'RSNV1'"));
            Assert.Equal("old", Db.Value("select matkhau from current.dmnhanvien where manv = 'RSNV2'"));

            // hoten joins holot and ten with a space. GetTenBacSi gives null for staff with
            // duockham '0', while getHoTenBs still returns their name and gives "" for an unknown
            // code.
            Assert.Equal("Bs Mot", reg.GetTenBacSi("RSNV1")["hoten"]);
            Assert.Null(reg.GetTenBacSi("RSNV3"));
            Assert.Equal("Bs Ba", reg.getHoTenBs("RSNV3"));
            Assert.Equal("", reg.getHoTenBs("RSNONE"));
            DataTable bs = reg.GetDsBacSi();
            // Exactly one of the three RS staff passes GetDsBacSi's filters.
            Assert.Single(bs.Select("manv like 'RSNV%'"));
            DataTable khongTruc = reg.GetDsBacSiKhongTruc();
            Assert.Single(khongTruc.Select("manv like 'RSNV%'")); // RSNV1: RSNV2 inactive, RSNV3 on duty
        }
    }
}
