using Npgsql;

namespace LibraryApp
{
    /// <summary>
    /// The one shared connection: the start (or a test) opens it before any adapter is made.
    /// </summary>
    public static class ClsConnection
    {
        public static NpgsqlConnection conn;
    }
}
