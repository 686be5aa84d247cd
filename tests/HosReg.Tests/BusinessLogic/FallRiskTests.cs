/*
 * Checks the fall-risk handling of RegPsTeNga. UpdXuTriTeNga stores an assessment for a patient
 * visit and writes the handling text onto the matching exam row. GetXuTriTeNga reads both back
 * together with the patient's name, the departments and, for an inpatient, the admission date. The
 * outpatient test finds the exam by room with an empty record code, and the inpatient test finds
 * it by record code with an empty room. Each test deletes and reseeds its FR-coded rows first.
 */
using System;
using System.Collections;
using BusinessLogic;
using Xunit;

namespace HosReg.Tests.BusinessLogic
{
    public class FallRiskTests
    {
        /// <summary>
        /// Builds the assessment fields passed to UpdXuTriTeNga. Only the type and the score vary
        /// between calls, so a later read shows which save it reflects.
        /// </summary>
        private static Hashtable TeNga(string loai, string diem)
        {
            return new Hashtable { { "loaitenga", loai }, { "nguycocao", "1" }, { "capcuunang", "0" }, { "chidinhchamsoc", "" }, { "tsdiung", "" }, { "nhiem", "" },
                { "khongnguoinha", "" }, { "khuyentat", "" }, { "uutienhotro", "" }, { "ycdichvu", "" }, { "nguycotrungbinh", "0" }, { "diem", diem }, { "thuocdiung", "" } };
        }

        [Fact]
        public void OutpatientHandlingIsSavedOnTheExamAndTheAssessmentReplaced()
        {
            Db.Open();
            Db.Exec("delete from current.pstenga where mabn = 'FR0001'");
            Db.Exec("delete from current.khambenh where mabn = 'FR0001'");
            Db.Exec("delete from current.psdangky where mabn = 'FR0001'");
            Db.Exec("delete from current.dmbenhnhan where mabn = 'FR0001'");
            Db.Exec("delete from current.dmphong where maphong = 'FRP'");
            Db.Exec("delete from current.dmdonvi where madv = 'FRD'");
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten, ngaysinh) values ('FR0001', 'Tran', 'Binh', '1950-03-04')");
            Db.Exec("insert into current.dmdonvi (madv, tendv) values ('FRD', 'Khoa Kham')");
            Db.Exec("insert into current.dmphong (maphong, madv) values ('FRP', 'FRD')");
            Db.Exec("insert into current.psdangky (mabn, makb, maphong, maphong_inphieu, ngaydk) values ('FR0001', 'KB1', 'FRP', 'FRP', '2091-03-01 08:00')");
            // Two exams on the same visit, in rooms FRP and FRX, let the test show that only the
            // named room's exam receives the handling text.
            Db.Exec("insert into current.khambenh (mabn, makb, maphong, maba) values ('FR0001', 'KB1', 'FRP', null), ('FR0001', 'KB1', 'FRX', null)");

            RegPsTeNga reg = new RegPsTeNga();
            Assert.Null(reg.GetXuTriTeNga("FR0001", "KB1", "", "FRP"));
            // Saving twice leaves a single pstenga row that holds the second save's type "2" and
            // score "5"; the exam's handling text is also the second save's.
            Assert.True(reg.UpdXuTriTeNga("FR0001", "KB1", "", "FRP", "Nam nghi", "Co nguoi nha", TeNga("1", "3")));
            Assert.True(reg.UpdXuTriTeNga("FR0001", "KB1", "", "FRP", "Theo doi", "", TeNga("2", "5")));
            Assert.Equal(1L, Db.Value("select count(*) from current.pstenga where mabn = 'FR0001'"));
            Assert.Null(Db.Value("select xutritenga from current.khambenh where mabn = 'FR0001' and maphong = 'FRX'") as string);

            Hashtable h = reg.GetXuTriTeNga("FR0001", "KB1", "", "FRP");
            Assert.Equal("Tran", h["holot"]);
            Assert.Equal("Theo doi", h["xutritenga"]);
            Assert.Equal("2", h["loai"]);
            Assert.Equal("5", h["diem"]);
            // For an outpatient, both department columns come from the unit of the exam room: FRP
            // belongs to FRD.
            Assert.Equal("Khoa Kham", h["khoavv"]);
            Assert.Equal("Khoa Kham", h["khoarv"]);
            // another room's exam is not this handling
            Assert.Null(reg.GetXuTriTeNga("FR0001", "KB1", "", "FRZ"));
        }

        [Fact]
        public void InpatientAssessmentIsReadWithTheRecordsDepartmentsAndDates()
        {
            Db.Open();
            Db.Exec("delete from current.pstenga where mabn = 'FR0002'");
            Db.Exec("delete from current.khambenh where mabn = 'FR0002'");
            Db.Exec("delete from current.psdangky where mabn = 'FR0002'");
            Db.Exec("delete from current.bnnoitru where mabn = 'FR0002'");
            Db.Exec("delete from current.dmbenhnhan where mabn = 'FR0002'");
            Db.Exec("delete from current.dmdonvi where madv in ('FRV', 'FRR')");
            Db.Exec("insert into current.dmbenhnhan (mabn, holot, ten) values ('FR0002', 'Le', 'Cuc')");
            Db.Exec("insert into current.dmdonvi (madv, tendv) values ('FRV', 'Khoa Noi'), ('FRR', 'Khoa Ngoai')");
            Db.Exec("insert into current.psdangky (mabn, makb, maba) values ('FR0002', 'KB1', 'BA1')");
            // madvvv and madv name different units so that khoavv and khoarv can be told apart:
            // FRV is the admission unit and FRR the current one.
            Db.Exec("insert into current.bnnoitru (mabn, makb, maba, madvvv, madv, ngayvv) values ('FR0002', 'KB1', 'BA1', 'FRV', 'FRR', '2091-03-02')");
            Db.Exec("insert into current.khambenh (mabn, makb, maphong, maba) values ('FR0002', 'KB1', 'FRP', 'BA1')");

            RegPsTeNga reg = new RegPsTeNga();
            Assert.True(reg.UpdXuTriTeNga("FR0002", "KB1", "BA1", "FRP", "x", "y", TeNga("3", "7")));
            // The assessment is read by record BA1 with no room given; a record code with no data,
            // BA2, returns null.
            Hashtable h = reg.GetXuTriTeNga("FR0002", "KB1", "BA1", "");
            Assert.Equal("7", h["diem"]);
            Assert.Equal("x", h["xutritenga"]);
            Assert.Equal("Khoa Noi", h["khoavv"]);
            Assert.Equal("Khoa Ngoai", h["khoarv"]);
            Assert.Equal(new DateTime(2091, 3, 2), h["ngayvv"]);
            Assert.Null(reg.GetXuTriTeNga("FR0002", "KB1", "BA2", ""));
        }
    }
}
