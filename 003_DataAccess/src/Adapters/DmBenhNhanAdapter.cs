/*
 * Reads and updates patient records in PostgreSQL through Npgsql, using one connection that the
 * constructor copies from ClsConnection.conn. Most lookups fill a DataTable or return a single
 * scalar; the Kt and Check methods turn "some row came back" into a bool. All methods build the
 * SQL text in the call and run it right away. Each call replaces the shared cmd, da and dt fields,
 * so a table returned earlier is a separate object from the next one. Npgsql errors are caught and
 * thrown again, so callers see them.
 */
using DataAccess.Entities;
using LibraryApp;
using Npgsql;
using NpgsqlTypes;
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace DataAccess.Adapters
{
	public partial class DmBenhNhanAdapter : PgFunctions
	{
		private NpgsqlTransaction trans;

		private NpgsqlDataAdapter da;

		private NpgsqlCommand cmd;

		private DataTable dt;

		private DmBenhNhan benhnhan;

		/// <summary>
		/// Takes the connection from the static ClsConnection.conn and does not open it. Later
		/// commands run on it as it is, so it must already be open before any method here runs.
		/// </summary>
		public DmBenhNhanAdapter()
		{
			base.bsConn = ClsConnection.conn;
			TableName = ClsTableName.tbl_dmbenhnhan;
		}

		/// <summary>
		/// Hands the column succhua, the room table and a maphong filter to the inherited PgMax.
		/// The single quotes in pMaphong are doubled so the value stays inside the quoted literal;
		/// for example, a'b becomes 'a''b'. A null pMaphong becomes an empty literal.
		/// </summary>
		public double GetMaxStt(string pMaphong)
		{
			string pWhere = " maphong ='" + pMaphong?.Replace("'", "''") + "'";
			return PgMax("succhua", ClsTableName.tbl_dmphong, pWhere);
		}

		/// <summary>
		/// LOCALTIMESTAMP is the server's time without time zone, so the value follows the database
		/// clock rather than the client's.
		/// </summary>
		private object GetTimeSystem()
		{
			cmd = new NpgsqlCommand("select LOCALTIMESTAMP", base.bsConn);
			return cmd.ExecuteScalar();
		}

		/// <summary>
		/// Gets a single patient by exact mabn and works out a display age from ngaysinh. Date
		/// minus date gives whole days. Zero days gives tuoi 1 with unit 'Ngày' and id 3. At 45
		/// days, 45 falls in 30..2160, so tuoi is 45/30 = 1 by integer division, with 'Tháng' and
		/// id 2. Above 2160 days (72 months), tuoi is the difference of calendar years, with 'Tuổi'
		/// and id 1.
		/// </summary>
		public DataTable GetTTBenhNhan(string pMaBn)
		{
			dt = new DataTable();
			try
			{
				string cmdText = "SELECT bn.mabn, holot, ten, (holot || ' ' || ten) as hoten, hinh, ngaysinh,";
				// Any gioitinh other than 0, including NULL, shows as 'Nam' here.
				cmdText += " cast(bn.gioitinh as int), (case when bn.gioitinh = 0 then 'Nữ' else 'Nam' end) as gt, ";
				cmdText += " (CASE WHEN (CURRENT_DATE - ngaysinh)= 0 THEN 1 ";
				cmdText += " WHEN (CURRENT_DATE - ngaysinh)<30 THEN (CURRENT_DATE - ngaysinh)";
				cmdText += " WHEN ((CURRENT_DATE - ngaysinh)>=30 AND (CURRENT_DATE - ngaysinh)<= 2160) THEN (CURRENT_DATE - ngaysinh)/30";
				cmdText += " ELSE (date_part('year', CURRENT_DATE) - date_part('year', ngaysinh)) END) as tuoi,";
				cmdText += " (CASE WHEN (CURRENT_DATE - ngaysinh)<30 THEN 3";
				cmdText += " WHEN ((CURRENT_DATE - ngaysinh)>=30 AND (CURRENT_DATE - ngaysinh)<= 2160) THEN 2";
				cmdText += " ELSE 1 END) as id,";
				cmdText += " (CASE WHEN (CURRENT_DATE - ngaysinh)<30 THEN 'Ngày'";
				cmdText += " WHEN ((CURRENT_DATE - ngaysinh)>=30 AND (CURRENT_DATE - ngaysinh)<= 2160) THEN 'Tháng'";
				cmdText += " ELSE 'Tuổi' END) as dvttuoi,";
				cmdText += " bn.diachi, bn.dienthoai, cmnd, giayks, noict, ngaycap";
				cmdText = cmdText + " FROM " + ClsTableName.tbl_dmbenhnhan + " AS bn";
				cmdText += " WHERE bn.mabn = :mabn";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				// No rows gives an empty table with the selected columns, not null.
				cmd.Parameters.AddWithValue("mabn", pMaBn);
				da = new NpgsqlDataAdapter();
				da.SelectCommand = cmd;
				da.Fill(dt);
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
			return dt;
		}

		/// <summary>
		/// True when at least one patient matches surname part, given name, birth year and gender
		/// exactly and also has madtuong '06'. pNamSinh and pGioiTinh are sent as text and cast on
		/// the server. A value that cannot be cast raises an NpgsqlException.
		/// </summary>
		public bool KtBNTuongTu(string pHoLot, string pTen, string pNamSinh, string pGioiTinh)
		{
			bool flag = false;
			try
			{
				string cmdText = "SELECT  mabn";
				cmdText = cmdText + " FROM " + ClsTableName.tbl_dmbenhnhan;
				cmdText += " WHERE holot=:holot ";
				cmdText += " AND ten=:ten ";
				cmdText += " AND date_part('year',ngaysinh)=cast(:namsinh as double precision) ";
				cmdText += " AND gioitinh=cast(:gioitinh as numeric) ";
				cmdText += " AND madtuong = '06'";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				cmd.Parameters.AddWithValue("holot", pHoLot);
				cmd.Parameters.AddWithValue("ten", pTen);
				cmd.Parameters.AddWithValue("namsinh", pNamSinh);
				cmd.Parameters.AddWithValue("gioitinh", pGioiTinh);
				// ExecuteScalar returns null only when there are no rows, so a matching row whose
				// mabn is NULL still counts as found.
				return (cmd.ExecuteScalar() != null) ? true : false;
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Exact match on dienthoai. True if any patient already has this phone number.
		/// </summary>
		public bool KtBNDienThoai(string pDienThoai)
		{
			bool flag = false;
			try
			{
				string cmdText = "SELECT  mabn";
				cmdText = cmdText + " FROM " + ClsTableName.tbl_dmbenhnhan;
				cmdText += " WHERE dienthoai=:dienthoai ";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				cmd.Parameters.Add("dienthoai", NpgsqlDbType.Varchar).Value = pDienThoai;
				return (cmd.ExecuteScalar() != null) ? true : false;
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Exact, case-sensitive match on mabn, unlike DaKham and GetTTBenhNhanTheoMaBN, which
		/// compare in lower case.
		/// </summary>
		public bool KtExistBN(string pMabn)
		{
			bool flag = false;
			try
			{
				string cmdText = "SELECT  mabn";
				cmdText = cmdText + " FROM " + ClsTableName.tbl_dmbenhnhan;
				cmdText += " WHERE mabn =:mabn ";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
				return (cmd.ExecuteScalar() != null) ? true : false;
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
		}

		/// <summary>
		/// Two statements run in one round trip. Patients with madtuong '06' and a card row with
		/// themoi = 1 become '01' when macc is not 'TE', then '03' when it is. The order matters:
		/// rows changed by the first statement no longer have '06', so a patient with both kinds of
		/// card ends as '01'.
		/// </summary>
		public bool UpdateDoiTuong()
		{
			bool result = false;
			try
			{
				// The schema name current is written into the text here, not taken from
				// ClsTableName.
				string cmdText = " update current.dmbenhnhan set madtuong = '01' where mabn in (select mabn FROM current.dmthebhyt where themoi = 1 and macc <> 'TE') and madtuong = '06'; update current.dmbenhnhan set madtuong = '03' where mabn in (select mabn FROM current.dmthebhyt where themoi = 1 and macc = 'TE') and madtuong = '06';";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				cmd.ExecuteNonQuery();
				result = true;
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// Returns the highest dakham over all exam rows for this patient and visit, matching both
		/// keys without regard to case.
		/// </summary>
		public int DaKham(string pMabn, string pMakb)
		{
			int result = 0;
			try
			{
				string cmdText = " SELECT  max(dakham) as dakham";
				cmdText = cmdText + " FROM " + ClsTableName.tbl_c_khambenh;
				cmdText += " WHERE lower(mabn) =lower(:mabn) ";
				cmdText += "   and lower(makb) =lower(:makb) ";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
				cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = pMakb;
				// MAX over no rows yields NULL, whose string is empty, so "0" + "" parses to 0. A
				// value of 3 becomes "03", which parses to 3.
				result = Convert.ToInt32("0" + cmd.ExecuteScalar()?.ToString());
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// Returns 1 when at least one exam row for the patient and visit has a non-empty maicd,
		/// otherwise 0. NULL and '' both count as empty because of the COALESCE.
		/// </summary>
		public int TTKham(string pMabn, string pMakb)
		{
			int result = 0;
			try
			{
				string cmdText = " SELECT  maicd";
				cmdText = cmdText + " FROM " + ClsTableName.tbl_c_khambenh;
				cmdText += " WHERE lower(mabn) =lower(:mabn) ";
				cmdText += "   and lower(makb) =lower(:makb) ";
				cmdText += "   and COALESCE(maicd, '') != ''";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				cmd.Parameters.AddWithValue("mabn", pMabn);
				cmd.Parameters.AddWithValue("makb", pMakb);
				result = (((cmd.ExecuteScalar()?.ToString() ?? "") != "") ? 1 : 0);
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// Matches a room-transfer row on mabn, makb, madvc and mapc, with quotes doubled in each
		/// value. Returns false only when the inherited GetOneRow returns null.
		/// </summary>
		public bool KtChuyenPhong(string pMabn, string pMakb, string pMadv, string pMaphong)
		{
			ArrayList oneRow = new ArrayList();
			oneRow = GetOneRow(" select * from " + ClsTableName.tbl_c_chuyenphong + " where mabn ='" + pMabn?.Replace("'", "''") + "' and makb ='" + pMakb?.Replace("'", "''") + "' and madvc ='" + pMadv?.Replace("'", "''") + "' and mapc ='" + pMaphong?.Replace("'", "''") + "'");
			if (oneRow == null)
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Sets dakham and tenmay on the exam rows that match the entity's Mabn and Makb. It uses
		/// the entity, not separate arguments, so entity must be a DmBenhNhan or the cast throws
		/// InvalidCastException.
		/// </summary>
		public bool UpdateDaKham(IEntity entity, bool pChinh, int pDakham, string pTenMay, DateTime pNgayLv)
		{
			bool result = false;
			benhnhan = (DmBenhNhan)entity;
			try
			{
				// ngaykcb is matched by its day, month and year parts, so a row recorded at any
				// time on pNgayLv's calendar day is updated. For example, Day 5 and Month 3
				// compare date_part('day') with '5' and date_part('month') with '3'.
				string cmdText = " update " + ClsTableName.tbl_c_khambenh + " set dakham =:dakham, tenmay =:tenmay where mabn=:mabn       and makb=:makb       and date_part('day',ngaykcb)   = '" + pNgayLv.Day + "'       and date_part('month',ngaykcb) = '" + pNgayLv.Month + "'       and date_part('year',ngaykcb)  = '" + pNgayLv.Year + "'";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				// When pChinh is true the stored value is always 4 and pDakham is ignored.
				cmd.Parameters.Add("dakham", NpgsqlDbType.Integer).Value = ((!pChinh) ? pDakham : 4);
				cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = benhnhan.Mabn;
				cmd.Parameters.Add("makb", NpgsqlDbType.Varchar).Value = benhnhan.Makb;
				cmd.Parameters.Add("tenmay", NpgsqlDbType.Varchar).Value = pTenMay;
				cmd.ExecuteNonQuery();
				result = true;
			}
			catch (Exception ex)
			{
				throw ex;
			}
			return result;
		}

		/// <summary>
		/// Builds the full registration view of a patient by case-insensitive mabn. Every join is
		/// LEFT, so missing lookup rows leave NULL columns rather than dropping the patient. A
		/// patient with several cards, finger rows or registrations produces one row per
		/// combination. Sorting puts the latest card end date, then the latest registration, first,
		/// so callers reading row 0 get the newest.
		/// </summary>
		public DataTable GetTTBenhNhanTheoMaBN(string pMabn)
		{
			dt = new DataTable();
			try
			{
				string cmdText = "SELECT ";
				cmdText += " bn.mabn, holot, ten, (case when vt.vantay is null then 0 else 1 end) as vantay, hinh, ngaysinh, bn.ngaycap, bn.noicap,";
				cmdText += " cast(bn.gioitinh as int), ";
				// Here only gioitinh 1 shows 'Nam'; 0 and NULL show 'Nữ', the reverse default of
				// GetTTBenhNhan.
				cmdText += " (case when bn.gioitinh = 1 then 'Nam' else 'Nữ' end) as gt ,  ";
				cmdText += " bn.diachi, bn.dienthoai, cmnd, bn.email, giayks, bn.noict, bn.diachinoict, bn.mstnoict,";
				cmdText += " bn.macv, tencv, maqg, bn.manghe, tennghe,";
				cmdText += " bn.madt, dt.tendt, bn.matg, tentg, ";
				// The address comes from xa4750 when its id matches maxa, otherwise from the xa,
				// huyen and tinh chain. Since || with any NULL part gives NULL, a partly filled
				// xa4750 row also falls back to the chain.
				cmdText += " bn.maxa, COALESCE(xa4750.viettat, xa.viettat) as viettat, COALESCE((xa4750.tenxa || '-' || xa4750.tenhuyen || '-' || xa4750.tentinh),(xa.tenxa || '-' || huyen.tenhuyen || '-' || tinh.tentinh)) as phuongxa,";
				cmdText += " bn.madtuong, doituong.tendt as tendtuong, doituong.bhyt, bh.mathe, bh.ngaybd, bh.ngaykt, bn.maloaicb, ";
				cmdText += " bh.mabvdk, bvdk.tenbv as tenbvdk, bh.mabvkb, bvkb.tenbv as tenbvkb, bh.manoicap, nc.tennoicap, bh.chuaky, bh.ngaykcb, bn.opc, bn.bhxh,";
				cmdText += " ps.loaiqh, ps.hotenqh, ps.dienthoaiqh, ps.diachiqh, ps.cmndqh, ps.makb, ps.maphong, ps.tuyen, ps.cbsv, COALESCE(ps.bacluong,'') as bacluong, COALESCE(ps.namsinh, 0) as namsinh, ";
				cmdText += " COALESCE(ps.dtss,'') as dtss, COALESCE(ps.mahongheo,'') as mahongheo, ps.bntaikham, ps.ngaymienct, ps.thetam, ";
				cmdText += " ps.huyetap, ps.nhietdo, ps.mach, ps.nhiptho, ps.chieucao, ps.cannang, ps.vongnguc, ps.vongdau,";
				cmdText += " ps.manoigt, ps.noigt, ps.maicdtd, ps.cdoantd, ps.socttd, ps.tungaytd, ps.denngaytd, ps.uutien";
				cmdText = cmdText + " FROM " + ClsTableName.tbl_dmbenhnhan + " AS bn";
				// The subquery yields 1 for each finger row. vantay is 1 whenever one exists, and
				// 0 when the join finds none.
				cmdText = cmdText + " LEFT JOIN (SELECT mabn, 1 as vantay from " + ClsTableName.tbl_dmfinger + ") as vt ON bn.mabn = vt.mabn";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS cv ON bn.macv = cv.macv";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS tg ON bn.matg = tg.matg";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS dt ON bn.madt = dt.madt";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS doituong ON bn.madtuong = doituong.madt ";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmxa4750 + " AS xa4750 ON bn.maxa = xa4750.id";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmxa + " AS xa ON bn.maxa = xa.maxa";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON xa.mahuyen = huyen.mahuyen";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmthebhyt + " AS bh ON bn.mabn = bh.mabn";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvdk ON bh.mabvdk = bvdk.mabv";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvkb ON bh.mabvkb = bvkb.mabv";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS nc ON bh.manoicap = nc.manoicap";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS ps ON bn.mabn = ps.mabn";
				cmdText += " WHERE lower(bn.mabn) =lower(:mabn)";
				cmdText += " ORDER BY bh.ngaykt DESC, ps.ngaydk DESC;";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				cmd.Parameters.Add("mabn", NpgsqlDbType.Varchar).Value = pMabn;
				da = new NpgsqlDataAdapter();
				da.SelectCommand = cmd;
				da.Fill(dt);
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
			return dt;
		}

		/// <summary>
		/// Same shape as GetTTBenhNhanTheoMaBN, but the rows start from the card table and match
		/// mathe without regard to case. A card with no patient row still returns a row with NULL
		/// patient columns. The column order differs (gioitinh comes earlier, email later) and
		/// there is no uutien, so read by name, not by position.
		/// </summary>
		public DataTable GetTTBenhNhanTheoMaThe(string pMaThe)
		{
			dt = new DataTable();
			try
			{
				string cmdText = "SELECT ";
				cmdText += " bn.mabn, holot, ten, (case when vt.vantay is null then 0 else 1 end) as vantay, hinh, ngaysinh, cast(bn.gioitinh as int), bn.ngaycap, bn.noicap,";
				cmdText += " (case when bn.gioitinh = 1 then 'Nam' else 'Nữ' end) as gt ,  ";
				cmdText += " bn.diachi, bn.dienthoai, cmnd, giayks, bn.noict, bn.diachinoict, bn.mstnoict,";
				cmdText += " bn.macv, tencv, maqg, bn.manghe, tennghe,";
				cmdText += " bn.madt, dt.tendt, bn.matg, tentg, ";
				cmdText += " bn.maxa, COALESCE(xa4750.viettat, xa.viettat) as viettat, COALESCE((xa4750.tenxa || '-' || xa4750.tenhuyen || '-' || xa4750.tentinh),(xa.tenxa || '-' || huyen.tenhuyen || '-' || tinh.tentinh)) as phuongxa,";
				cmdText += " bn.madtuong, doituong.tendt as tendtuong, doituong.bhyt, bh.mathe, bh.ngaybd, bh.ngaykt, bn.maloaicb, ";
				cmdText += " bh.mabvdk, bvdk.tenbv as tenbvdk, bh.mabvkb, bvkb.tenbv as tenbvkb, bh.manoicap, nc.tennoicap, bh.chuaky, bh.ngaykcb, bn.opc, bn.email, bn.bhxh,";
				cmdText += " ps.loaiqh, ps.hotenqh, ps.dienthoaiqh, ps.diachiqh, ps.cmndqh, ps.makb, ps.maphong, ps.tuyen, ps.cbsv, COALESCE(ps.bacluong,'') as bacluong, COALESCE(ps.namsinh, 0) as namsinh,";
				cmdText += " COALESCE(ps.dtss,'') as dtss, COALESCE(ps.mahongheo,'') as mahongheo, ps.bntaikham, ps.ngaymienct, ps.thetam, ";
				cmdText += " ps.huyetap, ps.nhietdo, ps.mach, ps.nhiptho, ps.chieucao, ps.cannang, ps.vongnguc, ps.vongdau,";
				cmdText += " ps.manoigt, ps.noigt, ps.maicdtd, ps.cdoantd, ps.socttd, ps.tungaytd, ps.denngaytd";
				cmdText = cmdText + " FROM  " + ClsTableName.tbl_dmthebhyt + " AS bh ";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmbenhnhan + " AS bn ON bh.mabn = bn.mabn";
				cmdText = cmdText + " LEFT JOIN (SELECT mabn, 1 as vantay from " + ClsTableName.tbl_dmfinger + ") as vt ON bn.mabn = vt.mabn";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS cv ON bn.macv = cv.macv";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS tg ON bn.matg = tg.matg";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS dt ON bn.madt = dt.madt";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS doituong ON bn.madtuong = doituong.madt ";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmxa4750 + " AS xa4750 ON bn.maxa = xa4750.id";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmxa + " AS xa ON bn.maxa = xa.maxa";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON xa.mahuyen = huyen.mahuyen";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvdk ON bh.mabvdk = bvdk.mabv";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvkb ON bh.mabvkb = bvkb.mabv";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS nc ON bh.manoicap = nc.manoicap";
				// Registrations are joined through the card's mabn, because bn may be NULL here.
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_c_psdangky + " AS ps ON bh.mabn = ps.mabn";
				cmdText += " WHERE lower(bh.mathe) =lower(:mathe)";
				cmdText += " ORDER BY bh.ngaykt DESC, ps.ngaydk DESC;";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				cmd.Parameters.Add("mathe", NpgsqlDbType.Varchar).Value = pMaThe;
				da = new NpgsqlDataAdapter();
				da.SelectCommand = cmd;
				da.Fill(dt);
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
			return dt;
		}

		/// <summary>
		/// Returns the patient of the card row with the latest ngaycuoi for this exact mathe, or ""
		/// when none matches. A null pMaThe is sent as "".
		/// </summary>
		public string GetMaBn(string pMaThe)
		{
			string result = "";
			string cmdText = "SELECT mabn from " + ClsTableName.tbl_dmthebhyt;
			cmdText += " where mathe = :mathe ORDER BY ngaycuoi DESC LIMIT 1";
			cmd = new NpgsqlCommand(cmdText, base.bsConn);
			cmd.Parameters.AddWithValue("mathe", pMaThe ?? "");
			return cmd.ExecuteScalar()?.ToString() ?? "";
		}

		/// <summary>
		/// True when the inherited GetOneRowH returns a non-empty row for this id in the xa4750
		/// table. Null or empty counts as not found.
		/// </summary>
		public bool CheckMaxa(string pMaxa)
		{
			bool result = false;
			string sql = " select id ";
			sql = sql + " from " + ClsTableName.tbl_dmxa4750;
			sql = sql + " where id = '" + pMaxa?.Replace("'", "''") + "'";
			Hashtable oneRowH = GetOneRowH(sql);
			if (oneRowH != null && oneRowH.Count > 0)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Checks room transfers by makb alone, so any patient's transfer under that visit code
		/// makes this true.
		/// </summary>
		public bool CheckBNChuyenPhong(string pMakb)
		{
			bool result = false;
			string sql = "SELECT mabn FROM " + ClsTableName.tbl_c_chuyenphong + " WHERE makb = '" + pMakb?.Replace("'", "''") + "'";
			Hashtable oneRowH = GetOneRowH(sql);
			if (oneRowH != null && oneRowH.Count > 0)
			{
				result = true;
			}
			else
			{
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Lists the rooms this patient has passed through during the visit, oldest ngaykcb first.
		/// Rows with xoa other than '0' are left out, as are rows whose sott is 0 or NULL, since
		/// COALESCE turns NULL into 0.
		/// </summary>
		public DataTable GetPhongPass(string pMabn, string pMakb)
		{
			dt = new DataTable();
			try
			{
				string cmdText = " select kb.maphong, ph.tenphong, kb.dakham ";
				cmdText = cmdText + " from " + ClsTableName.tbl_c_khambenh + " kb ";
				cmdText = cmdText + " left join " + ClsTableName.tbl_dmphong + " as ph on kb.maphong = ph.maphong";
				cmdText += " where kb.mabn =:mabn";
				cmdText += "   and kb.makb =:makb";
				cmdText += "   and kb.xoa = '0'";
				cmdText += "   and COALESCE(kb.sott, 0) <> 0 ";
				cmdText += " order by kb.ngaykcb";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				cmd.Parameters.AddWithValue("mabn", pMabn);
				cmd.Parameters.AddWithValue("makb", pMakb);
				da = new NpgsqlDataAdapter(cmd);
				da.Fill(dt);
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
			return dt;
		}

		/// <summary>
		/// All patients with xuatnt 0 or NULL and ttbenhnhan 0, ordered by mabn.
		/// </summary>
		public DataTable InDSBenhNhan()
		{
			dt = new DataTable();
			try
			{
				string cmdText = "SELECT bn.mabn, (holot || ' ' || ten) as hoten, bn.ngaysinh,";
				cmdText += " bn.diachi, bn.noict, cb.tenloaicb";
				cmdText = cmdText + " FROM " + ClsTableName.tbl_dmbenhnhan + " AS bn";
				cmdText = cmdText + " LEFT JOIN  " + ClsTableName.tbl_dmloaicb + " AS cb ON bn.maloaicb = cb.maloaicb";
				cmdText += " WHERE COALESCE(bn.xuatnt, 0) = 0 and bn.ttbenhnhan = 0";
				cmdText += " ORDER BY bn.mabn ASC";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				da = new NpgsqlDataAdapter();
				da.SelectCommand = cmd;
				// The table name is set before Fill so that consumers looking the table up as
				// "benhnhan" find it.
				dt.TableName = "benhnhan";
				da.Fill(dt);
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
			return dt;
		}

		/// <summary>
		/// Returns at most 100 patients, highest mabn first, excluding ttbenhnhan 2 and empty or
		/// NULL madtuong. Unlike GetTTBenhNhanTheoMaBN, the address here comes only from the xa
		/// chain.
		/// </summary>
		public DataTable GetDSBenhNhan(string pMaBn, string pDoiTuong)
		{
			dt = new DataTable();
			try
			{
				string cmdText = "SELECT bn.mabn, holot, ten, (holot || ' ' || ten) as hoten, hinh, ngaysinh,";
				cmdText += " cast(bn.gioitinh as int), (case when bn.gioitinh = 0 then 'Nữ' else 'Nam' end) as gt, ";
				cmdText += " (CASE WHEN (CURRENT_DATE - ngaysinh)= 0 THEN 1 ";
				cmdText += " WHEN (CURRENT_DATE - ngaysinh)<30 THEN (CURRENT_DATE - ngaysinh)";
				cmdText += " WHEN ((CURRENT_DATE - ngaysinh)>=30 AND (CURRENT_DATE - ngaysinh)<= 2160) THEN (CURRENT_DATE - ngaysinh)/30";
				cmdText += " ELSE (date_part('year', CURRENT_DATE) - date_part('year', ngaysinh)) END) as tuoi,";
				cmdText += " (CASE WHEN (CURRENT_DATE - ngaysinh)<30 THEN 3";
				cmdText += " WHEN ((CURRENT_DATE - ngaysinh)>=30 AND (CURRENT_DATE - ngaysinh)<= 2160) THEN 2";
				cmdText += " ELSE 1 END) as id,";
				cmdText += " (CASE WHEN (CURRENT_DATE - ngaysinh)<30 THEN 'Ngày'";
				cmdText += " WHEN ((CURRENT_DATE - ngaysinh)>=30 AND (CURRENT_DATE - ngaysinh)<= 2160) THEN 'Tháng'";
				cmdText += " ELSE 'Tuổi' END) as dvttuoi,";
				cmdText += " bn.diachi, bn.dienthoai, cmnd, giayks, noict,";
				cmdText += " bn.macv, tencv, maqg, bn.manghe, tennghe,";
				cmdText += " bn.madt, dt.tendt, bn.matg,tentg, ";
				cmdText += " bn.maxa, viettat, (tenxa || '-' || tenhuyen || '-' || tentinh) as phuongxa,";
				cmdText += " bh.mathe, bh.ngaybd, bh.ngaykt, bh.mabvdk, bv.tenbv as tenbvdk, bh.mabvkb, bvk.tenbv as tenbvkb,";
				cmdText += " COALESCE(bn.madtuong, '') as madtuong, doituong.tendt as tendtuong, bh.manoicap, nc.tennoicap,  ";
				cmdText += " cast(bn.ttbenhnhan as int) as ttbenhnhan, COALESCE(doituong.bhyt, 0) as bhyt";
				cmdText = cmdText + " FROM " + ClsTableName.tbl_dmbenhnhan + " AS bn";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmdantoc + " AS dt ON bn.madt = dt.madt";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmtongiao + " AS tg ON bn.matg = tg.matg";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmnghe + " AS nghe ON bn.manghe = nghe.manghe";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmchucvu + " AS cv ON bn.macv = cv.macv";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmdoituong + " AS doituong ON bn.madtuong = doituong.madt ";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmxa + " AS xa ON bn.maxa = xa.maxa";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmhuyen + " AS huyen ON xa.mahuyen = huyen.mahuyen";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmtinh + " AS tinh ON huyen.matinh = tinh.matinh";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmthebhyt + " AS bh ON bn.mabn = bh.mabn";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bv ON bh.mabvdk = bv.mabv";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmbenhvien + " AS bvk ON bh.mabvkb = bvk.mabv";
				cmdText = cmdText + " LEFT JOIN " + ClsTableName.tbl_dmnoicapthe + " AS nc ON bh.manoicap = nc.manoicap";
				cmdText += " WHERE COALESCE(bn.xuatnt, 0) = 0 and bn.ttbenhnhan != 2 and COALESCE(madtuong,'') != ''";
				// Only "" skips the mabn filter. A null pMaBn adds it and binds "", so it matches
				// mabn = ''.
				if (pMaBn != "")
				{
					cmdText += " and bn.mabn = :mabn";
				}
				// pDoiTuong "1" keeps bhyt 1 or 2, and "0" keeps bhyt 0 or NULL. Any other value,
				// such as "" or null, adds no filter.
				if (pDoiTuong == "1")
				{
					cmdText += " and (COALESCE(doituong.bhyt, 0) in (1, 2) )";
				}
				if (pDoiTuong == "0")
				{
					cmdText += " and COALESCE(doituong.bhyt, 0) = 0 ";
				}
				cmdText += " ORDER BY bn.mabn DESC";
				cmdText += " LIMIT 100";
				cmd = new NpgsqlCommand(cmdText, base.bsConn);
				if (pMaBn != "")
				{
					cmd.Parameters.AddWithValue("mabn", pMaBn ?? "");
				}
				da = new NpgsqlDataAdapter();
				da.SelectCommand = cmd;
				da.Fill(dt);
			}
			catch (NpgsqlException ex)
			{
				throw ex;
			}
			return dt;
		}
	}
}
