/*
 * Exercises the certificate-book registrars against the current.* tables. Two book kinds,
 * DMQuyenNO and DMQuyenNDT, are added, renamed through their old key, stopped and deleted.
 * Certificates drawn from those books are issued, changed, voided and issued again under a voided
 * number, and a third test covers medical declarations read singly and as a dated list. Each test
 * first deletes its own rows, picked out by codes starting with CB or CD, and then builds what it
 * needs, so it can be run again. Both registrars hold the book being worked on in a public field,
 * and calls that take no book argument are asserted against whatever that field holds at that
 * point, so the order of the assignments matters.
 */
using System;
using System.Data;
using System.Linq;
using BusinessLogic;
using DataAccess.Entities;
using Xunit;

namespace HosReg.Tests.BusinessLogic
{
    public class CertificateBookTests
    {
        /// <summary>
        /// Recreates the 'nghiom.sophieu' row of current.system under a fixed id with the given
        /// value, and each test sets the value its padded-number asserts are written against.
        /// Deleting first keeps a rerun from adding a second row with the same name.
        /// </summary>
        private static void SetWidth(string width)
        {
            Db.Exec("delete from current.system where tents = 'nghiom.sophieu'");
            Db.Exec("insert into current.system (id, tents, giatri) values (77701, 'nghiom.sophieu', :p0)", width);
        }

        [Fact]
        public void SickLeaveBookIsAddedChangedStoppedAndDeleted()
        {
            Db.Open();
            // The like pattern also clears CBN, the book the next test builds for itself.
            Db.Exec("delete from current.dmquyenno where kyhieu like 'CB%'");
            SetWidth("8");
            DMQuyenNO reg = new DMQuyenNO();
            // Key fields are given in lower case on purpose: the asserts below show they are
            // stored upper-cased, and QuyenNOExists matches case exactly.
            reg.dmquyenno = new DmQuyenNO { Kyhieu = "cba", Quyen = "q1", Tuso = "1", Denso = "50" };
            reg.LuuThem();
            Assert.True(reg.QuyenNOExists("Q1", "CBA"));
            Assert.False(reg.QuyenNOExists("q1", "cba"));
            // tong is the size of the 1 to 50 range, 50 numbers, and soluongton is one less, 49,
            // while the current number sits at the first of the range. kyhieu_quyen joins symbol
            // and book with an underscore.
            DataRow book = reg.GetQuyenNO().Rows.Cast<DataRow>().Single(r => (string)r["kyhieu"] == "CBA");
            Assert.Equal(50m, book["tong"]);
            Assert.Equal(49m, book["soluongton"]);
            Assert.Equal("CBA_Q1", book["kyhieu_quyen"]);
            // GetSoHienTai takes no key, so the book to read is set first; this object carries the
            // key only, not the range.
            reg.dmquyenno = new DmQuyenNO { Kyhieu = "CBA", Quyen = "Q1" };
            Assert.Equal("00000001", reg.GetSoHienTai());
            // KtSoPhieu returns true for 51, one past Denso, and false for 50, the last number
            // inside the range.
            Assert.True(reg.KtSoPhieu("Q1", "CBA", "51"));
            Assert.False(reg.KtSoPhieu("Q1", "CBA", "50"));

            // renamed through the old key, the current number kept
            reg.dmquyenno = new DmQuyenNO { Kyhieu = "CBB", Quyen = "Q2", Tuso = "1", Denso = "100", Kyhieu_old = "CBA", Quyen_old = "Q1" };
            // The same save widens the range to 100, as the denso read shows, and leaves sohientai
            // at "1".
            reg.LuuChinh();
            Assert.False(reg.QuyenNOExists("Q1", "CBA"));
            Assert.Equal("100", Db.Value("select denso from current.dmquyenno where kyhieu = 'CBB' and quyen = 'Q2'"));
            Assert.Equal("1", Db.Value("select sohientai from current.dmquyenno where kyhieu = 'CBB'"));

            // NgungSuDung and Xoa take no arguments and are checked against CBB/Q2, the book left
            // in reg.dmquyenno by the rename. Stopping only hides the book from GetQuyenNO;
            // QuyenNOExists still finds it.
            reg.NgungSuDung();
            Assert.DoesNotContain(reg.GetQuyenNO().Rows.Cast<DataRow>(), r => (string)r["kyhieu"] == "CBB");
            Assert.True(reg.QuyenNOExists("Q2", "CBB"));
            reg.Xoa();
            Assert.False(reg.QuyenNOExists("Q2", "CBB"));
            // Once the book row is gone, GetSoHienTai returns an empty string rather than a padded
            // number.
            Assert.Equal("", reg.GetSoHienTai());
        }

