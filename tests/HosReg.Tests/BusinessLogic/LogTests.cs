/*
 * Writes two log entries through RegNhatKy, in modules LGT and LGX, and reads back only the LGT
 * one through RegHeThong.GetNhatKy by module and day. The day comes from the database's clock via
 * GetTimeSystem, not the local clock, so it matches the stored time stamp.
 */
using System;
using System.Data;
using BusinessLogic;
using DataAccess.Entities;
using Xunit;

namespace HosReg.Tests.BusinessLogic
{
    public class LogTests
    {
        [Fact]
        public void InsertWritesAnEntryThatGetNhatKyReadsBackByModuleAndDay()
        {
            Db.Open();
            // Clears both modules so that exactly one LGT entry exists for the single-row check
            // below.
            Db.Exec("delete from current.nhatky where module in ('LGT', 'LGX')");
            RegNhatKy reg = new RegNhatKy();
            reg.nhatky = new NhatKy { Taikhoan = "lgt_user", Tenmay = "PC1", Module = "LGT", Tacvu = "NHAPVIEN", Noidung = "mabn LG1" };
            Assert.True(reg.Insert());
            // The second entry has no Tenmay or Tacvu. It must stay out of the LGT read, yet the
            // last line confirms it was still written.
            reg.nhatky = new NhatKy { Taikhoan = "lgt_user", Module = "LGX", Noidung = "other module" };
            Assert.True(reg.Insert());

            // the time stamp is the server's, whatever Ngaygio the entity held
            DateTime server = (DateTime)new RegHeThong().GetTimeSystem();
            DataTable dt = new RegHeThong().GetNhatKy(server.Date, server.Date, "LGT");
            Assert.Single(dt.Rows);
            Assert.Equal("lgt_user", dt.Rows[0]["taikhoan"]);
            Assert.Equal("NHAPVIEN", dt.Rows[0]["tacvu"]);
            Assert.Equal("mabn LG1", dt.Rows[0]["noidung"]);
            // Only the date part is compared, because the stored time differs from the clock read
            // above by the seconds in between.
            Assert.Equal(server.Date, ((DateTime)dt.Rows[0]["ngaygio"]).Date);
            // the bounds are whole days: yesterday alone finds nothing
            Assert.Empty(new RegHeThong().GetNhatKy(server.Date.AddDays(-1), server.Date.AddDays(-1), "LGT").Rows);
            // A count of 1 also shows that Insert wrote the second entity, not a leftover of the
            // first.
            Assert.Equal(1L, Db.Value("select count(*) from current.nhatky where module = 'LGX'"));
        }
    }
}
