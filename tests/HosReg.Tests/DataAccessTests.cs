using System;
using System.Collections;
using DataAccess.Adapters;
using Xunit;

namespace HosReg.Tests
{
    public class DataAccessTests
    {
        [Fact]
        public void CatalogueLookupReadsTheRowItInserted()
        {
            Db.Exec("delete from current.dmdantoc where madt = 'T1'");
            Db.Exec("insert into current.dmdantoc (madt, tendt) values ('T1', 'Kinh')");
            ArrayList row = new DmDanTocAdapter().GetDanToc("T1");
            Assert.Equal("Kinh", row[1].ToString().Trim());
            Assert.Null(new DmDanTocAdapter().GetDanToc("none"));
        }
    }
}
