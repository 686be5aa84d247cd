/*
 * Checks the code catalogue readers against live tables. Each test first deletes every row
 * carrying its own test codes, then inserts fresh fixtures, so it can run again on the same
 * database. The assertions filter results down to those codes because the real catalogues share
 * the tables. The commune test changes the dmdiaphuong system setting and puts it back in a
 * finally block, because later code reads that value.
 */
using System.Collections;
using System.Data;
using System.Linq;
using BusinessLogic;
using DataAccess.Entities;
using Xunit;

namespace HosReg.Tests.BusinessLogic
{
    public class CatalogueTests
    {
        [Fact]
        public void CodeCataloguesFindNamesAndRowsAndGiveEmptyOrNullWhenMissing()
        {
            Db.Open();
            // Clearing the CT1 rows first lets the test run twice; without it the inserts below
            // would add a second CT1 row to each catalogue.
            Db.Exec("delete from current.dmdantoc where madt = 'CT1'");
            Db.Exec("delete from current.dmtongiao where matg = 'CT1'");
            Db.Exec("delete from current.dmnghe where manghe = 'CT1'");
            Db.Exec("delete from current.dmchucvu where macv = 'CT1'");
            Db.Exec("delete from current.dmnoigt where manoigt = 'CT1'");
            Db.Exec("insert into current.dmdantoc (madt, tendt) values ('CT1', 'Tay')");
            Db.Exec("insert into current.dmtongiao (matg, tentg) values ('CT1', 'Phat giao')");
            Db.Exec("insert into current.dmnghe (manghe, tennghe) values ('CT1', 'Nong dan')");
            Db.Exec("insert into current.dmchucvu (macv, tencv) values ('CT1', 'Giam doc')");
            Db.Exec("insert into current.dmnoigt (manoigt, noigt) values ('CT1', 'Tram y te')");

            Assert.Equal("Tay", new RegDmDanToc().FindTenDanToc("CT1"));
            // The code C'X holds a single quote. The test expects the plain empty result for a
            // missing code rather than an error.
            Assert.Equal("", new RegDmDanToc().FindTenDanToc("C'X"));
            // The array lookups return the selected columns by position, and index 1 holds the
            // name.
            Assert.Equal("Tay", new RegDmDanToc().GetDanToc("CT1")[1]);
            Assert.Contains(new RegDmDanToc().GetData().Rows.Cast<DataRow>(), r => (string)r["madt"] == "CT1");
            Assert.Equal("Phat giao", new RegDmTonGiao().FindTenTonGiao("CT1"));
            Assert.Equal("", new RegDmTonGiao().FindTenTonGiao("CTX"));
            Assert.Equal("Phat giao", new RegDmTonGiao().GetTonGiao("CT1")[1]);
            Assert.Equal("Nong dan", new RegDmNghe().FindTenNghe("CT1"));
            // For a missing code the Get... lookups give null, while the FindTen... lookups give
            // an empty string.
            Assert.Null(new RegDmNghe().GetNghe("CTX"));
            Assert.Equal("Giam doc", new RegDmChucVu().FindTenCV("CT1"));
            // A null code is expected to give the empty string, not an exception.
            Assert.Equal("", new RegDmChucVu().FindTenCV(null));
            Assert.Equal("Giam doc", new RegDmChucVu().GetChucVu("CT1")[1]);
            // GetNoiGT sits on the RegDmChucVu reader and returns a row keyed by column name
            // rather than a positional array.
            Assert.Equal("Tram y te", new RegDmChucVu().GetNoiGT("CT1")["noigt"]);
        }

