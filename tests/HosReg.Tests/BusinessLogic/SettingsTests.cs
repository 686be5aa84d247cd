/*
 * Tests RegHeThong's settings, server time, version, period, queue-number, serial-port, LED, image
 * and lookup methods, along with RegCheckLogin's lock checks, against the shared database. Each
 * test opens the connection itself and deletes rows under its own keys (st_, ST, SC, S1/S2, zones
 * 91/92, months of 2091) before inserting, so it can be rerun. Results are checked through the
 * methods and by reading tables with Db.Value. Some checks go through
 * LibraryApp.ClsThamSo.GetThamSo, which reflects writes made to the system table.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Linq;
using BusinessLogic;
using DataAccess.Adapters;
using Xunit;

namespace HosReg.Tests.BusinessLogic
{
    /// <summary>
    /// There is no constructor, so every test calls Db.Open before its first query.
    /// </summary>
    public class SettingsTests
    {
        [Fact]
        public void SettingsAreReadAndInsertedOnceWithTheNextNumericId()
        {
            Db.Open();
            Db.Exec("delete from current.system where tents like 'st_%'");
            Db.Exec("insert into current.system (id, tents, giatri) values (88809, 'st_a', 'x'), (88810, 'st_b', 'y')");
            RegHeThong reg = new RegHeThong();
            // GetSystem with a name returns a keyed collection holding that setting; with no
            // argument it holds every setting.
            Assert.Equal("x", reg.GetSystem("st_a")["st_a"]);
            Assert.Equal("y", reg.GetSystem()["st_b"]);
            // A name containing quotes matches nothing and yields an empty result, so the quote is
            // treated as part of the name and not as SQL.
            Assert.Empty(reg.GetSystem("st_' or '1'='1"));

            // The current maximum id is read first because InsThamSo gives the new row the next
            // number: for a maximum of 88810 the new id is 88811.
            decimal max = Convert.ToDecimal(Db.Value("select max(id) from current.system"));
            Assert.True(reg.InsThamSo("st_int", "so nguyen", 5, 1, 2));
            Assert.Equal(max + 1, Convert.ToDecimal(Db.Value("select id from current.system where tents = 'st_int'")));
            // Inserting an existing name again still returns true but adds no row, and the stored
            // value stays 5, as the next assertions show.
            Assert.True(reg.InsThamSo("st_int", "again", 9, 1, 2));
            // A text value containing an apostrophe is stored and read back unchanged.
            Assert.True(reg.InsThamSo("st_txt", "chuoi", "a'b", 0, 2));
            Assert.Equal("5", reg.GetSystem("st_int")["st_int"]);
            // count(*) comes back from PostgreSQL as bigint, hence the long literal.
            Assert.Equal(1L, Db.Value("select count(*) from current.system where tents = 'st_int'"));
            Assert.Equal("a'b", LibraryApp.ClsThamSo.GetThamSo("st_txt"));

            // UpdTructure runs the given SQL statement and returns true on success; the change is
            // then visible through GetThamSo.
            Assert.True(reg.UpdTructure("update current.system set giatri = 'z' where tents = 'st_a'"));
            Assert.Equal("z", LibraryApp.ClsThamSo.GetThamSo("st_a"));
            // CheckTructure returns the boolean result of a query. A query on a missing table
            // gives false instead of throwing.
            Assert.True(reg.CheckTructure("select exists (select 1 from current.system where tents = 'st_a')"));
            Assert.False(reg.CheckTructure("select 1 from nowhere"));

            Db.Exec("delete from current.dmmayvantay where id in ('st1', 'st2')");
            Db.Exec("delete from current.system where tents = 'fingerserial'");
            // The fingerserial setting starts empty so the result of UpdThamSoVanTay can be seen.
            Db.Exec("insert into current.system (id, tents, giatri) values (88811, 'fingerserial', '')");
            Db.Exec("insert into current.dmmayvantay (id, serial, key) values ('st1', 'SER1', 'K1'), ('st2', 'SER2', 'K2')");
            // Each device serial is written followed by ';'. Contains is used because other device
            // rows in the table may add serials around these two.
            Assert.True(reg.UpdThamSoVanTay());
            Assert.Contains("SER1;SER2;", LibraryApp.ClsThamSo.GetThamSo("fingerserial"));
        }

        [Fact]
        public void ServerTimeVersionPeriodWorkingDayAndLocks()
        {
            Db.Open();
            Db.Exec("delete from current.cauhinhmay where tenmay like 'ST%'");
            Db.Exec("delete from current.thangkt where thang in ('1/2091', '2/2091')");
            Db.Exec("delete from current.ngaylv where thang = '1/2091'");
            Db.Exec("insert into current.cauhinhmay (tenmay, tenmayw, module, phienban) values ('ST1', 'W1', 'stmod', '1.0.9'), ('ST2', 'W2', 'stmod', '1.1.0')");
            // Period 1/2091 runs from 26 Dec 2090 to 25 Jan 2091 and is unlocked; 2/2091 is
            // locked. The year is far from any real data.
            Db.Exec("insert into current.thangkt (thang, ngaybd, ngaykt, khoa) values ('1/2091', '2090-12-26', '2091-01-25', 0), ('2/2091', '2091-01-26', '2091-02-25', 1)");
            // Two working days in 1/2091: the 2nd is locked and the 5th has a null khoa.
            Db.Exec("insert into current.ngaylv (thang, ngay, khoa) values ('1/2091', '2091-01-02', 1), ('1/2091', '2091-01-05', null)");

            RegHeThong reg = new RegHeThong();
            DateTime server = (DateTime)reg.GetTimeSystem();
            // The server clock is only required to be within a day of the local clock, which
            // allows for a time-zone difference.
            Assert.True(Math.Abs((server - DateTime.Now).TotalHours) < 24);
            // The highest version among the module's machines wins, so 1.1.0 beats 1.0.9; an
            // unknown module gives "".
            Assert.Equal("1.1.0", reg.GetMaxPhienBan("stmod"));
            Assert.Equal("", reg.GetMaxPhienBan("nomod"));
            // The period comes back as a Hashtable with tungay and denngay; a month without a row
            // gives null.
            Hashtable ky = reg.GetNgayThongKe("1/2091");
            Assert.Equal(new DateTime(2090, 12, 26), ky["tungay"]);
            Assert.Equal(new DateTime(2091, 1, 25), ky["denngay"]);
            Assert.Null(reg.GetNgayThongKe("3/2091"));
            // The latest working day is the 5th, even though its khoa is null.
            Assert.Equal(new DateTime(2091, 1, 5), reg.GetNgayLVMax("1/2091"));

            RegCheckLogin login = new RegCheckLogin();
            // A locked day matches even when the time passed is 10:30, and a null khoa counts as
            // unlocked.
            Assert.True(login.CheckKhoaNgay("1/2091", new DateTime(2091, 1, 2, 10, 30, 0)));
            Assert.False(login.CheckKhoaNgay("1/2091", new DateTime(2091, 1, 5)));
            Assert.False(login.CheckKhoaThang("1/2091"));
            Assert.True(login.CheckKhoaThang("2/2091"));
            // Both ends of the period are inclusive; 26 Jan, the day after the end, is outside.
            Assert.True(login.CheckDungNgayThang("1/2091", new DateTime(2091, 1, 25)));
            Assert.True(login.CheckDungNgayThang("1/2091", new DateTime(2090, 12, 26)));
            Assert.False(login.CheckDungNgayThang("1/2091", new DateTime(2091, 1, 26)));
        }

        [Fact]
        public void QueueNumbersByMachineAndByCounterAreWrittenForTodayAndReadBack()
        {
            Db.Open();
            Db.Exec("delete from current.ordinal where phankhu in ('91', '92')");
            Db.Exec("delete from current.led where phankhu = '92'");
            RegHeThong reg = new RegHeThong();
            // Today is taken from the server clock so that it matches the date the queue methods
            // write.
            DateTime today = ((DateTime)reg.GetTimeSystem()).Date;

            Assert.True(reg.UpdateDocSo("STW1", "91", 1, 5));
            Assert.True(reg.UpdateDocSo("STW1", "91", 6, 10));
            Assert.True(reg.UpdateDocSo("STW2", "91", 11, 15));
            // The second write for STW1 replaces the first, leaving one row per machine for the
            // day.
            Assert.Equal(1L, Db.Value("select count(*) from current.ordinal where tenmayw = 'STW1'"));
            Assert.Equal("91", reg.GetPhanKhu("STW1"));
            // STW1's range is the latest one written, 6 to 10; GetSoMaxPhucVu gives the highest
            // end number in zone 91, 15 from STW2; a lookup for yesterday gives null.
            Assert.Equal(6m, Convert.ToDecimal(reg.GetTuSo("STW1", 91, today)));
            Assert.Equal(10m, Convert.ToDecimal(reg.GetDenSo("STW1", 91, today)));
            Assert.Equal(15m, Convert.ToDecimal(reg.GetSoMaxPhucVu("91", today)));
            Assert.Null(reg.GetTuSo("STW1", 91, today.AddDays(-1)));

            // by counter: the zone row never moves backwards; the LED row takes the latest numbers
            Assert.True(reg.UpdateDocSoTheoBan("92", 3, 1, 20));
            // Counter 3 first gets 1 to 20 and then 4 to 8.
            Assert.True(reg.UpdateDocSoTheoBan("92", 3, 4, 8));
            Assert.Equal(1L, Db.Value("select count(*) from current.ordinal where phankhu = '92'")); // one zone row a day
            // The zone's maximum stays 20 after the lower second write. GetSoMax reads 0 for zone
            // 92 after these counter-only writes.
            Assert.Equal(20m, Convert.ToDecimal(reg.GetSoMaxPhucVu("92", today)));
            Assert.Equal(0m, Convert.ToDecimal(reg.GetSoMax(92, today)));
            // One LED row remains, holding the later range 4 to 8.
            Assert.Equal(1L, Db.Value("select count(*) from current.led where phankhu = '92'"));
            Assert.Equal(4m, Convert.ToDecimal(reg.GetTuSoTheoBan(92, 3, today)));
            Assert.Equal(8m, Convert.ToDecimal(reg.GetDenSoTheoBan(92, 3, today)));
            Assert.NotNull(reg.GetTuSoDenSo(92, today));
            // GetPhanKhuMax matches the largest phankhu the database reports for the ordinal
            // table.
            Assert.Equal(Db.Value("select max(phankhu) from current.ordinal"), reg.GetPhanKhuMax());
        }

        [Fact]
        public void ComPortLedAndCountersOfTheDesk()
        {
            Db.Open();
            Db.Exec("delete from current.cauhinhmay where tenmay like 'SC%'");
            Db.Exec("delete from current.dmphankhu where phankhu in ('S1', 'S2')");
            // Machine SC1 has two workstations on different ports and desks; SC2 has an empty port
            // and a null bankham.
            Db.Exec("insert into current.cauhinhmay (tenmay, tenmayw, com, maphong, bankham) values ('SC1', 'W1', 'COM1', 'SCP', 1), ('SC1', 'W2', 'COM2', 'SCP', 2), ('SC2', 'W3', '', 'SCP', null)");
            Db.Exec("insert into current.dmphankhu (phankhu, led) values ('S1', 7), ('S2', null)");
            RegHeThong reg = new RegHeThong();
            // The port is looked up by machine and workstation together. After UpdateCom only W2
            // changes, W1 keeps COM1, and an unknown machine gives "".
            Assert.Equal("COM2", reg.GetCom("SC1", "W2"));
            Assert.True(reg.UpdateCom("SC1", "W2", "COM5"));
            Assert.Equal("COM5", reg.GetCom("SC1", "W2"));
            Assert.Equal("COM1", reg.GetCom("SC1", "W1"));
            Assert.Equal("", reg.GetCom("SC9", "W2"));
            Assert.Equal("7", reg.GetLed("S1"));
            // A zone whose led is null reads "0", while a zone with no row reads "".
            Assert.Equal("0", reg.GetLed("S2"));
            Assert.Equal("", reg.GetLed("S9"));
            // Room SCP gives 2 from the bankham values 1 and 2; the row with a null bankham does
            // not raise it. A room with no rows gives 0.
            Assert.Equal(2, reg.GetSoBan("SCP"));
            Assert.Equal(0, reg.GetSoBan("SCX"));
        }

        [Fact]
        public void StoredImageRoundTripsThroughTheLargeObject()
        {
            Db.Open();
            // The insttkham setting row is created only when missing, so reruns do not add a
            // second one.
            if (Convert.ToInt64(Db.Value("select count(*) from current.system where tents = 'insttkham'")) == 0)
                Db.Exec("insert into current.system (id, tents, giatri) values (88820, 'insttkham', '')");
            string src = Path.GetTempFileName(), dst = Path.GetTempFileName();
            // 3000 bytes of varied content; each value i*7 wraps when cast to byte.
            byte[] image = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(src, image);
            // a longer stale file at the target must not leave trailing bytes
            File.WriteAllBytes(dst, new byte[5000]);
            // SetFILE stores the source file's bytes. GetFILE then writes them to dst, and the
            // exact-bytes check proves the longer 5000-byte file there was replaced, not
            // overwritten in part.
            new HeThongAdapter().SetFILE(src);
            RegHeThong reg = new RegHeThong();
            reg.GetFILE(dst);
            Assert.Equal(image, File.ReadAllBytes(dst));
            // GetReport returns the same anh value that the insttkham row holds.
            Assert.Equal(Db.Value("select anh from current.system where tents = 'insttkham'").ToString(), reg.GetReport().ToString());
            File.Delete(src); File.Delete(dst);
        }

        [Fact]
        public void ContractUnitsTransfersIcdAndIssuingPlaceOrder()
        {
            Db.Open();
            Db.Exec("delete from current.dmdonvihd where madvhd = 'SU1'");
            Db.Exec("delete from datlichkham.lichsugiaodich where msbn like 'ST%'");
            Db.Exec("delete from current.dmicd where maicd in ('S01', 'S02')");
            Db.Exec("delete from current.dmnoicapcccd where id in (88801, 88802)");
            Db.Exec("insert into current.dmdonvihd (madvhd, tendvhd) values ('SU1', 'Cong ty S')");
            Db.Exec("insert into datlichkham.lichsugiaodich (lichsugiaodichid, msbn, noidung, sotien, loaigiaodich, trangthai) values " +
                "('g1', 'ST1', 'CK<br />phi&nbsp;kham', '100', 1, 0), ('g2', 'ST2', 'done', '1', 1, 1), ('g3', 'ST3', 'other', '1', 2, 0)");
            Db.Exec("insert into current.dmicd (maicd, tenviet, tenrieng, xoa) values ('S01', 'Cum', 'Flu', null), ('S02', 'Cu', 'Old', 1)");
            Db.Exec("insert into current.dmnoicapcccd (id, noicap, stt) values (88801, 'Cuc A', 1), (88802, 'Cuc B', 2)");

            RegHeThong reg = new RegHeThong();
            Assert.Contains(reg.GetDonViHd().Rows.Cast<DataRow>(), r => (string)r["madvhd"] == "SU1");
            var ck = reg.GetXacNhanChuyenKhoan().Rows.Cast<DataRow>().Where(r => ((string)r["msbn"]).StartsWith("ST")).ToList();
            Assert.Single(ck);
            // The "<br />" and "&nbsp;" markup is removed outright, with no space left in its
            // place.
            Assert.Equal("CKphikham", ck[0]["noidung"]);
            // The ICD lookup matches a lower-case code, and element 1 is tenviet; the deleted code
            // S02 gives null.
            Assert.Equal("Cum", reg.FindICD("s01")[1]);
            Assert.Null(reg.FindICD("S02"));

            // Moving swaps the two stt values: 88801 takes 2 and 88802 takes 1. The returned table
            // lists places in the new order.
            DataTable dt = reg.moveUpDownNoiCap("88801", 1, "88802", 2);
            Assert.Equal(2m, Convert.ToDecimal(Db.Value("select stt from current.dmnoicapcccd where id = 88801")));
            Assert.Equal(1m, Convert.ToDecimal(Db.Value("select stt from current.dmnoicapcccd where id = 88802")));
            var order = dt.Rows.Cast<DataRow>().Select(r => (string)r["noicap"]).Where(n => n.StartsWith("Cuc ")).ToArray();
            Assert.Equal(new[] { "Cuc B", "Cuc A" }, order);
        }
    }
}
