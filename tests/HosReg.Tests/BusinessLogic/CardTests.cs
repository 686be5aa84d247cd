/*
 * Runs RegDmTheBHYT and RegDmChuCai against rows the tests insert into tables of the current
 * schema, then checks both the methods' results and what the tables hold afterwards. Each test
 * first deletes rows matching its own code prefixes, so it can be rerun on the same database.
 * Db.Open is called in the constructor, which xUnit runs before every test.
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
    /// Insurance cards and benefit codes: RegDmTheBHYT, RegDmChuCai. Codes start with "CD".
    /// </summary>
    public class CardTests
    {
        public CardTests() { Db.Open(); }

        /// <summary>
        /// Every card gets ngaybd 2020-01-01 and hospital CDBV1. ngaycuoi ranks rows that share a
        /// number, and khoa is what ktKhoaBHYT reads.
        /// </summary>
        private static void Card(string mabn, string mathe, DateTime ngaykt, int ngaycuoi, int khoa)
        {
            Db.Exec("insert into current.dmthebhyt (mabn, mathe, ngaybd, ngaykt, ngaycuoi, khoa, mabvdk) values (:p0, :p1, :p2, :p3, :p4, :p5, 'CDBV1')",
                mabn, mathe, new DateTime(2020, 1, 1), ngaykt, ngaycuoi, khoa);
        }

        [Fact]
        public void CardExistsElsewhere_Locked_ReadUpdateDelete()
        {
            // Rows are matched by patient or by number, so this also removes the CDN rows that the
            // inpatient test leaves behind.
            Db.Exec("delete from current.dmthebhyt where mabn like 'CD%' or mathe like 'CD%'");
            Db.Exec("delete from current.dmbenhvien where mabv = 'CDBV1'");
            // Gives getTTThe a hospital name to join to through mabvdk CDBV1.
            Db.Exec("insert into current.dmbenhvien (mabv, tenbv) values ('CDBV1', 'BV Mot')");
            DateTime future = DateTime.Today.AddYears(1);
            // CD1 holds a locked card that is still valid for a year; CD2's card ran out
            // yesterday.
            Card("CD1", "CD4790000000001", future, 1, 1);
            Card("CD2", "CD4790000000002", DateTime.Today.AddDays(-1), 1, 0);  // expired
            RegDmTheBHYT reg = new RegDmTheBHYT();

            // The number is given in lower case and still matches CD1's row, so matching is
            // expected to ignore case; the same holds for mabn on the next call.
            reg.thebhyt = new DmTheBHYT { Mabn = "CD9", Mathe = "cd4790000000001" };
            Assert.True(reg.ktExistBHYT());                   // held by another patient
            reg.thebhyt.Mabn = "cd1";
            Assert.False(reg.ktExistBHYT());                  // own card
            reg.thebhyt = new DmTheBHYT { Mabn = "CD9", Mathe = "CD4790000000002" };
            Assert.False(reg.ktExistBHYT());                  // expired cards may be reused
            // CD3's row has ngaycuoi 2, above the 1 on CD1's row, so CD3 becomes the latest holder
            // and CD1 now counts as "another patient" for its own number.
            Card("CD3", "CD4790000000001", future, 2, 0);     // a newer row of the same number
            reg.thebhyt = new DmTheBHYT { Mabn = "CD1", Mathe = "CD4790000000001" };
            Assert.True(reg.ktExistBHYT());                   // only the latest row counts

            // CD1's row has khoa 1 and reports locked; CD3's row of the same number has khoa 0 and
            // does not.
            Assert.True(reg.ktKhoaBHYT());
            reg.thebhyt.Mabn = "CD3";
            Assert.False(reg.ktKhoaBHYT());

            reg.thebhyt = new DmTheBHYT { Mabn = "CD1", Mathe = "CD4790000000001" };
            // An unknown number gives null, not an empty row.
            DataRow r = reg.getTTThe();
            Assert.Equal("BV Mot", r["tenbvdk"]);
            reg.thebhyt.Mathe = "CDXXX";
            Assert.Null(reg.getTTThe());

            // Updates CD3 with ngaykt one day later than CD1's row of the same number, so the two
            // values can be told apart.
            reg.thebhyt = new DmTheBHYT { Mabn = "CD3", Mathe = "CD4790000000001", Ngaybd = new DateTime(2024, 1, 1), Ngaykt = future.AddDays(1), Mabvdk = "CDBV1", Macc = "GD", Ngaycuoi = 3, Songay = 5, Namkt = "2024" };
            Assert.True(reg.Update());
            Assert.Equal(future.AddDays(1), Db.Value("select ngaykt from current.dmthebhyt where mabn = 'CD3'"));
            Assert.Equal(future, Db.Value("select ngaykt from current.dmthebhyt where mabn = 'CD1'")); // the other holder's row of the number stays
            // Mabn is still CD3, yet Delete removes CD2's row, leaving zero rows of that number;
            // the test therefore expects rows to be matched by number alone. Both rows of the
            // other number survive.
            reg.thebhyt.Mathe = "CD4790000000002";
            Assert.True(reg.Delete());
            Assert.Equal(0L, Convert.ToInt64(Db.Value("select count(*) from current.dmthebhyt where mathe = 'CD4790000000002'")));
            Assert.Equal(2L, Convert.ToInt64(Db.Value("select count(*) from current.dmthebhyt where mathe = 'CD4790000000001'")));
        }

        [Fact]
        public void InpatientCheck_SignatureReset_AndValidityChangeWithLog()
        {
            Db.Exec("delete from current.dmthebhyt where mabn like 'CDN%'");
            Db.Exec("delete from current.psdangky where mabn like 'CDN%'");
            Db.Exec("delete from current.bnnoitru where mabn like 'CDN%'");
            Db.Exec("delete from current.nhatky where noidung = 'CDN1 han dung'");
            Db.Exec("delete from current.dmdonvi where madv = 'CDK1'");
            Db.Exec("insert into current.dmdonvi (madv, tendv) values ('CDK1', 'Khoa Noi')");
            // CDN1 is registered and admitted in 2024 (ravien 0) to department CDK1, with a card
            // flagged chuaky 1 and a ngaykcb set.
            Db.Exec("insert into current.psdangky (mabn, makb, maba, ngaydk) values ('CDN1', 'CDKB1', 'CDBA1', now())");
            Db.Exec("insert into current.bnnoitru (mabn, maba, madv, ravien, namvien) values ('CDN1', 'CDBA1', 'CDK1', 0, 2024)");
            Db.Exec("insert into current.dmthebhyt (mabn, mathe, chuaky, ngaykcb) values ('CDN1', 'CDN4790000000001', 1, now())");
            RegDmTheBHYT reg = new RegDmTheBHYT();

            // Returns maba and the department name taken from dmdonvi. The result is null when the
            // year differs or once ravien is 1.
            Hashtable nt = reg.ktBNNoiNgoaiTru("CDN1", 2024);
            Assert.Equal("CDBA1", nt["maba"]);
            Assert.Equal("Khoa Noi", nt["tendv"]);
            Assert.Null(reg.ktBNNoiNgoaiTru("CDN1", 2023));
            Db.Exec("update current.bnnoitru set ravien = 1 where mabn = 'CDN1'");
            Assert.Null(reg.ktBNNoiNgoaiTru("CDN1", 2024));   // discharged

            // Both chuaky and ngaykcb are expected to become NULL rather than 0.
            Assert.True(reg.UpdateChuaKy("CDN1"));
            Assert.Equal(DBNull.Value, Db.Value("select chuaky from current.dmthebhyt where mabn = 'CDN1'"));
            Assert.Equal(DBNull.Value, Db.Value("select ngaykcb from current.dmthebhyt where mabn = 'CDN1'"));

            // noidung is the marker that the cleanup at the start deletes and the final count
            // looks for.
            Hashtable log = new Hashtable { { "taikhoan", "test" }, { "tenmay", "may1" }, { "module", "Register" }, { "tacvu", "Sua" }, { "noidung", "CDN1 han dung" } };
            // Writes the end date to the card, the start date to the inpatient row of CDBA1, and
            // exactly one nhatky row.
            Assert.True(reg.UpdateHanDung("CDN1", "CDBA1", new DateTime(2024, 1, 1), new DateTime(2024, 12, 31), log));
            Assert.Equal(new DateTime(2024, 12, 31), Db.Value("select ngaykt from current.dmthebhyt where mabn = 'CDN1'"));
            Assert.Equal(new DateTime(2024, 1, 1), Db.Value("select ngaybd from current.bnnoitru where mabn = 'CDN1' and maba = 'CDBA1'"));
            Assert.Equal(1L, Convert.ToInt64(Db.Value("select count(*) from current.nhatky where noidung = 'CDN1 han dung'")));
        }

        [Fact]
        public void BenefitCodes_ByNewOrOldCardAndBenefitLevel()
        {
            // 'C_' matches any two-letter code starting with C, limited to the test's madt CDT.
            Db.Exec("delete from current.dmchucai where macc like 'C_' and madt = 'CDT'");
            // Parameters go in the order macc, maql, moi, macdinh, uutien, ptthu, sotltt_ktc,
            // ptngansach, ngaygiahan; vanchuyen is always 1.
            string ins = "insert into current.dmchucai (macc, maql, madt, moi, macdinh, uutien, ptthu, vanchuyen, sotltt_ktc, ptngansach, ngaygiahan) values (:p0, :p1, 'CDT', :p2, :p3, :p4, :p5, 1, :p6, :p7, :p8)";
            // CA has rows at levels 1, 4 and 2 with moi 1, and level 4 is the default; CB has a
            // single row with moi 0.
            Db.Exec(ins, "CA", "1", 1, 0, 1, 100, 2, 0, new DateTime(2025, 6, 30));
            Db.Exec(ins, "CA", "4", 1, 1, 0, 80, 6, 20, DBNull.Value);
            Db.Exec(ins, "CA", "2", 1, 0, 0, 95, 2, 0, DBNull.Value);
            Db.Exec(ins, "CB", "3", 0, 0, 0, 80, 2, 0, DBNull.Value);
            RegDmChuCai reg = new RegDmChuCai();

            // With true only codes that have moi 1 rows are listed, so CB appears only with false.
            Assert.Contains("CA", reg.GetMaCC(true).ToArray());
            Assert.DoesNotContain("CB", reg.GetMaCC(true).ToArray());
            Assert.Contains("CB", reg.GetMaCC(false).ToArray());
            Assert.NotNull(reg.GetDMChuCai("CB", "CDT", false));
            Assert.Null(reg.GetDMChuCai("CB", "CDT", true));

            // With false the highest maql of 1, 4 and 2 is chosen. With true the macdinh row is
            // chosen, which is also 4 until the flag moves to level 2.
            Assert.Equal("4", reg.GetQuyenLoi("CA", "CDT", false)["maql"]); // the highest level
            Assert.Equal("4", reg.GetQuyenLoi("CA", "CDT", true)["maql"]);
            Db.Exec("update current.dmchucai set macdinh = 1 where macc = 'CA' and maql = '2' and madt = 'CDT'");
            Db.Exec("update current.dmchucai set macdinh = 0 where macc = 'CA' and maql = '4' and madt = 'CDT'");
            Assert.Equal("2", reg.GetQuyenLoi("CA", "CDT", true)["maql"]); // the default level

            // A level with no row gives "" rather than null.
            Assert.Equal("1", reg.GetUuTien("CA", "1"));
            Assert.Equal("", reg.GetUuTien("CA", "9"));
            Assert.Equal(80m, Convert.ToDecimal(reg.GetPTThu("CA", "4")));
            Assert.Equal(6m, Convert.ToDecimal(reg.GetSotltt("CA", "4")));
            Assert.Equal(20m, Convert.ToDecimal(reg.GetPTNganSach("CA", "4")));
            Assert.Equal(1m, Convert.ToDecimal(reg.GetVanChuyen("CA", "1")["vanchuyen"]));
            // Three empty cases differ here: a date when set, DBNull for CA level 4's NULL
            // ngaygiahan, and "" when no row exists.
            Assert.Equal(new DateTime(2025, 6, 30), Convert.ToDateTime(reg.GetNgayGiaHan("CA", "1")).Date);
            Assert.Equal(DBNull.Value, reg.GetNgayGiaHan("CA", "4"));
            Assert.Equal("", reg.GetNgayGiaHan("CA", "9"));
        }
    }
}