        [Fact]
        public void CountriesSortByNameAndContractUnitsLeaveOutDeletedOrLockedOnes()
        {
            Db.Open();
            Db.Exec("delete from current.dmquocgia where maqg in ('CT1', 'CT2')");
            // The pattern removes any unit whose code starts with CT, not just the three below.
            // The combo assertion keeps every CT-prefixed code, so a leftover would break it.
            Db.Exec("delete from current.dmdonvihd where madvhd like 'CT%'");
            Db.Exec("delete from current.dmphonghd where madvhd = 'CT1'");
            // Code order would put Zambia (CT1) first. The expected Albania, Zambia order shows
            // the list is sorted by tenqg.
            Db.Exec("insert into current.dmquocgia (maqg, tenqg) values ('CT1', 'ZZ Zambia'), ('CT2', 'ZZ Albania')");
            // CT1 has xoa 0 and khoa null, CT2 has xoa 1, and CT3 has khoa true. Only CT1 is
            // expected in the combo, so a null khoa counts as not locked.
            Db.Exec("insert into current.dmdonvihd (madvhd, tendvhd, diachi, maxa, xoa, khoa) values ('CT1', 'Cong ty A', '1 Le Loi', 'CTX01', 0, null), ('CT2', 'Cong ty B', '', null, 1, false), ('CT3', 'Cong ty C', '', null, null, true)");
            Db.Exec("insert into current.dmphonghd (maphonghd, tenphonghd, madvhd) values ('CTP', 'Phong KT', 'CT1')");

            RegDmQuocGia reg = new RegDmQuocGia();
            var names = reg.GetQuocGia().Rows.Cast<DataRow>().Select(r => (string)r["tenqg"]).Where(n => n.StartsWith("ZZ")).ToList();
            Assert.Equal(new[] { "ZZ Albania", "ZZ Zambia" }, names);
            // Index 2 of the unit row is diachi ('1 Le Loi').
            Assert.Equal("1 Le Loi", reg.GetDonViHd("CT1")[2]);
            Assert.Equal("Cong ty A", reg.GetDonViHdH("CT1")["tendvhd"]);
            // The department is found by the unit code CT1, not by its own maphonghd CTP.
            Assert.Equal("Phong KT", reg.GetPhongBanHd("CT1")[1]);
            var combo = reg.GetDonViHdComBo().Rows.Cast<DataRow>().Select(r => (string)r["madvhd"]).Where(m => m.StartsWith("CT")).ToList();
            Assert.Equal(new[] { "CT1" }, combo);
            // The unit's address lookup lives on RegDmXa and returns the maxa stored on the unit
            // row.
            Assert.Equal("CTX01", new RegDmXa().GetDiaChiDvHd("CT1")["maxa"]);
        }

