/*
 * Each read runs through the private four-argument Select, which executes the text on bsConn,
 * inside a transaction when one is given, and fills a DataTable. The public readers reduce that
 * table to a first row as a list or Hashtable, one cell, one column, a two-column map or a named
 * DataSet. Writes build insert, update or delete text from the field names and bind values as :p0,
 * :p1 and so on through Bind. Table, column, where and order arguments are pasted into the SQL
 * text as given. bsConn must be assigned before any call, because the constructor sets nothing.
 */
using System;
using System.Collections;
using System.Data;
using Npgsql;
using NpgsqlTypes;

namespace DataAccess
{
    /// <summary>
    /// Marker for the entities and catalogue adapters handed to the adapters' write methods.
    /// </summary>
    public interface IEntity
    {
    }

    /// <summary>
    /// Base of the adapters: reads rows and values, and writes rows by field lists, on bsConn.
    /// Values are always bound as parameters, in the order of the field list.
    /// </summary>
    public class PgFunctions
    {
        public NpgsqlConnection bsConn;
        public string TableName;
        public string[] arrField;
        public NpgsqlDbType[] arrType;

        public PgFunctions()
        {
        }

        /// <summary>
        /// keyField only decides whether :pkey is bound, so the text must already contain :pkey. A
        /// null keyValue binds DBNull, and because col = NULL is never true in SQL, that lookup
        /// returns no row.
        /// </summary>
        private DataTable Select(string sql, NpgsqlTransaction trans, string keyField, string keyValue)
        {
            NpgsqlCommand cmd = new NpgsqlCommand(sql, bsConn, trans);
            if (keyField != null)
                cmd.Parameters.AddWithValue("pkey", (object)keyValue ?? DBNull.Value);
            DataTable dt = new DataTable();
            new NpgsqlDataAdapter(cmd).Fill(dt);
            return dt;
        }

        /// <summary>
        /// orderBy is appended with no space added, so it must start with one. Example: "select *
        /// from t", key mabn = "001" and extraWhere "tam = true" give "select * from t where mabn =
        /// :pkey and tam = true".
        /// </summary>
        private DataTable Select(string sql, string keyField, string keyValue, string extraWhere, string orderBy)
        {
            sql += " where " + keyField + " = :pkey";
            if (!string.IsNullOrEmpty(extraWhere))
                sql += " and " + extraWhere;
            return Select(sql + orderBy, null, keyField, keyValue);
        }

        private static ArrayList ToList(DataTable dt)
        {
            // Only the first row counts; no row gives null rather than an empty list, and SQL
            // nulls stay DBNull.Value.
            return dt.Rows.Count == 0 ? null : new ArrayList(dt.Rows[0].ItemArray);
        }

        private static Hashtable ToHash(DataTable dt)
        {
            if (dt.Rows.Count == 0)
                return null;
            Hashtable h = new Hashtable();
            foreach (DataColumn c in dt.Columns)
                h[c.ColumnName] = dt.Rows[0][c];
            return h;
        }

        public ArrayList GetOneRow(string sql)
        {
            return ToList(Select(sql, null, null, null));
        }

        public ArrayList GetOneRow(string sql, string keyField, string keyValue)
        {
            return GetOneRow(sql, keyField, keyValue, null);
        }

        public ArrayList GetOneRow(string sql, string keyField, string keyValue, string extraWhere)
        {
            // No order is added here, so when several rows match, the database decides which one
            // comes first.
            return ToList(Select(sql, keyField, keyValue, extraWhere, ""));
        }

        public Hashtable GetOneRowH(string sql)
        {
            return GetOneRowH(sql, (NpgsqlTransaction)null);
        }

        public Hashtable GetOneRowH(string sql, NpgsqlTransaction trans)
        {
            return ToHash(Select(sql, trans, null, null));
        }

        public Hashtable GetOneRowH(string sql, string keyField, string keyValue)
        {
            return GetOneRowH(sql, keyField, keyValue, null, "");
        }

        public Hashtable GetOneRowH(string sql, string keyField, string keyValue, string extraWhere)
        {
            return GetOneRowH(sql, keyField, keyValue, extraWhere, "");
        }

        public Hashtable GetOneRowH(string sql, string keyField, string keyValue, string extraWhere, string orderBy)
        {
            return ToHash(Select(sql, keyField, keyValue, extraWhere, orderBy));
        }

        public object GetOneValue(string sql, string column)
        {
            return GetOneValue(sql, column, null);
        }

        public object GetOneValue(string sql, string column, NpgsqlTransaction trans)
        {
            DataTable dt = Select(sql, trans, null, null);
            // null means no row, and DBNull.Value means a row whose cell is null; a column name
            // that is not in the result throws ArgumentException.
            return dt.Rows.Count == 0 ? null : dt.Rows[0][column];
        }

        public ArrayList GetMultValues(string sql, string column)
        {
            ArrayList arr = new ArrayList();
            foreach (DataRow r in Select(sql, null, null, null).Rows)
                arr.Add(r[column]);
            return arr;
        }

