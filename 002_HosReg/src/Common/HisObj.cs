// Schema probe: whether a table of schema current has a column.
using Npgsql;

namespace Common
{
    public static class HisObj
    {
        public static bool CheckExistTableCollumn(string pTable, string pColumn)
        {
            NpgsqlCommand cmd = new NpgsqlCommand("select count(*) from information_schema.columns where table_schema = 'current' and table_name = :table and column_name = :column", LibraryApp.ClsConnection.conn);
            cmd.Parameters.AddWithValue("table", pTable);
            cmd.Parameters.AddWithValue("column", pColumn);
            // PostgreSQL returns count(*) as bigint, hence the cast to long. The check covers only
            // schema current, so a table of the same name in another schema gives false.
            return (long)cmd.ExecuteScalar() > 0;
        }
    }
}
