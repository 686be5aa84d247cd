using System;
using Npgsql;

namespace LibraryApp
{
    /// <summary>
    /// Settings of current.system, read by name.
    /// </summary>
    public static partial class ClsThamSo
    {
        /// <summary>
        /// The giatri of the setting, or "" when it is absent.
        /// </summary>
        public static string GetThamSo(string pTen)
        {
            NpgsqlCommand cmd = new NpgsqlCommand("select giatri from current.system where tents = :tents limit 1", ClsConnection.conn);
            cmd.Parameters.AddWithValue("tents", pTen);
            return cmd.ExecuteScalar()?.ToString() ?? "";
        }
    }
}