        /// <summary>
        /// Issues a sick-leave certificate for patient CB0001, visit KB1, in book CBN/Q1, spanning
        /// the given day and the two days after it. The certificate number is passed twice, as the
        /// eighth argument and as the last.
        /// </summary>
        private static void InsNO(DMQuyenNO reg, string sophieu, DateTime ngay)
        {
            reg.InsPhieuNghiOm(ngay, "CB0001", "KB1", "Q1", "CBN", "1", "2091", sophieu, "BV", "Cum", 3, ngay.Date, ngay.Date.AddDays(2),
                "TH1", 1990, "DV1", "PC1", "Cha", "Me", "BHXH1", "NV1", "DD1", "", "", sophieu);
        }

        [Fact]
        public void SickLeaveCertificateIsIssuedChangedVoidedAndReused()
        {
            Db.Open();
            // Removes the CBN book and all its certificates so that the number sequence starts
            // again from the book's first number.
            Db.Exec("delete from current.dmquyenno where kyhieu = 'CBN'");
            Db.Exec("delete from current.nghiom where kyhieu = 'CBN'");
            SetWidth("3");
            DMQuyenNO reg = new DMQuyenNO();
            // The book starts at 7, so 7 is what GetSoBLHienTai returns, unpadded, while nothing
            // has been issued.
            reg.dmquyenno = new DmQuyenNO { Kyhieu = "CBN", Quyen = "Q1", Tuso = "7", Denso = "200" };
            reg.LuuThem();
            // no certificate yet: the book's first number as stored
            Assert.Equal("7", reg.GetSoBLHienTai());

            DateTime ngay = new DateTime(2091, 1, 10, 9, 0, 0);
            InsNO(reg, "9", ngay);
            InsNO(reg, "10", ngay.AddHours(1));
            // After certificates 9 and 10 are issued an hour apart, sohientai holds 10, and the
            // next number is 10 + 1 = 11, shown padded as "000011".
            Assert.Equal("10", Db.Value("select sohientai from current.dmquyenno where kyhieu = 'CBN'"));
            Assert.Equal("000011", reg.GetSoBLHienTai());
            Assert.True(reg.SoPhieuExists("Q1", "CBN", "10"));
            Assert.False(reg.SoPhieuXoaExists("Q1", "CBN", "10"));
            // The default for unit DV1 is certificate 10, the later and higher of the two, and a
            // unit with no certificate gives null.
            Assert.Equal("10", reg.GetPhieuNghiOmDefault("DV1")["sophieu"]);
            Assert.Null(reg.GetPhieuNghiOmDefault("DVX"));

            // Voiding 9 keeps its row with xoa set, which is why the count below filters on xoa =
            // 0 and why 9 moves from SoPhieuExists to SoPhieuXoaExists. GetNgayLap then returns
            // the issue time of certificate 10, the one still in use.
            reg.DelPhieuNghiOm("CB0001", "KB1", "", "Q1", "CBN", "9");
            Assert.Equal(ngay.AddHours(1), reg.GetNgayLap("CB0001", "KB1"));
            // Changes certificate 10 in place. The reason and day count read back by patient and
            // visit are the new ones.
            reg.UpdPhieuNghiOm(ngay, "CB0001", "KB1", "Q1", "CBN", "1", "2091", "10", "BV", "Sot", 5, ngay.Date, ngay.Date.AddDays(4),
                "TH1", 1990, "DV1", "PC1", "Cha", "Me", "BHXH1", "NV1", "DD1", "", "");
            DataRow row = reg.GetPhieuNghiOm("CB0001", "KB1", "", "");
            Assert.Equal("Sot", row["lydo"]);
            Assert.Equal(5, row["songay"]);
            Assert.Equal(1L, Db.Value("select count(*) from current.nghiom where kyhieu = 'CBN' and xoa = 0"));
            Assert.True(reg.SoPhieuXoaExists("Q1", "CBN", "9"));
            Assert.False(reg.SoPhieuExists("Q1", "CBN", "9"));
            // a voided number is still counted for the next one
            Assert.Equal("000011", reg.GetSoBLHienTai());

            // Issues voided number 9 again, for another patient and visit. The call passes no
            // parent names, and the asserts show that the mother's name from the voided row
            // survives, ngayxoa is cleared and the new reason is stored.
            reg.SuDungLai("CB0002", "KB2", "Q1", "CBN", "2", "2091", "9", "BV", "Ho", 1, ngay.Date, ngay.Date, "TH2", 1991, "BHXH2", "NV2", "DD2", "", "");
            Assert.True(reg.SoPhieuExists("Q1", "CBN", "9"));
            Assert.Equal("Me", Db.Value("select hotenme from current.nghiom where kyhieu = 'CBN' and sophieu = '9'"));
            Assert.Equal("Ho", reg.GetPhieuNghiOm("CB0002", "KB2", "", "")["lydo"]);
            Assert.Null(Db.Value("select ngayxoa from current.nghiom where kyhieu = 'CBN' and sophieu = '9'") as DateTime?);
        }

