using System;
using System.Data;
using System.Linq;
using BusinessLogic;
using Xunit;

namespace HosReg.Tests.BusinessLogic
{
    public class ReportTests
    {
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
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, gioitinh) values ('RP2001', 'Ngo', 'An', 1), ('RP2002', 'Ly', 'Binh', 0), ('RP2003', 'Vu', 'Cuc', 0)");
            // outpatient at risk, outpatient not at risk, inpatient admitted inside the period
            Db.Exec("insert into current.psdangky (mabn, makb, madv, ngaydk, thangkt, namkt, nguycotenga) values " +
                "('RP2001', 'K1', 'RPK', '2091-07-10 08:00', '7', '2091', 1), ('RP2002', 'K1', 'RPK', '2091-07-10 09:00', '7', '2091', 0)");
            Db.Exec("insert into current.bnnoitru (mabn, makb, maba, madvvv, madv, ngayvv, ngayrv, thangkt, namkt) values ('RP2003', 'K1', 'BA1', 'RPV', 'RPR', '2091-07-11', '2091-07-15', '7', '2091')");
            Db.Exec("insert into current.khambenh (mabn, makb, maba, xutritenga, namkt) values ('RP2001', 'K1', '', 'Nam nghi', '2091'), ('RP2002', 'K1', '', '', '2091'), ('RP2003', 'K1', 'BA1', 'Rao giuong', '2091')");
            Db.Exec("insert into current.pstenga (mabn, makb, maba, diem) values ('RP2001', 'K1', '', '4'), ('RP2002', 'K1', '', '1'), ('RP2003', 'K1', 'BA1', '6')");

            DataRow[] rows = new RegDmBenhNhan().GetThongKeNguyCoTeNga(new DateTime(2091, 7, 1), new DateTime(2091, 7, 31), "7", "2091", false)
                .Rows.Cast<DataRow>().Where(x => ((string)x["mabn"]).StartsWith("RP2")).OrderBy(x => x["mabn"]).ToArray();
            Assert.Equal(new[] { "RP2001", "RP2003" }, rows.Select(x => (string)x["mabn"]).ToArray());
            Assert.Equal("Nam", rows[0]["gioitinh"]);
            Assert.Equal("Khoa Kham", rows[0]["khoaxuatvien"]);
            Assert.Equal("Nam nghi", rows[0]["xutritenga"]);
            Assert.Equal("Khoa Noi", rows[1]["tendv"]);
            Assert.Equal("Khoa Ngoai", rows[1]["khoaxuatvien"]);
            Assert.Equal("11/07/2091 - 15/07/2091", rows[1]["ngaykcb"]);
            // by quarter the same two are found from the months alone
            Assert.Equal(2, new RegDmBenhNhan().GetThongKeNguyCoTeNga(new DateTime(2091, 7, 20), new DateTime(2091, 9, 1), "", "2091", true)
                .Rows.Cast<DataRow>().Count(x => ((string)x["mabn"]).StartsWith("RP2")));
        }
    }
}