        [Fact]
        public void CommuneAbbreviationsFollowTheLevelSettingAndTheProvince()
        {
            Db.Open();
            // Gives null when no dmdiaphuong row exists. The finally block reinserts the setting
            // only in the other case.
            object old = Db.Value("select giatri from current.system where tents = 'dmdiaphuong'");
            // With the setting removed, GetVietTat builds the three-level list. CTX02, whose loai
            // is null, still appears in it.
            Db.Exec("delete from current.system where tents = 'dmdiaphuong'");
            Db.Exec("delete from current.dmxa4750 where maxa like 'CTX%'");
            Db.Exec("delete from current.dmtinh where matinh in ('C1', 'C2')");
            Db.Exec("delete from current.dmhuyen where mahuyen like 'CTH%'");
            Db.Exec("insert into current.dmtinh (matinh, tentinh) values ('C1', 'Tinh Mot'), ('C2', 'Tinh Hai')");
            // CTH2 is inserted before CTH1, so the expected CTH1, CTH2 order below comes from
            // sorting, not insertion.
            Db.Exec("insert into current.dmhuyen (mahuyen, tenhuyen, matinh) values ('CTH2', 'Huyen B', 'C1'), ('CTH1', 'Huyen A', 'C1'), ('CTH3', 'Huyen C', 'C2')");
            // three-level rows (loai 0) in two provinces, one two-level row (loai 1, no district)
            Db.Exec("insert into current.dmxa4750 (id, maxa, tenxa, mahuyen, tenhuyen, matinh, tentinh, viettat, loai) values " +
                "(9901, 'CTX01', 'Xa A', 'CTH1', 'Huyen A', 'C1', 'Tinh Mot', 'ctxa', 0), " +
                "(9902, 'CTX02', 'Xa B', 'CTH3', 'Huyen C', 'C2', 'Tinh Hai', 'ctxa', null), " +
                "(9903, 'CTX03', 'Xa C', '', '', 'C1', 'Tinh Mot', 'ctxc', 1)");
            try
            {
                RegDmXa reg = new RegDmXa();
                // With false, only province C1 counts. CTX02 (province C2) and CTX03 (loai 1) drop
                // out, leaving one entry shaped 'abbreviation: commune, district, province: code'.
                var inside = reg.GetVietTat("C1", false).Cast<string>().Where(s => s.Contains(": CTX0")).ToList();
                Assert.Equal(new[] { "ctxa: Xa A, Huyen A, Tinh Mot: CTX01" }, inside);
                // With true, the province filter is dropped and CTX02 from C2 joins. OrderBy keeps
                // the check independent of the order the rows come back in.
                var all = reg.GetVietTat("C1", true).Cast<string>().Where(s => s.Contains(": CTX0")).OrderBy(s => s).ToList();
                Assert.Equal(new[] { "ctxa: Xa A, Huyen A, Tinh Mot: CTX01", "ctxa: Xa B, Huyen C, Tinh Hai: CTX02" }, all);
                // the 2-level list: only loai 1 rows, the empty district left out
                Db.Exec("insert into current.system (id, tents, giatri) values (99901, 'dmdiaphuong', '1')");
                // With the setting now '1', CTX01 (loai 0) no longer appears even though it lies
                // in C1.
                var twoLevel = reg.GetVietTat("C1", false).Cast<string>().Where(s => s.Contains(": CTX0")).ToList();
                Assert.Equal(new[] { "ctxc: Xa C, Tinh Mot: CTX03" }, twoLevel);

                // by abbreviation: within the province, outside it when no province, or by code
                Assert.Equal("CTX01", reg.GetDiaPhuong("ctxa", "", "C1")["maxa"]);
                // The setting is still '1' here. An empty province searches every province and
                // finds CTX03 in C1.
                Assert.Equal("CTX03", reg.GetDiaPhuong("ctxc", "", "")["maxa"]);
                // The abbreviation ctxa matches both CTX01 and CTX02. The code argument picks
                // CTX02, even though it lies outside the given province C1.
                Assert.Equal("CTX02", reg.GetDiaPhuong("ctxa", "CTX02", "C1")["maxa"]);
                // The only ctxc commune is in C1, so asking within C2 finds nothing and returns
                // null.
                Assert.Null(reg.GetDiaPhuong("ctxc", "", "C2"));
                Assert.Equal("ctxc", reg.GetVietTat4750("CTX03")["viettat"]);

                Assert.Equal(new[] { "CTH1", "CTH2" }, reg.GetHuyen("C1").Rows.Cast<DataRow>().Select(r => (string)r["mahuyen"]).ToArray());
                // An empty province returns the districts of every province: the three CTH rows
                // across C1 and C2.
                Assert.Equal(3, reg.GetHuyen("").Rows.Cast<DataRow>().Count(r => ((string)r["mahuyen"]).StartsWith("CTH")));
                Assert.Contains(reg.GetTinh().Rows.Cast<DataRow>(), r => (string)r["matinh"] == "C2");
            }
            finally
            {
                // This runs even after a failed assertion. It deletes the test's '1' row and
                // reinserts the saved value with the same id, so the setting reads as before.
                Db.Exec("delete from current.system where tents = 'dmdiaphuong'");
                if (old != null)
                    Db.Exec("insert into current.system (id, tents, giatri) values (99901, 'dmdiaphuong', :p0)", old);
            }
        }