        [Fact]
        public void MedicalDeclarationIsWrittenChangedReportedAndVoided()
        {
            // Seeds one patient, plus one district inside one province, so the list can build the
            // name, sex and address columns.
            Db.Open();
            Db.Exec("delete from current.khaibaoyte where mabn = 'CB0003'");
            Db.Exec("delete from current.dmbenhnhan where mabn = 'CB0003'");
            Db.Exec("delete from current.dmtinh where matinh = 'CBT'");
            Db.Exec("delete from current.dmhuyen where mahuyen = 'CBH'");
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, gioitinh) values ('CB0003', 'Nguyen Van', 'An', 1)");
            Db.Exec("insert into current.dmtinh (matinh, tentinh) values ('CBT', 'Tinh CB')");
            Db.Exec("insert into current.dmhuyen (mahuyen, tenhuyen, matinh) values ('CBH', 'Huyen CB', 'CBT')");
            DMQuyenNO reg = new DMQuyenNO();
            DateTime ngay = new DateTime(2091, 5, 15, 14, 0, 0);
            // The update differs from the insert in a single flag: the fourteenth argument goes
            // from 0 to 1.
            reg.InsPhieuKhaiBaoYTe("CB0003", "KB1", ngay, "5", "2091", 1, "CBT", "CBH", 0, "", "", "", 1, 0, 0, 0);
            reg.UpdPhieuKhaiBaoYTe("CB0003", "KB1", ngay, "5", "2091", 1, "CBT", "CBH", 0, "", "", "", 1, 1, 0, 0);
            Assert.Equal(1, reg.GetPhieuKhaiBaoYTe("CB0003", "KB1")["ho"]);

            // The list row joins holot and ten with a space, shows gioitinh 1 as "Nam", gives the
            // district and then the province separated by a comma, and writes each flag as "X"
            // when set and "" when not.
            DataRow r = reg.GetPhieuKhaiBaoYTe(ngay.Date, ngay.Date, false, false).Rows.Cast<DataRow>().Single(x => (string)x["mabn"] == "CB0003");
            Assert.Equal("Nguyen Van An", r["hoten"]);
            Assert.Equal("Nam", r["gioitinh"]);
            Assert.Equal("Huyen CB, Tinh CB", r["ngoaitinh"]);
            Assert.Equal("X", r["ho"]);
            Assert.Equal("", r["khotho"]);
            // by the hour the afternoon entry falls outside a morning range; by quarter only months count
            Assert.DoesNotContain(reg.GetPhieuKhaiBaoYTe(ngay.Date, ngay.Date.AddHours(12), false, true).Rows.Cast<DataRow>(), x => (string)x["mabn"] == "CB0003");
            Assert.Contains(reg.GetPhieuKhaiBaoYTe(new DateTime(2091, 4, 30), new DateTime(2091, 6, 1), true, false).Rows.Cast<DataRow>(), x => (string)x["mabn"] == "CB0003");

            // After the delete, neither the single read nor the day list returns the entry.
            reg.DelKhaiBaoYTe("CB0003", "KB1");
            Assert.Null(reg.GetPhieuKhaiBaoYTe("CB0003", "KB1"));
            Assert.DoesNotContain(reg.GetPhieuKhaiBaoYTe(ngay.Date, ngay.Date, false, false).Rows.Cast<DataRow>(), x => (string)x["mabn"] == "CB0003");
        }