        public Hashtable GetColToH(string sql)
        {
            Hashtable h = new Hashtable();
            foreach (DataRow r in Select(sql, null, null, null).Rows)
                h[r[0].ToString()] = r[1];
            return h;
        }

        public DataSet GetTable(string tableName, string sql)
        {
            DataSet ds = new DataSet();
            DataTable dt = Select(sql, null, null, null);
            dt.TableName = tableName;
            ds.Tables.Add(dt);
            return ds;
        }

        public object Find(string column, string table, string where)
        {
            DataTable dt = Select("select " + column + " from " + table + " where " + where, null, null, null);
            return dt.Rows.Count == 0 ? null : dt.Rows[0][0];
        }

        public double PgMax(string column, string table)
        {
            return PgMax(column, table, "");
        }

        public double PgMax(string column, string table, string where)
        {
            // An empty where becomes true so the text stays valid. Example: PgMax("stt", "t") runs
            // "select max(stt) from t where true"; on an empty table max gives one NULL row, which
            // returns 0.
            object o = Find("max(" + column + ")", table, string.IsNullOrEmpty(where) ? "true" : where);
            return o == null || o == DBNull.Value ? 0 : Convert.ToDouble(o);
        }

        private static void Bind(NpgsqlCommand cmd, int i, NpgsqlDbType[] types, object value)
        {
            // The name p + i matches the :p + i placeholders the writers put in the text. Where
            // types is null or shorter than the values, Npgsql infers the type from the value.
            NpgsqlParameter p = cmd.Parameters.AddWithValue("p" + i, value ?? DBNull.Value);
            if (types != null && i < types.Length)
                p.NpgsqlDbType = types[i];
            // The code hands ints and decimals under Double types (dathu 0, a numeric column's value); the old driver took them, Npgsql 4 needs a double.
            if (p.NpgsqlDbType == NpgsqlDbType.Double && (value is int || value is decimal))
                p.Value = Convert.ToDouble(value);
        }

        public int PgInsert(string table, string[] fields, object[] values, NpgsqlTransaction trans)
        {
            return PgInsert(table, fields, null, values, trans);
        }

        public int PgInsert(string table, string[] fields, NpgsqlDbType[] types, object[] values, NpgsqlTransaction trans)
        {
            NpgsqlCommand cmd = new NpgsqlCommand("", bsConn, trans);
            string[] names = new string[fields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                names[i] = ":p" + i;
                Bind(cmd, i, types, values[i]);
            }
            // fields and values pair by index, so values needs at least as many entries as fields.
            // Example: fields {mabn, tam} give "insert into t (mabn, tam) values (:p0, :p1)". The
            // method returns the number of affected rows.
            cmd.CommandText = "insert into " + table + " (" + string.Join(", ", fields) + ") values (" + string.Join(", ", names) + ")";
            return cmd.ExecuteNonQuery();
        }

        public int PgUpdate(string table, string[] keyFields, string[] fields, object[] values, NpgsqlTransaction trans)
        {
            return PgUpdate(table, keyFields, fields, null, values, trans);
        }

        public int PgUpdate(string table, string[] keyFields, string[] fields, NpgsqlDbType[] types, object[] values)
        {
            return PgUpdate(table, keyFields, fields, types, values, null);
        }

        public int PgUpdate(string table, string[] keyFields, string[] fields, NpgsqlDbType[] types, object[] values, NpgsqlTransaction trans)
        {
            NpgsqlCommand cmd = new NpgsqlCommand("", bsConn, trans);
            string[] sets = new string[fields.Length];
            string[] keys = new string[keyFields.Length];
            for (int i = 0; i < fields.Length; i++)
            {
                sets[i] = fields[i] + " = :p" + i;
                Bind(cmd, i, types, values[i]);
            }
            for (int k = 0; k < keyFields.Length; k++)
                keys[k] = keyFields[k] + " = :p" + Array.IndexOf(fields, keyFields[k]);
            cmd.CommandText = "update " + table + " set " + string.Join(", ", sets) + " where " + string.Join(" and ", keys);
            return cmd.ExecuteNonQuery();
        }

        public int PgDelete(string table, string keyField, object keyValue, NpgsqlTransaction trans)
        {
            return PgDelete(table, new string[] { keyField }, new object[] { keyValue }, trans);
        }

        public int PgDelete(string table, string[] keyFields, object[] keyValues, NpgsqlTransaction trans)
        {
            NpgsqlCommand cmd = new NpgsqlCommand("", bsConn, trans);
            string[] keys = new string[keyFields.Length];
            for (int k = 0; k < keyFields.Length; k++)
            {
                keys[k] = keyFields[k] + " = :p" + k;
                // No types are given, so each key's type is inferred from its value. An empty
                // keyFields leaves the text ending in "where ", which the database rejects.
                Bind(cmd, k, null, keyValues[k]);
            }
            cmd.CommandText = "delete from " + table + " where " + string.Join(" and ", keys);
            return cmd.ExecuteNonQuery();
        }
    }
}
