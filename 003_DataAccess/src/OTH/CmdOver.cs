using Npgsql;

namespace OTH.ClsPostgres
{
    /// <summary>
    /// Second connections beside the shared one: dinhkem is the attachments' own connection, on the
    /// same database as LibraryApp.ClsConnection.conn, made and opened on first use.
    /// </summary>
    public class CmdOver
    {
        public static CmdOver dinhkem = new CmdOver();
        private NpgsqlConnection conn;

        public NpgsqlConnection connOver
        {
            get
            {
                if (conn == null)
                {
                    conn = LibraryApp.ClsConnection.conn.CloneWith(LibraryApp.ClsConnection.conn.ConnectionString);
                    conn.Open();
                }
                return conn;
            }
        }
    }
}