        [Fact]
        public void HospitalInsertAddsOnceAsNewAndInsuranceLookupSkipsDeleted()
        {
            Db.Open();
            Db.Exec("delete from current.dmbenhvien where mabv in ('CT001', 'CT002')");
            Db.Exec("delete from current.dmnoicapthe where manoicap = 'CT1'");
            // CT002 is stored as deleted (xoa 1). The plain lookup still finds it, while the
            // insurance lookup is expected to skip it.
            Db.Exec("insert into current.dmbenhvien (mabv, tenbv, matinh, xoa) values ('CT002', 'BV xoa', 'C1', 1)");
            Db.Exec("insert into current.dmnoicapthe (manoicap, tennoicap) values ('CT1', 'BHXH Tinh')");

            RegDmBenhVien reg = new RegDmBenhVien();
            reg.dmbenhvien = new DmBenhVien("CT001") { Tenbv = "BV Moi" };
            // The first Insert adds CT001. The second Insert with the same code still reports true
            // but neither adds a row nor overwrites the name: the count stays 1 and the name stays
            // 'BV Moi'.
            Assert.True(reg.Insert());
            reg.dmbenhvien = new DmBenhVien("CT001") { Tenbv = "BV Lan hai" };
            Assert.True(reg.Insert());
            Assert.Equal(1L, Db.Value("select count(*) from current.dmbenhvien where mabv = 'CT001'"));
            Assert.Equal("BV Moi", reg.GetBenhVien("CT001")[1]);
            // A hospital added through Insert is expected to carry xoa 2.
            Assert.Equal(2m, System.Convert.ToDecimal(Db.Value("select xoa from current.dmbenhvien where mabv = 'CT001'")));
            Hashtable bh = reg.GetBenhVienBH("CT001");
            // tuyencmkt was never set on the entity, yet it is expected to read back as 0.
            Assert.Equal(0, System.Convert.ToInt32(bh["tuyencmkt"]));
            Assert.Null(reg.GetBenhVienBH("CT002"));
            Assert.NotNull(reg.GetBenhVien("CT002"));
            Assert.Equal("BHXH Tinh", reg.GetNoiCapThe("CT1")[1]);
        }

        [Fact]
        public void PatientCategoriesReadLiveOnesAndUpdateTheirFees()
        {
            Db.Open();
            // C1 is live (xoa 0), C2 has xoa null, and C3 is deleted (xoa 1). The reads below
            // treat null like 0 and skip C3.
            Db.Exec("delete from current.dmdoituong where madt in ('C1', 'C2', 'C3')");
            Db.Exec("delete from current.dmxa where maxa = 'CTX09'");
            // CTX09 is removed from dmxa and inserted only into dmxa4750, so GetXa can find it
            // only through the fallback.
            Db.Exec("delete from current.dmxa4750 where maxa = 'CTX09'");
            Db.Exec("insert into current.dmdoituong (madt, tendt, tienck, tienckdv, bhyt, cothe, macls, xoa) values " +
                "('C1', 'BHYT', 10, 20, 1, 1, 'K1', 0), ('C2', 'KSK', 0, 0, 4, 0, 'K2', null), ('C3', 'Cu', 0, 0, 4, 0, '', 1)");
            Db.Exec("insert into current.dmxa4750 (id, maxa, tenxa) values (9909, 'CTX09', 'Xa moi')");

            RegDmDoiTuong reg = new RegDmDoiTuong();
            Assert.Equal("BHYT", reg.GetDoiTuong("C1")["tendt"]);
            Assert.Null(reg.GetDoiTuong("C3"));
            // GetDoiTuongKSK finds C2 but not C1, although both are live. C1 differs from C2 in
            // bhyt, cothe and both fees.
            Assert.Null(reg.GetDoiTuongKSK("C1"));
            Assert.Equal("KSK", reg.GetDoiTuongKSK("C2")["tendt"]);
            Assert.Null(reg.GetDoiTuongKSK("C3"));
            // the commune lookup falls back to the 4750 catalogue
            Assert.Equal("Xa moi", reg.GetXa("CTX09")["tenxa"]);

            DataTable dt = reg.GetDoiTuong();
            DataRow row = dt.Rows.Cast<DataRow>().Single(r => (string)r["madt"] == "C1");
            row["tienck"] = 15; row["macls"] = "K9"; row["tienckdv"] = 25;
            // Clone copies only the schema. ImportRow then copies the edited C1 row together with
            // its Modified state, so Update gets a one-row table holding that change.
            dt = dt.Clone(); dt.ImportRow(row);
            Assert.True(reg.Update(dt));
            Assert.Equal(15m, System.Convert.ToDecimal(Db.Value("select tienck from current.dmdoituong where madt = 'C1'")));
            Assert.Equal("K9", Db.Value("select macls from current.dmdoituong where madt = 'C1'"));
            // C2 was not in the table passed to Update, so its name is unchanged.
            Assert.Equal("KSK", Db.Value("select tendt from current.dmdoituong where madt = 'C2'"));
        }
    }
}
