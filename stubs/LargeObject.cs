// Stand-in for the old Npgsql large-object API (NpgsqlTypes.LargeObjectManager / LargeObject)
// that HeThongAdapter was written against; it hands on to Npgsql 4's NpgsqlLargeObjectManager.
using Npgsql;

namespace NpgsqlTypes
{
    public class LargeObjectManager
    {
        public const int READWRITE = 0x00060000;
        private readonly NpgsqlLargeObjectManager manager;

        public LargeObjectManager(NpgsqlConnection conn)
        {
            manager = new NpgsqlLargeObjectManager(conn);
        }

        public int Create(int mode)
        {
            return (int)manager.Create();
        }

        /// <summary>
        /// Create and Open both ignore mode, and the object is always opened read-write; the old
        /// Npgsql API passed mode on to the server.
        /// </summary>
        public LargeObject Open(int oid, int mode)
        {
            return new LargeObject(manager.OpenReadWrite((uint)oid));
        }
    }

    public class LargeObject
    {
        private readonly NpgsqlLargeObjectStream stream;

        internal LargeObject(NpgsqlLargeObjectStream stream)
        {
            this.stream = stream;
        }

        public void Write(byte[] buf)
        {
            stream.Write(buf, 0, buf.Length);
        }

        public byte[] Read(int len)
        {
            var buf = new byte[len];
            int n = 0, r;
            while (n < len && (r = stream.Read(buf, n, len - n)) > 0) n += r;
            return buf;
        }

        public int Size()
        {
            return (int)stream.Length;
        }

        public void Close()
        {
            stream.Close();
        }
    }
}
