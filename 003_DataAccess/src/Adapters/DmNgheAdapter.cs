/*
 * Looks up ClsTableName.tbl_dmnghe rows by manghe through the inherited PgFunctions helpers, using
 * the shared LibraryApp.ClsConnection.conn connection.
 */
using System;
using System.Linq;

using System.Collections;
using DataAccess.Entities;
using Npgsql;
using System.Windows;


namespace DataAccess.Adapters
{
  public class DmNgheAdapter : PgFunctions, IEntity
  {   
      public DmNgheAdapter()
      {
          bsConn = LibraryApp.ClsConnection.conn;
      }

      /// <summary>
      /// Doubles each single quote so the value can sit inside a quoted SQL literal; null becomes
      /// an empty string.
      /// </summary>
      private static string SqlText(string value)
      {
          return (value ?? "").Replace("'", "''");
      }

      public string FindTenNghe(string pManghe)
      {
          object obj = Find("tennghe", ClsTableName.tbl_dmnghe, "manghe = '" + SqlText(pManghe) + "'");
          return obj != null ? obj.ToString() : "";
      }

      public ArrayList GetNghe(string pManghe)
      {
          return GetOneRow("select manghe, tennghe from " + ClsTableName.tbl_dmnghe, "manghe", pManghe);
      }
      
  }
}
