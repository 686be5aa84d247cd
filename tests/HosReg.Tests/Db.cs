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

        public static object Value(string sql, params object[] values)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, Open());
            for (int i = 0; i < values.Length; i++)
                cmd.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
            return cmd.ExecuteScalar();
        }
    }
}
