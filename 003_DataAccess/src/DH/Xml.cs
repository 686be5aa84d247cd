using Npgsql;

namespace DH2
{
    public static class Xml
    {
        /// <summary>
        /// The capitation flag (dinhsuat) of a service in current.dmcls, 0 when it has none.
        /// </summary>
        public static double CheckDinhSuat(string pMacls, int pLoai)
        {
            NpgsqlCommand cmd = new NpgsqlCommand("select COALESCE(dinhsuat, 0) from current.dmcls where macls = :macls limit 1", LibraryApp.ClsConnection.conn);
            cmd.Parameters.AddWithValue("macls", pMacls);
            object o = cmd.ExecuteScalar();
            return o == null ? 0 : System.Convert.ToDouble(o);
        }
    }
}
