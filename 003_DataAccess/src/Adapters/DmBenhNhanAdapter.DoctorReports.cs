/*
 * Builds and runs a PostgreSQL report that counts examinations per staff member, optionally one
 * row per staff member per day, and returns it as a DataTable named "luotkhamtheobacsi".
 * GetLuotKhamTheoBacSi assembles the SQL text from its flags. The flags choose the staff key
 * (taikhoan or manv), the date filter (a month range, a timestamp range or a date range), whether
 * results are limited to one room, and whether there is a per-day column. It then binds parameters
 * on the inherited cmd and fills the inherited dt through da over bsConn. TachMaDv turns a
 * comma-separated service code list into the text array bound to the madv parameter.
 */
namespace DataAccess.Adapters
{
    using Npgsql;
    using System;
    using System.Data;
    using System.Data.Common;

    public partial class DmBenhNhanAdapter : PgFunctions
	{
		/// <summary>
		/// Every call replaces the shared dt, cmd and da fields. An empty pMaPhong selects the
		/// all-rooms query, where pMaDv may add a service filter. Any other value, null included
		/// since null != "", selects the single-room query, which has no service filter. pBcQui
		/// filters by the month numbers of pTuNgay and pDenNgay. Otherwise pTheoGio chooses an
		/// exact timestamp range or a whole-day range. pThucHien switches the staff key from manv
		/// to taikhoan. pNhomNgay adds a day column and groups by it.
		/// </summary>
		public DataTable GetLuotKhamTheoBacSi(DateTime pTuNgay, DateTime pDenNgay, bool pBacSi, string pMaDv, string pMaPhong, string pThangKT, bool pBcQui, bool pTheoGio, bool pThucHien, bool pNhomNgay)
		{
			this.dt = new DataTable();
			try
			{
				// Compared with "" by value, so only an empty string reaches the all-rooms branch.
				if (pMaPhong == "")
				{
					string channelString = "";
					// Rows with a null staff key become the single 'TD' / 'Chỉ định tự do' row, so
					// visits with no staff are still counted. The key chosen here has to match the
					// nv join and the GROUP BY built further down.
					if (pThucHien)
						channelString += @" SELECT (case when kb.taikhoan isnull then 'TD' else kb.taikhoan end) as manv, (case when kb.taikhoan isnull then 'Chỉ định tự do' else (nv.holot || ' ' || nv.ten ) end) as hoten, ";
					else
						channelString += @" SELECT (case when kb.manv isnull then 'TD' else kb.manv end) as manv, (case when kb.manv isnull then 'Chỉ định tự do' else (nv.holot || ' ' || nv.ten ) end) as hoten, ";

					// This day column is only valid because every GROUP BY below adds (kb.ngaykcb
					// :: date) under the same pNhomNgay flag. Changing one without the other
					// breaks the query.
					if (pNhomNgay)
					{
						channelString += " (kb.ngaykcb :: date) as ngaykcb, ";
					}

					// Each counter adds 1 per derived-table row whose max(dakham) is above zero.
					// So a patient's visit is counted once per group, not once per raw khambenh
					// row.
					channelString += @" sum(case when (dakham > 0 and bn.gioitinh = 1) then 1 else 0 end) as nam,";
					channelString += @" sum(case when (dakham > 0 and bn.gioitinh = 0) then 1 else 0 end) as nu,";
					// Each bhyt value maps to exactly one column: 0, 3, 1, 2 and 4, with every
					// value above 4 in khac. When no dt row joins, bhyt is null, every comparison
					// fails, and the visit counts only in tong.
					channelString += @" sum(case when (dakham > 0 and dt.bhyt = 0) then 1 else 0 end) as thuphi,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt = 3) then 1 else 0 end) as mienphi,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt = 1) then 1 else 0 end) as bhyt,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt = 2) then 1 else 0 end) as treem,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt = 4) then 1 else 0 end) as ksk,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt > 4) then 1 else 0 end) as khac,";
					// loai1 to loai5 split visits by dvttuoi and tuoi. For example, dvttuoi = 1
					// with tuoi = 60 falls only in loai4. A row that fits no band, such as dvttuoi
					// = 1 with tuoi = 3, still counts in tong.
					channelString += @" sum(case when (dakham > 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
					channelString += @" sum(case when (dakham > 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))) then 1 else 0 end) as loai2,";
					channelString += @" sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
					channelString += @" sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
					channelString += @" sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 90)  then 1 else 0 end) as loai5,";
					// tong has no trailing comma because the FROM clause follows directly. The
					// HAVING clauses repeat this expression to drop groups whose total is zero.
					channelString += @" sum(case when (dakham > 0) then 1 else 0 end) as tong";

					if (pThucHien)
					{
						// The derived table kb merges khambenh rows that share patient, visit,
						// room, staff and time, and keeps max(dakham) so a group counts as
						// examined if any of its rows was.
						channelString += @" FROM (select distinct mabn, makb, maphong, ";
						// In timestamp mode, two rows for the same patient at 08:00 and 10:00 on
						// one day stay two groups. In date mode they merge into one group. The
						// GROUP BY below must use the same cast as this SELECT.
						if (pTheoGio)
						{
							channelString += " CAST(ngaykcb AS timestamp) AS ngaykcb, ";
						}
						else
						{
							channelString += " CAST(ngaykcb AS DATE) AS ngaykcb, ";
						}
						channelString += " max(dakham) as dakham, manv, taikhoan";
						channelString += @"            from " + ClsTableName.tbl_c_khambenh;
						// COALESCE makes a null maba count as not starting with 'N', so such rows
						// are kept. Rows whose maba starts with 'N' are kept only when bant = 1.
						channelString += @"            where (COALESCE(maba,'') not like 'N%'";
						channelString += @"                  or (COALESCE(maba,'') like 'N%' and bant = 1))";
						channelString += @"            group by mabn, makb, maphong, ";
						if (pTheoGio)
						{
							channelString += " CAST(ngaykcb AS timestamp),";
						}
						else
						{
							channelString += " CAST(ngaykcb AS DATE),";
						}
						channelString += @" manv, taikhoan) AS kb";
						// These are LEFT JOINs. However, the WHERE conditions on dk columns below
						// are false when dk is null, so visits without a psdangky match are
						// dropped anyway.
						channelString += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
						// Here nv is joined on taikhoan, matching the taikhoan key selected above.
						// The other branch joins on manv instead.
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS nv ON kb.taikhoan = nv.taikhoan";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON kb.mabn = bn.mabn";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
					}
					else
					{

						channelString += @" FROM (select distinct mabn, makb, maphong, ";
						if (pTheoGio)
						{
							channelString += " CAST(ngaykcb AS timestamp) AS ngaykcb, ";
						}
						else
						{
							channelString += " CAST(ngaykcb AS DATE) AS ngaykcb, ";
						}
						channelString += " max(dakham) as dakham, manv";
						channelString += @"            from " + ClsTableName.tbl_c_khambenh;
						channelString += @"            where (COALESCE(maba,'') not like 'N%'";
						channelString += @"                  or (COALESCE(maba,'') like 'N%' and bant = 1))";
						channelString += @"            group by mabn, makb, maphong, ";
						if (pTheoGio)
						{
							channelString += " CAST(ngaykcb AS timestamp),";
						}
						else
						{
							channelString += " CAST(ngaykcb AS DATE),";
						}
						channelString += @" manv) AS kb";
						channelString += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS nv ON kb.manv = nv.manv";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON kb.mabn = bn.mabn";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
					}

					// Only the Month parts of the two dates are used; for example, 2 Jan to 31 Mar
					// gives tuthang 1 and denthang 3. The year comes from the separate namkt
					// parameter.
					if (pBcQui)
					{
						int tuthang = pTuNgay.Month;
						int denthang = pDenNgay.Month;

						// thangkt is cast to int here because the month bounds are numbers. In
						// every other mode it is compared as text with :thangkt.
						channelString += " WHERE (dk.thangkt :: int) >=:tuthang";
						channelString += "   AND (dk.thangkt :: int) <=:denthang";
						channelString += "   AND dk.namkt =:namkt";
						// COALESCE treats a null tiepnhan as empty, so a registration passes when
						// tiepnhan is null or '' and ttkham is positive.
						channelString += "   AND dk.ttkham > 0 AND COALESCE(dk.tiepnhan,'') = ''";
						// With pBacSi, visits whose staff has no nv row, including the 'TD' group,
						// are dropped, because null = '1' is not true.
						if (pBacSi)
							channelString += " AND nv.loai = '1'";
						// Only the condition is added here. The madv array value is bound after
						// all branches, under the same pMaPhong/pMaDv test.
						if (pMaDv != "")
							channelString += " AND dk.madv :: text = ANY(:madv)";
						if (pThucHien) // lấy theo nhân viên thực hiện
						{
							// hoten here is the SELECT output alias. Grouping by it as well as the
							// key keeps the CASE expression valid in the select list.
							if (pNhomNgay)
								channelString += " GROUP BY kb.taikhoan, hoten, (kb.ngaykcb :: date)";
							else
								channelString += " GROUP BY kb.taikhoan, hoten";
							// This drops staff or day groups whose visits all have dakham of zero
							// or less, so the report only lists rows with at least one
							// examination.
							channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
							channelString += " ORDER BY kb.taikhoan";
						}
						else
						{
							if (pNhomNgay)
								channelString += " GROUP BY kb.manv, hoten, (kb.ngaykcb :: date)";
							else
								channelString += " GROUP BY kb.manv, hoten";
							channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
							channelString += " ORDER BY kb.manv";
						}

						// The command is bound to the inherited bsConn. The adapter's Fill opens
						// that connection if it is closed.
						this.cmd = new NpgsqlCommand(channelString, this.bsConn);
						this.cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
						this.cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
						// In the quarterly mode, pThangKT is bound to the namkt parameter.
						this.cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
					}
					else
					{
						// Both bounds are inclusive and compared with full time of day, so a visit
						// at 17:30 on the end date is excluded if pDenNgay is 17:00 that day.
						if (pTheoGio)
						{
							channelString += " WHERE (kb.ngaykcb :: timestamp) >=:tungay";
							channelString += "   AND (kb.ngaykcb :: timestamp) <=:denngay";
							channelString += "   AND dk.thangkt =:thangkt";
							channelString += "   AND dk.ttkham > 0 AND COALESCE(dk.tiepnhan,'') = ''";
							if (pBacSi)
								channelString += " AND nv.loai = '1'";
							if (pMaDv != "")
								channelString += " AND dk.madv :: text = ANY(:madv)";
							if (pThucHien) // lấy theo nhân viên thực hiện
							{
								if (pNhomNgay)
									channelString += " GROUP BY kb.taikhoan, hoten, (kb.ngaykcb :: date)";
								else
									channelString += " GROUP BY kb.taikhoan, hoten";
								channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
								channelString += " ORDER BY kb.taikhoan";
							}
							else
							{
								if (pNhomNgay)
									channelString += " GROUP BY kb.manv, hoten, (kb.ngaykcb :: date)";
								else
									channelString += " GROUP BY kb.manv, hoten";
								channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
								channelString += " ORDER BY kb.manv";
							}

							this.cmd = new NpgsqlCommand(channelString, this.bsConn);
							this.cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pTuNgay;
							this.cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pDenNgay;
							this.cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
						}
						else
						{
							// In date mode, kb.ngaykcb is already a date and the parameters below
							// are typed Date. So the whole end day is included, whatever time
							// pDenNgay carries.
							channelString += " WHERE (kb.ngaykcb :: date) >=:tungay";
							channelString += "   AND (kb.ngaykcb :: date) <=:denngay";
							channelString += "   AND dk.thangkt =:thangkt";
							channelString += "   AND dk.ttkham > 0 AND COALESCE(dk.tiepnhan,'') = ''";
							if (pBacSi)
								channelString += " AND nv.loai = '1'";
							if (pMaDv != "")
								channelString += " AND dk.madv :: text = ANY(:madv)";
							if (pThucHien) // lấy theo nhân viên thực hiện
							{
								if (pNhomNgay)
									channelString += " GROUP BY kb.taikhoan, hoten, (kb.ngaykcb :: date)";
								else
									channelString += " GROUP BY kb.taikhoan, hoten";
								channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
								channelString += " ORDER BY kb.taikhoan";
							}
							else
							{
								if (pNhomNgay)
									channelString += " GROUP BY kb.manv, hoten, (kb.ngaykcb :: date)";
								else
									channelString += " GROUP BY kb.manv, hoten";
								channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
								channelString += " ORDER BY kb.manv";
							}

							this.cmd = new NpgsqlCommand(channelString, this.bsConn);
							this.cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
							this.cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
							this.cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
						}
					}
				}
				else
				{
					// This is the single-room branch. It builds the same columns but adds a
					// kb.maphong filter and never a madv filter.
					string channelString = "";
					if (pThucHien) //tính theo bác sĩ thực hiện
						channelString += @" SELECT (case when kb.taikhoan isnull then 'TD' else kb.taikhoan end) as manv, (case when kb.taikhoan isnull then 'Chỉ định tự do' else (nv.holot || ' ' || nv.ten ) end) as hoten, ";
					else
						channelString += @" SELECT (case when kb.manv isnull then 'TD' else kb.manv end) as manv, (case when kb.manv isnull then 'Chỉ định tự do' else (nv.holot || ' ' || nv.ten ) end) as hoten, ";

					if (pNhomNgay)
					{
						channelString += " (kb.ngaykcb :: date) as ngaykcb, ";
					}

					channelString += @" sum(case when (dakham > 0 and bn.gioitinh = 1) then 1 else 0 end) as nam,";
					channelString += @" sum(case when (dakham > 0 and bn.gioitinh = 0) then 1 else 0 end) as nu,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt = 0) then 1 else 0 end) as thuphi,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt = 3) then 1 else 0 end) as mienphi,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt = 1) then 1 else 0 end) as bhyt,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt = 2) then 1 else 0 end) as treem,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt = 4) then 1 else 0 end) as ksk,";
					channelString += @" sum(case when (dakham > 0 and dt.bhyt > 4) then 1 else 0 end) as khac,";
					channelString += @" sum(case when (dakham > 0 and (dvttuoi = 3 or (dvttuoi = 2 and tuoi < 72)))  then 1 else 0 end) as loai1,";
					channelString += @" sum(case when (dakham > 0 and ((dvttuoi = 2 and tuoi = 72) or (dvttuoi = 1 and tuoi >= 6  and tuoi <= 15))) then 1 else 0 end) as loai2,";
					channelString += @" sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 16 and tuoi <= 59 )  then 1 else 0 end) as loai3,";
					channelString += @" sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 60 and tuoi <= 89 )  then 1 else 0 end) as loai4,";
					channelString += @" sum(case when (dakham > 0 and dvttuoi = 1 and tuoi >= 90)  then 1 else 0 end) as loai5,";
					channelString += @" sum(case when (dakham > 0) then 1 else 0 end) as tong";
					if (pThucHien) ////tính theo bác sĩ thực hiện
					{
						// This subquery keeps both the timestamp (ngaygiokham) and the date
						// (ngaykcb). The outer WHERE then picks one of them according to pTheoGio,
						// without changing how kb is grouped.
						channelString += @" FROM (select distinct mabn, makb, maphong, ";
						channelString += " ngaykcb::timestamp as ngaygiokham, ";
						channelString += " ngaykcb::date as ngaykcb, ";
						channelString += " max(dakham) as dakham, manv, taikhoan ";
						channelString += @"            from " + ClsTableName.tbl_c_khambenh;
						channelString += @"            where (COALESCE(maba,'') not like 'N%'";
						channelString += @"                  or (COALESCE(maba,'') like 'N%' and bant = 1))";
						// In PostgreSQL an ambiguous GROUP BY name resolves to the input column,
						// so ngaykcb here is the raw value, not the date alias. Groups are
						// therefore split per exact time in both modes.
						channelString += @"            group by mabn, makb, maphong, ngaykcb, manv, taikhoan) AS kb";
						channelString += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS nv ON kb.taikhoan = nv.taikhoan";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON kb.mabn = bn.mabn";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
					}
					else
					{
						// Same shape as the taikhoan subquery, but without taikhoan, so the nv
						// join and the grouping below use manv.
						channelString += @" FROM (select distinct mabn, makb, maphong, ngaykcb::date as ngaykcb, ngaykcb::timestamp as ngaygiokham, max(dakham) as dakham, manv";
						channelString += @"            from " + ClsTableName.tbl_c_khambenh;
						channelString += @"            where (COALESCE(maba,'') not like 'N%'";
						channelString += @"                  or (COALESCE(maba,'') like 'N%' and bant = 1))";
						channelString += @"            group by mabn, makb, maphong, ngaykcb, manv) AS kb";
						channelString += " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS dk ON (kb.mabn = dk.mabn AND kb.makb = dk.makb)";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmnhanvien + " AS nv ON kb.manv = nv.manv";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON kb.mabn = bn.mabn";
						channelString += " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS dt ON dk.madt = dt.madt ";
					}

					// The quarterly month filter is the same as in the all-rooms branch, with the
					// extra maphong condition and parameter.
					if (pBcQui)
					{
						int tuthang = pTuNgay.Month;
						int denthang = pDenNgay.Month;

						channelString += " WHERE (dk.thangkt :: int) >=:tuthang";
						channelString += "   AND (dk.thangkt :: int) <=:denthang";
						channelString += "   AND dk.namkt =:namkt";
						// Unlike the all-rooms branch, ttkham, tiepnhan and loai are left
						// unqualified here. They resolve to whichever joined table has a column of
						// that name.
						channelString += "   AND ttkham > 0 AND COALESCE(tiepnhan,'') = ''";
						channelString += "   AND kb.maphong=:maphong";
						if (pBacSi)
							channelString += " AND loai = '1'";

						if (pThucHien) ////tính theo bác sĩ thực hiện
						{
							if (pNhomNgay)
								channelString += " GROUP BY kb.taikhoan, hoten, (kb.ngaykcb :: date)";
							else
								channelString += " GROUP BY kb.taikhoan, hoten";
							channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
							channelString += " ORDER BY kb.taikhoan";
						}
						else
						{
							if (pNhomNgay)
								channelString += " GROUP BY kb.manv, hoten, (kb.ngaykcb :: date)";
							else
								channelString += " GROUP BY kb.manv, hoten";
							channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
							channelString += " ORDER BY kb.manv";
						}

						this.cmd = new NpgsqlCommand(channelString, this.bsConn);
						this.cmd.Parameters.Add(new NpgsqlParameter("tuthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = tuthang;
						this.cmd.Parameters.Add(new NpgsqlParameter("denthang", NpgsqlTypes.NpgsqlDbType.Numeric)).Value = denthang;
						this.cmd.Parameters.Add(new NpgsqlParameter("namkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
						this.cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
					}
					else
					{
						if (pTheoGio)
						{
							// Filters on ngaygiokham, the timestamp column of kb, because ngaykcb
							// in this branch is already truncated to a date.
							channelString += " WHERE (kb.ngaygiokham :: timestamp) >=:tungay";
							channelString += "   AND (kb.ngaygiokham :: timestamp) <=:denngay";
							channelString += "   AND dk.thangkt =:thangkt";
							channelString += "   AND ttkham > 0 AND COALESCE(tiepnhan,'') = ''";
							channelString += "   AND kb.maphong=:maphong";
							if (pBacSi)
								channelString += " AND loai = '1'";
							if (pThucHien) ////tính theo bác sĩ thực hiện
							{
								if (pNhomNgay)
									channelString += " GROUP BY kb.taikhoan, hoten, (kb.ngaykcb :: date)";
								else
									channelString += " GROUP BY kb.taikhoan, hoten";
								channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
								channelString += " ORDER BY kb.taikhoan";
							}
							else
							{
								if (pNhomNgay)
									channelString += " GROUP BY kb.manv, hoten, (kb.ngaykcb :: date)";
								else
									channelString += " GROUP BY kb.manv, hoten";
								channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
								channelString += " ORDER BY kb.manv";
							}

							this.cmd = new NpgsqlCommand(channelString, this.bsConn);
							this.cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pTuNgay;
							this.cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Timestamp)).Value = pDenNgay;
							this.cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
							this.cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
						}
						else
						{
							// Whole-day comparison on the date column of kb. Both ends are
							// inclusive.
							channelString += " WHERE (kb.ngaykcb :: date) >=:tungay";
							channelString += "   AND (kb.ngaykcb :: date) <=:denngay";
							channelString += "   AND dk.thangkt =:thangkt";
							channelString += "   AND ttkham > 0 AND COALESCE(tiepnhan,'') = ''";
							channelString += "   AND kb.maphong=:maphong";
							if (pBacSi)
								channelString += " AND loai = '1'";
							if (pThucHien)
							{
								if (pNhomNgay)
									channelString += " GROUP BY kb.taikhoan, hoten, (kb.ngaykcb :: date)";
								else
									channelString += " GROUP BY kb.taikhoan, hoten";
								channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
								channelString += " ORDER BY kb.taikhoan";
							}
							else
							{
								if (pNhomNgay)
									channelString += " GROUP BY kb.manv, hoten, (kb.ngaykcb :: date)";
								else
									channelString += " GROUP BY kb.manv, hoten";
								channelString += " HAVING sum(case when (dakham > 0) then 1 else 0 end) > 0";
								channelString += " ORDER BY kb.manv";
							}

							this.cmd = new NpgsqlCommand(channelString, this.bsConn);
							this.cmd.Parameters.Add(new NpgsqlParameter("tungay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pTuNgay;
							this.cmd.Parameters.Add(new NpgsqlParameter("denngay", NpgsqlTypes.NpgsqlDbType.Date)).Value = pDenNgay;
							this.cmd.Parameters.Add(new NpgsqlParameter("thangkt", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pThangKT;
							this.cmd.Parameters.Add(new NpgsqlParameter("maphong", NpgsqlTypes.NpgsqlDbType.Varchar)).Value = pMaPhong;
						}
					}
				}

				// The madv array is bound only in the case whose SQL text contains :madv, which is
				// the all-rooms query with a non-empty service list.
				if (pMaPhong == "" && pMaDv != "")
					this.cmd.Parameters.Add(new NpgsqlParameter("madv", NpgsqlTypes.NpgsqlDbType.Array | NpgsqlTypes.NpgsqlDbType.Text)).Value = TachMaDv(pMaDv);

				// Fill runs the finished command and appends the result rows to the fresh dt
				// created at the start of the call.
				this.da = new NpgsqlDataAdapter(this.cmd);
				this.dt.TableName = "luotkhamtheobacsi";
				this.da.Fill(this.dt);
			}
			catch (NpgsqlException Ex)
			{
				// Npgsql errors reach the caller through this rethrow. Exceptions of any other
				// type are not caught here and also propagate.
				throw Ex;
			}

			return this.dt;
		}

		/// <summary>
		/// Splits a comma-separated list, trims each item, and removes one pair of surrounding
		/// single quotes, then turns doubled quotes back into single ones. For example, "'A01', B02
		/// ,'O''X'" gives ["A01","B02","O'X"]. Items keep their positions, so empty items stay as
		/// empty strings.
		/// </summary>
		private static string[] TachMaDv(string pMaDv)
		{
			string[] items = pMaDv.Split(',');
			for (int i = 0; i < items.Length; i++)
			{
				string s = items[i].Trim();
				// The length check keeps a lone "'" unchanged instead of stripping it down to
				// nothing.
				if (s.Length >= 2 && s.StartsWith("'") && s.EndsWith("'"))
					s = s.Substring(1, s.Length - 2).Replace("''", "'");
				items[i] = s;
			}
			return items;
		}
	}
}
