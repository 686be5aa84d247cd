/*
 * Builds and runs one grouped report over service-order rows (alias cd), joined to the service
 * catalog, patient category, service type and unit tables, and returns the rows as a DataTable
 * named "chidinhcls". Two choices pick one of four SQL variants: whether a room code is given,
 * which adds a room join and filter, and whether pBcQui selects accounting-month and year
 * filtering or visit-date and month filtering. The optional filters for pDaThu, pDichVu and
 * pThongKe are appended the same way in every variant. The class fields dt, cmd and da are
 * reassigned on each call and the query runs on the shared connection bsConn.
 */
using System;
using System.Data;
using DataAccess;
using DataAccess.Adapters;
using LibraryApp;
using Npgsql;

namespace DataAccess.Adapters
{
	/// <summary>
	/// CSDL Bệnh nhân
	/// </summary>
	public partial class DmBenhNhanAdapter : PgFunctions
	{

		/// <summary>
		/// pThangKT is bound to namkt when pBcQui is true and to thangkt otherwise, so the caller
		/// must pass a year value in the first mode and a month value in the second.
		/// </summary>
		public DataTable GetChiDinhCLS(DateTime pTuNgay, DateTime pDenNgay, string pMaPhong, string pThangKT, Boolean pBcQui, Boolean pDaThu, Boolean pDichVu, string pThongKe)
		{
			// A new table is created on every call, so a table returned by an earlier call is not
			// touched by later calls.
			dt = new DataTable();
			try
			{
				// Only the exact empty string selects all rooms; a null room code goes to the
				// room-filtered branch and is bound as the parameter value.
				if (pMaPhong == "")
				{
					string s = " SELECT cd.madv, (cd.madv || '-' || dv.tendv) as donvi, cls.maloai, loai.tenloai, cd.macls, ";
					// A gioitinh of '0' appends " (Nữ)" to the name, '1' appends " (Nam)", and any
					// other value, null included, leaves the name unchanged.
					s += " (case when cls.gioitinh = '0' then cls.tencls || ' (Nữ)' when cls.gioitinh = '1' then cls.tencls || ' (Nam)' else cls.tencls end) as tencls, ";
					s += " cls.dvt, cd.dongia, (case when cd.bhyt = 1 then true else false end) as thanhbhyt, ";
					s += " (case when cd.dichvu = 1 then true else false end) as dichvu,";
					s += " cls.stt, cls.sttxn, sum(soluong) as soluong,";
					// Each payer column sums thanhtien over the rows whose dt.bhyt and cd.bhyt
					// match its case and yields null instead of a sum that is not above zero. For
					// example, dt.bhyt = 1 rows of 100 with cd.bhyt = 1 and 50 with cd.bhyt = 0
					// give bhyt 100, bhyt0thanh 50 and thuphi null.
					s += " (case when (sum(case when (dt.bhyt = 0) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 0)  then cd.thanhtien else 0 end)) else null end) as thuphi,";
					s += " (case when (sum(case when (dt.bhyt = 1 and cd.bhyt = 1) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 1 and cd.bhyt = 1)  then cd.thanhtien else 0 end)) else null end) as bhyt,";
					s += " (case when (sum(case when (dt.bhyt = 1 and cd.bhyt = 0) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 1 and cd.bhyt = 0)  then cd.thanhtien else 0 end)) else null end) as bhyt0thanh,";
					s += " (case when (sum(case when (dt.bhyt = 2 and cd.bhyt = 1) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 2 and cd.bhyt = 1)  then cd.thanhtien else 0 end)) else null end) as treem,";
					s += " (case when (sum(case when (dt.bhyt = 2 and cd.bhyt = 0) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 2 and cd.bhyt = 0)  then cd.thanhtien else 0 end)) else null end) as treem0thanh,";
					s += " (case when (sum(case when (dt.bhyt = 3) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 3)  then cd.thanhtien else 0 end)) else null end) as mienphi,";
					s += " (case when (sum(case when (dt.bhyt = 4) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 4)  then cd.thanhtien else 0 end)) else null end) as ksk,";
					s += " (case when (sum(case when (dt.bhyt < 0 or dt.bhyt > 4) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt < 0 or dt.bhyt > 4)  then cd.thanhtien else 0 end)) else null end) as khac,";
					// tong adds thanhtien over every grouped row whatever its category, while
					// tongchenhlech adds chenhlech only for rows with dichvu = 1.
					s += " sum(thanhtien) as tong, sum(case when cd.dichvu = 1 then chenhlech else 0 end) as tongchenhlech";
					s += " FROM " + ClsTableName.tbl_c_chidinhcls + " AS cd ";
					s += " INNER JOIN " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls ";
					s += " INNER JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON cd.madt = dt.madt";
					s += " INNER JOIN " + ClsTableName.tbl_dmloaicls + " AS loai ON cls.maloai = loai.maloai";
					s += " INNER JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON cd.madv = dv.madv";
					// In this mode only the month numbers of the two dates are used and their days
					// are ignored. A range from month 1 to month 3 keeps thangkt values 1 to 3,
					// while a range whose end month is smaller, such as 11 to 2, matches no rows.
					if (pBcQui == true)
					{
						int t = pTuNgay.Month;
						int den = pDenNgay.Month;
						s = s + " WHERE (cd.thangkt::int) >=:tuthang  AND (cd.thangkt::int) <=:denthang";
						s += "       AND cd.namkt =:namkt";
						// These base conditions drop rows with nonzero xoa or noitru and rows
						// whose amount is zero or negative, so every sum in the select list covers
						// positive amounts only.
						s += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
						if (pDaThu == true)
						{
							// The setting "mabvbh" is read on each call. When it equals this code,
							// a row set with either dathu or dain counts as paid; otherwise dathu
							// alone decides.
							if (ClsThamSo.GetThamSo("mabvbh") == "77025")
							{
								s += " AND (cd.dathu = 1 or cd.dain = 1) ";
							}
							else
							{
								s += " AND cd.dathu = 1 ";
							}
						}
						if (pDichVu == true)
						{
							s = s + " AND cd.dichvu = 1 ";
						}
						// "1" keeps rows whose maba does not start with N, plus N rows with bant =
						// 1. "2" keeps only N rows whose bant is 0 or null. Any other value adds
						// no maba filter.
						if (pThongKe == "1")
						{
							s += "   AND (";
							s += "        COALESCE(cd.maba,'') not like 'N%' OR (COALESCE(cd.maba,'') like 'N%' AND COALESCE(cd.bant, 0) = 1)";
							s += "       )";
						}
						else if (pThongKe == "2")
						{
							s += "   AND  (COALESCE(cd.maba,'') like 'N%' AND COALESCE(cd.bant, 0) = 0)";
						}
						// dongia, cd.bhyt, cd.dichvu and cls.gioitinh are grouping keys, so the
						// same service billed at two unit prices produces two separate rows. The
						// computed tencls and flag columns depend only on grouped columns.
						s += " GROUP BY cd.madv, dv.tendv, cls.maloai, loai.tenloai, cd.macls, cls.tencls, cls.gioitinh, cls.dvt, cd.dongia, cd.bhyt, cls.stt, cls.sttxn, cd.dichvu";
						s += " ORDER BY cd.macls, cls.stt, cls.sttxn";
						cmd = new NpgsqlCommand(s, bsConn);
						cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Integer)).Value = t;
						cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Integer)).Value = den;
						// namkt is bound as text, so it has to match the stored namkt string
						// exactly.
						cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
					}
					else
					{
						// ngaykcb is cut to a date before comparison. The start bound is pTuNgay
						// with its time dropped, and the end bound keeps any time of pDenNgay. A
						// date compares as midnight, so the whole end day is included whatever
						// time pDenNgay carries.
						s = s + " WHERE (cd.ngaykcb :: date) >=:tungay  AND (cd.ngaykcb :: date) <=:denngay";
						// Both conditions apply, so a row inside the date range is still dropped
						// when its thangkt differs from pThangKT.
						s += "       AND cd.thangkt =:thangkt";
						s += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
						if (pDaThu == true)
						{
							if (ClsThamSo.GetThamSo("mabvbh") == "77025")
							{
								s += " AND (cd.dathu = 1 or cd.dain = 1) ";
							}
							else
							{
								s += " AND cd.dathu = 1 ";
							}
						}
						if (pDichVu == true)
						{
							s = s + " AND cd.dichvu = 1 ";
						}
						if (pThongKe == "1")
						{
							s += "   AND (";
							s += "        COALESCE(cd.maba,'') not like 'N%' OR (COALESCE(cd.maba,'') like 'N%' AND COALESCE(cd.bant, 0) = 1)";
							s += "       )";
						}
						else if (pThongKe == "2")
						{
							s += "   AND  (COALESCE(cd.maba,'') like 'N%' AND COALESCE(cd.bant, 0) = 0)";
						}
						s += " GROUP BY cd.madv, dv.tendv, cls.maloai, loai.tenloai, cd.macls, cls.tencls, cls.gioitinh, cls.dvt, cd.dongia, cd.bhyt, cls.stt, cls.sttxn, cd.dichvu";
						s += " ORDER BY cd.macls, cls.stt, cls.sttxn";
						cmd = new NpgsqlCommand(s, bsConn);
						cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pTuNgay.Date;
						cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pDenNgay;
						cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
					}
				}
				else
				{
					// The select list matches the all-rooms variant. The extra room join also
					// drops rows whose maphong has no entry in the room table.
					string s = " SELECT cd.madv, (cd.madv || '-'|| dv.tendv) as donvi, cls.maloai, loai.tenloai, cd.macls, (case when cls.gioitinh = '0' then cls.tencls || ' (Nữ)' when cls.gioitinh = '1' then cls.tencls || ' (Nam)' else cls.tencls end) as tencls, ";
					s += " cls.dvt, cd.dongia, (case when cd.bhyt = 1 then true else false end) as thanhbhyt, ";
					s += " (case when cd.dichvu = 1 then true else false end) as dichvu,";
					s += " cls.stt, cls.sttxn, sum(soluong) as soluong,";
					s += " (case when (sum(case when (dt.bhyt = 0) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 0)  then cd.thanhtien else 0 end)) else null end) as thuphi,";
					s += " (case when (sum(case when (dt.bhyt = 1 and cd.bhyt = 1) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 1 and cd.bhyt = 1)  then cd.thanhtien else 0 end)) else null end) as bhyt,";
					s += " (case when (sum(case when (dt.bhyt = 1 and cd.bhyt = 0) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 1 and cd.bhyt = 0)  then cd.thanhtien else 0 end)) else null end) as bhyt0thanh,";
					s += " (case when (sum(case when (dt.bhyt = 2 and cd.bhyt = 1) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 2 and cd.bhyt = 1)  then cd.thanhtien else 0 end)) else null end) as treem,";
					s += " (case when (sum(case when (dt.bhyt = 2 and cd.bhyt = 0) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 2 and cd.bhyt = 0)  then cd.thanhtien else 0 end)) else null end) as treem0thanh,";
					s += " (case when (sum(case when (dt.bhyt = 3) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 3)  then cd.thanhtien else 0 end)) else null end) as mienphi,";
					s += " (case when (sum(case when (dt.bhyt = 4) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt = 4)  then cd.thanhtien else 0 end)) else null end) as ksk,";
					s += " (case when (sum(case when (dt.bhyt < 0 or dt.bhyt > 4) then cd.thanhtien else 0 end)) > 0 then (sum(case when (dt.bhyt < 0 or dt.bhyt > 4)  then cd.thanhtien else 0 end)) else null end) as khac,";
					s += " sum(thanhtien) as tong, sum(case when cd.dichvu = 1 then chenhlech else 0 end) as tongchenhlech";
					s += " FROM " + ClsTableName.tbl_c_chidinhcls + " AS cd ";
					s += " INNER JOIN " + ClsTableName.tbl_dmcls + " AS cls ON cd.macls = cls.macls";
					s += " INNER JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON cd.madt = dt.madt ";
					s += " INNER JOIN " + ClsTableName.tbl_dmloaicls + " AS loai ON cls.maloai = loai.maloai";
					s += " INNER JOIN " + ClsTableName.tbl_dmphong + " AS ph ON cd.maphong = ph.maphong";
					s += " INNER JOIN " + ClsTableName.tbl_dmdonvi + " AS dv ON cd.madv = dv.madv";
					if (pBcQui == true)
					{
						int t = pTuNgay.Month;
						int den = pDenNgay.Month;
						s = s + " WHERE (cd.thangkt::int) >=:tuthang  AND (cd.thangkt::int) <=:denthang";
						s += "       AND cd.namkt =:namkt";
						s += "       AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
						// Only rows of the requested room remain, so every column covers that room
						// alone.
						s += "       AND cd.maphong =:maphong";
						if (pDaThu == true)
						{
							if (ClsThamSo.GetThamSo("mabvbh") == "77025")
							{
								s += " AND (cd.dathu = 1 or cd.dain = 1) ";
							}
							else
							{
								s += " AND cd.dathu = 1 ";
							}
						}
						if (pDichVu == true)
						{
							s = s + " AND cd.dichvu = 1 ";
						}
						if (pThongKe == "1")
						{
							s += "   AND (";
							s += "        COALESCE(cd.maba,'') not like 'N%' OR (COALESCE(cd.maba,'') like 'N%' AND COALESCE(cd.bant, 0) = 1)";
							s += "       )";
						}
						else if (pThongKe == "2")
						{
							s += "   AND  (COALESCE(cd.maba,'') like 'N%' AND COALESCE(cd.bant, 0) = 0)";
						}
						s += " GROUP BY cd.madv, dv.tendv, cls.maloai, loai.tenloai, cd.macls, cls.tencls, cls.gioitinh, cls.dvt, cd.dongia, cd.bhyt, cls.stt, cls.sttxn, cd.dichvu";
						s += " ORDER BY cd.macls, cls.stt, cls.sttxn";
						cmd = new NpgsqlCommand(s, bsConn);
						cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Integer)).Value = t;
						cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Integer)).Value = den;
						cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
						cmd.Parameters.Add(new NpgsqlParameter(":maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
					}
					else
					{
						// These conditions repeat the all-rooms date filter and add the room
						// condition.
						s += " WHERE (cd.ngaykcb :: date) >=:tungay";
						s += "   AND (cd.ngaykcb :: date) <=:denngay";
						s += "   AND cd.thangkt =:thangkt";
						s += "   AND cd.xoa = 0 AND cd.noitru = 0 and cd.thanhtien > 0 ";
						s += "   AND cd.maphong =:maphong";
						if (pDaThu == true)
						{
							if (ClsThamSo.GetThamSo("mabvbh") == "77025")
							{
								s += " AND (cd.dathu = 1 or cd.dain = 1) ";
							}
							else
							{
								s += " AND cd.dathu = 1 ";
							}
						}
						if (pDichVu == true)
						{
							s = s + " AND cd.dichvu = 1 ";
						}
						if (pThongKe == "1")
						{
							s += "   AND (";
							s += "        COALESCE(cd.maba,'') not like 'N%' OR (COALESCE(cd.maba,'') like 'N%' AND COALESCE(cd.bant, 0) = 1)";
							s += "       )";
						}
						else if (pThongKe == "2")
						{
							s += "   AND  (COALESCE(cd.maba,'') like 'N%' AND COALESCE(cd.bant, 0) = 0)";
						}
						s += " GROUP BY cd.madv, dv.tendv, cls.maloai, loai.tenloai, cd.macls, cls.tencls, cls.gioitinh, cls.dvt, cd.dongia, cd.bhyt, cls.stt, cls.sttxn, cd.dichvu";
						s += " ORDER BY cd.macls, cls.stt, cls.sttxn";
						// Four parameters are bound here, including thangkt, which the date-mode
						// query needs in addition to the two dates and the room.
						cmd = new NpgsqlCommand(s, bsConn);
						cmd.Parameters.Add(new NpgsqlParameter(":tungay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pTuNgay.Date;
						cmd.Parameters.Add(new NpgsqlParameter(":denngay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pDenNgay;
						cmd.Parameters.Add(new NpgsqlParameter(":maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
						cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
					}
				}
				// A new adapter runs the command built in whichever branch was taken. Fill loads
				// the result rows into dt, and if the connection is closed, Fill opens it for the
				// query and closes it again.
				da = new NpgsqlDataAdapter();
				da.SelectCommand = cmd;
				// The name is set before the fill so that the returned table always carries
				// "chidinhcls".
				dt.TableName = "chidinhcls";
				da.Fill(dt);
			}
			catch (NpgsqlException ex)
			{
				// Only NpgsqlException is caught here, and it is rethrown to the caller; other
				// exceptions pass through without being caught.
				throw ex;
			}
			// The method returns the table held in the dt field, which the next call replaces with
			// a new table.
			return dt;
		}

	}
}
