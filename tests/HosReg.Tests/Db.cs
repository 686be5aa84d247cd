using System;
using Npgsql;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace HosReg.Tests
{
    /// <summary>
    /// Opens the shared connection on the test database (made by db/create.sh) as the program's
    /// start does, and runs SQL to make or read rows.
    /// </summary>
    public static class Db
    {
        public static NpgsqlConnection Open()
        {
            if (LibraryApp.ClsConnection.conn == null)
            {
                string cs = Environment.GetEnvironmentVariable("HOSREG_TEST_DB")
                    ?? "Host=127.0.0.1;Database=hosreg_test;Username=postgres;Password=postgres";
                LibraryApp.ClsConnection.conn = new NpgsqlConnection(cs);
                LibraryApp.ClsConnection.conn.Open();
            }
            return LibraryApp.ClsConnection.conn;
        }

        public static int Exec(string sql, params object[] values)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, Open());
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd.ExecuteNonQuery();
        }

        /// <summary>
        /// The statistics period row of pNgay's month ("m/yyyy", first to last day), unless there is one.
        /// </summary>
        public static void MonthRow(DateTime pNgay)
        {
            DateTime dau = new DateTime(pNgay.Year, pNgay.Month, 1);
            Exec("insert into current.thangkt (thang, ngaybd, ngaykt) select :p0, :p1, :p2 where not exists (select 1 from current.thangkt where thang = :p0)",
                pNgay.Month + "/" + pNgay.Year, dau, dau.AddMonths(1).AddDays(-1));
        }

        public static object Value(string sql, params object[] values)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, Open());
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd.ExecuteScalar();
        }
    }
}