        [Fact]
        public void PregnancyLeaveBookAndCertificateKeepTheWeekOfPregnancy()
        {
            // The same reset as in the NO tests, applied to the CD-prefixed pregnancy books and
            // their certificates.
            Db.Open();
            Db.Exec("delete from current.dmquyenndt where kyhieu like 'CD%'");
            Db.Exec("delete from current.nghiduongthai where kyhieu = 'CDA'");
            SetWidth("6");
            DMQuyenNDT reg = new DMQuyenNDT();
            // A range of 1 to 20 leaves 19 numbers remaining, and 21 lies past its end.
            reg.dmquyenndt = new DmQuyenNDT { Kyhieu = "cda", Quyen = "q1", Tuso = "1", Denso = "20" };
            reg.LuuThem();
            Assert.True(reg.QuyenNDTExists("Q1", "CDA"));
            Assert.Equal(19m, reg.GetQuyenNDT().Rows.Cast<DataRow>().Single(x => (string)x["kyhieu"] == "CDA")["soluongton"]);
            Assert.True(reg.KtSoPhieu("Q1", "CDA", "21"));
            // a new key: the row is found by the old one
            reg.dmquyenndt = new DmQuyenNDT { Kyhieu = "CDB", Quyen = "Q2", Tuso = "1", Denso = "20", Kyhieu_old = "CDA", Quyen_old = "Q1" };
            reg.LuuChinh();
            Assert.True(reg.QuyenNDTExists("Q2", "CDB"));
            Assert.False(reg.QuyenNDTExists("Q1", "CDA"));
            // Renaming back also widens the range to 30, so 21 now falls inside and KtSoPhieu
            // turns false. With no certificate issued yet, the next number is the stored first
            // number, "1".
            reg.dmquyenndt = new DmQuyenNDT { Kyhieu = "CDA", Quyen = "Q1", Tuso = "1", Denso = "30", Kyhieu_old = "CDB", Quyen_old = "Q2" };
            reg.LuuChinh();
            Assert.False(reg.KtSoPhieu("Q1", "CDA", "21"));
            Assert.Equal("1", reg.GetSoBLHienTai());

            DateTime ngay = new DateTime(2091, 2, 1, 8, 0, 0);
            // Certificate 4 is issued with a week of pregnancy of 12 as the last argument.
            // sohientai becomes 4, and the next number, 5, is padded to "000005".
            reg.InsPhieuNghiDt(ngay, "CD0001", "KB1", "Q1", "CDA", "2", "2091", "4", "BV", "Thai", 10, ngay.Date, ngay.Date.AddDays(9),
                "TH1", 1995, "DV1", "PC1", "BHXH1", "NV1", "DD1", "", "", 12);
            Assert.Equal("4", Db.Value("select sohientai from current.dmquyenndt where kyhieu = 'CDA'"));
            Assert.Equal("000005", reg.GetSoBLHienTai());
            Assert.Equal(12, reg.GetPhieuNghiDt("CD0001", "KB1", "", "")["tuanthai"]);
            // The update replaces tuanthai with 20 together with the new span.
            reg.UpdPhieuNghiDt(ngay, "CD0001", "KB1", "Q1", "CDA", "2", "2091", "4", "BV", "Thai", 14, ngay.Date, ngay.Date.AddDays(13),
                "TH1", 1995, "DV1", "PC1", "BHXH1", "NV1", "DD1", "", "", 20);
            Assert.Equal(20, reg.GetPhieuNghiDt("CD0001", "KB1", "", "")["tuanthai"]);
            Assert.Equal("4", reg.GetPhieuNghiDtDefault("")["sophieu"]);
            Assert.Equal(ngay, reg.GetNgayLap("CD0001", "KB1"));

            // After voiding, the single read returns null, and number 4 moves from the in-use
            // check to the voided one.
            reg.DelPhieuNghiDt("CD0001", "KB1", "", "Q1", "CDA", "4");
            Assert.Null(reg.GetPhieuNghiDt("CD0001", "KB1", "", ""));
            Assert.True(reg.SoPhieuXoaExists("Q1", "CDA", "4"));
            Assert.False(reg.SoPhieuExists("Q1", "CDA", "4"));
            // Issuing number 4 again stores the new week, 30, on the new patient's certificate.
            reg.SuDungLai("CD0002", "KB2", "Q1", "CDA", "2", "2091", "4", "BV", "Thai", 7, ngay.Date, ngay.Date, "TH2", 1996, "BHXH2", "NV2", "DD2", "", "", 30);
            Assert.True(reg.SoPhieuExists("Q1", "CDA", "4"));
            Assert.Equal(30, reg.GetPhieuNghiDt("CD0002", "KB2", "", "")["tuanthai"]);

            // Stopping and then deleting act on CDA/Q1, the book set by the last rename.
            reg.NgungSuDung();
            Assert.DoesNotContain(reg.GetQuyenNDT().Rows.Cast<DataRow>(), x => (string)x["kyhieu"] == "CDA");
            reg.Xoa();
            Assert.False(reg.QuyenNDTExists("Q1", "CDA"));
        }
    }
}
