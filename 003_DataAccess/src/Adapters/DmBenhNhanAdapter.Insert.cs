/*
 * Saves one patient registration to PostgreSQL inside a single transaction opened on bsConn. It
 * first inserts or updates the patient's master row in tbl_dmbenhnhan, then takes one of two
 * paths. When pDanhSach is set and the kskhopdong.dangky parameter is "1", it writes only a
 * tbl_c_psdangkyksk row and its tbl_c_chidinhclsksk lines. Otherwise it writes the visit and
 * examination rows, the queue number, the insurance card, the counters, the fee lines, and any
 * site-specific booking and diagnosis updates. Every write receives trans, so all of them commit
 * or roll back together. The members trans, benhnhan, arrField, cmd and dt are overwritten on each
 * call and are shared by every call on the instance.
 */
using System;
using System.Data;
using Npgsql;
using NpgsqlTypes;
using DataAccess.Entities;
using LibraryApp;

namespace DataAccess.Adapters
{
    /// <summary>
    /// Datamanager cho module "Đăng ký bệnh nhân".
    /// </summary>
    public partial class DmBenhNhanAdapter : PgFunctions
    {      
        /// <summary>
        /// Thêm bệnh nhân
        /// </summary>
        /// <param name="entity">entity</param>
        public bool Insert(IEntity entity, bool pStt, bool pDanhSach)
        {
            // Stays false until the commit succeeds. The catch block rethrows, so the method
            // either returns true or throws, and never returns false.
            bool result = false;
            try
            {
                // The transaction is kept in the member trans, and every later PgInsert, PgUpdate,
                // PgDelete and NpgsqlCommand receives it. It must be opened before any of those
                // calls.
                trans = bsConn.BeginTransaction();

                // The cast throws InvalidCastException when entity is not a DmBenhNhan. The
                // patient is kept in the member benhnhan, which the rest of the method reads.
                benhnhan = (DmBenhNhan)entity;

                // A null result from GetOneRow means tbl_dmbenhnhan has no row for this mabn, so a
                // new master row is inserted. Any other result sends control to the update
                // branches below.
                if (GetOneRow("SELECT mabn FROM " + ClsTableName.tbl_dmbenhnhan, "mabn", benhnhan.Mabn) == null)
                {
                    // These 32 column names pair by position with the 32 values in the next call.
                    // Adding or removing a column means changing the value at the same position.
                    arrField = new string[] { "mabn", "holot", "ten", "hinh", "ngaysinh", "gioitinh", "diachi", "dienthoai", "cmnd", "giayks", "noict", "macv", "maqg", "manghe", "madt", "matg", "maxa",
                        "madtuong", "thamgiabh", "maloaicb", "ttbenhnhan", "diachinoict", "opc", "mstnoict", "bophan_ksk", "chucdanh_ksk", "ghichu_ksk", "email", "bhxh", "nhom_mau", "ngaycap", "noicap" };
                    // A new master row gets every field, including hinh, email, bhxh and nhom_mau,
                    // which some update branches leave out.
                    PgInsert(ClsTableName.tbl_dmbenhnhan, arrField, new object[] { benhnhan.Mabn, benhnhan.Holot, benhnhan.Ten, benhnhan.Hinh, benhnhan.Ngaysinh, benhnhan.Gioitinh, benhnhan.Diachi, benhnhan.Dienthoai, benhnhan.Cmnd,
                        benhnhan.Giayks, benhnhan.Noict, benhnhan.Macv, benhnhan.Maqg, benhnhan.Manghe, benhnhan.Madt, benhnhan.Matg, benhnhan.Maxa, benhnhan.Madtuong, benhnhan.Thamgiabh, benhnhan.Maloaicb,
                        benhnhan.Ttbenhnhan, benhnhan.DiaChiNoict, benhnhan.Opc, benhnhan.Mstnoict, benhnhan.Bophan_ksk, benhnhan.Chucdanh_ksk, benhnhan.Ghichu_ksk, benhnhan.Email, benhnhan.Bhxh, benhnhan.NhomMau, benhnhan.Ngaycap, benhnhan.Noicap }, trans);
                }
                else
                {
                    // An existing patient is updated with one of four column sets, chosen by
                    // pDanhSach and by whether a card row exists. With pDanhSach true, the update
                    // writes mstnoict and the three _ksk columns but leaves hinh, email, bhxh and
                    // nhom_mau as stored. With pDanhSach false, it writes hinh but leaves
                    // mstnoict, the _ksk columns, email, bhxh and nhom_mau as stored.
                    if (pDanhSach)
                    {
                        // When tbl_dmthebhyt already holds a row for this mabn, madtuong is
                        // dropped from the update below, so the master row keeps its stored
                        // madtuong.
                        if (GetOneRow("SELECT mabn FROM " + ClsTableName.tbl_dmthebhyt, "mabn", benhnhan.Mabn) == null)
                        {
                            // This set includes madtuong because no card row exists yet.
                            arrField = new string[] { "mabn", "holot", "ten", "ngaysinh", "gioitinh", "diachi", "dienthoai", "cmnd", "giayks", "noict", "macv", "maqg", "manghe", "madt", "matg", "maxa", "madtuong",
                                "thamgiabh", "maloaicb", "ttbenhnhan", "diachinoict", "opc", "mstnoict", "bophan_ksk", "chucdanh_ksk", "ghichu_ksk", "ngaycap", "noicap" };
                            // The key column "mabn" also appears first in arrField, with
                            // benhnhan.Mabn first in the values. The values must stay in the same
                            // order as the columns.
                            PgUpdate(ClsTableName.tbl_dmbenhnhan, new string[] { "mabn" }, arrField, new object[] { benhnhan.Mabn, benhnhan.Holot, benhnhan.Ten, benhnhan.Ngaysinh, benhnhan.Gioitinh, benhnhan.Diachi, benhnhan.Dienthoai, benhnhan.Cmnd,
                                benhnhan.Giayks, benhnhan.Noict, benhnhan.Macv, benhnhan.Maqg, benhnhan.Manghe, benhnhan.Madt, benhnhan.Matg, benhnhan.Maxa, benhnhan.Madtuong, benhnhan.Thamgiabh, benhnhan.Maloaicb,
                                benhnhan.Ttbenhnhan, benhnhan.DiaChiNoict, benhnhan.Opc, benhnhan.Mstnoict, benhnhan.Bophan_ksk, benhnhan.Chucdanh_ksk, benhnhan.Ghichu_ksk, benhnhan.Ngaycap, benhnhan.Noicap }, trans);
                        }
                        else
                        {
                            // This is the same column set as above minus madtuong.
                            arrField = new string[] { "mabn", "holot", "ten", "ngaysinh", "gioitinh", "diachi", "dienthoai", "cmnd", "giayks", "noict", "macv", "maqg", "manghe", "madt", "matg", "maxa",
                                "thamgiabh", "maloaicb", "ttbenhnhan", "diachinoict", "opc", "mstnoict", "bophan_ksk", "chucdanh_ksk", "ghichu_ksk", "ngaycap", "noicap" };
                            // The value array skips Madtuong, keeping each remaining value aligned
                            // with its column.
                            PgUpdate(ClsTableName.tbl_dmbenhnhan, new string[] { "mabn" }, arrField, new object[] { benhnhan.Mabn, benhnhan.Holot, benhnhan.Ten, benhnhan.Ngaysinh, benhnhan.Gioitinh, benhnhan.Diachi, benhnhan.Dienthoai, benhnhan.Cmnd,
                                benhnhan.Giayks, benhnhan.Noict, benhnhan.Macv, benhnhan.Maqg, benhnhan.Manghe, benhnhan.Madt, benhnhan.Matg, benhnhan.Maxa, benhnhan.Thamgiabh, benhnhan.Maloaicb, benhnhan.Ttbenhnhan,
                                benhnhan.DiaChiNoict, benhnhan.Opc, benhnhan.Mstnoict, benhnhan.Bophan_ksk, benhnhan.Chucdanh_ksk, benhnhan.Ghichu_ksk, benhnhan.Ngaycap, benhnhan.Noicap }, trans);                            
                        }
                    }
                    else
                    {
                        // This is the same card test as the pDanhSach path. Here the column lists
                        // carry hinh instead of mstnoict and the _ksk columns.
                        if (GetOneRow("SELECT mabn FROM " + ClsTableName.tbl_dmthebhyt, "mabn", benhnhan.Mabn) == null)
                        {
                            // This set includes madtuong, because the patient has no card row.
                            arrField = new string[] { "mabn", "holot", "ten", "hinh", "ngaysinh", "gioitinh", "diachi", "dienthoai", "cmnd", "giayks", "noict", "macv", "maqg", "manghe", "madt", "matg", "maxa",
                                "madtuong", "thamgiabh", "maloaicb", "ttbenhnhan", "diachinoict", "opc", "ngaycap", "noicap" };
                            PgUpdate(ClsTableName.tbl_dmbenhnhan, new string[] { "mabn" }, arrField, new object[] { benhnhan.Mabn, benhnhan.Holot, benhnhan.Ten, benhnhan.Hinh, benhnhan.Ngaysinh, benhnhan.Gioitinh, benhnhan.Diachi,
                                benhnhan.Dienthoai, benhnhan.Cmnd, benhnhan.Giayks, benhnhan.Noict, benhnhan.Macv, benhnhan.Maqg, benhnhan.Manghe, benhnhan.Madt, benhnhan.Matg, benhnhan.Maxa, benhnhan.Madtuong, benhnhan.Thamgiabh,
                                benhnhan.Maloaicb, benhnhan.Ttbenhnhan, benhnhan.DiaChiNoict, benhnhan.Opc, benhnhan.Ngaycap, benhnhan.Noicap }, trans);
                        }
                        else
                        {
                            // This set drops madtuong, because the patient already has a card row.
                            arrField = new string[] { "mabn", "holot", "ten", "hinh", "ngaysinh", "gioitinh", "diachi", "dienthoai", "cmnd", "giayks", "noict", "macv", "maqg", "manghe", "madt", "matg", "maxa",
                                "thamgiabh", "maloaicb", "ttbenhnhan", "diachinoict", "opc", "ngaycap", "noicap" };
                            PgUpdate(ClsTableName.tbl_dmbenhnhan, new string[] { "mabn" }, arrField, new object[] { benhnhan.Mabn, benhnhan.Holot, benhnhan.Ten, benhnhan.Hinh, benhnhan.Ngaysinh, benhnhan.Gioitinh, benhnhan.Diachi, benhnhan.Dienthoai,
                                benhnhan.Cmnd, benhnhan.Giayks, benhnhan.Noict, benhnhan.Macv, benhnhan.Maqg, benhnhan.Manghe, benhnhan.Madt, benhnhan.Matg, benhnhan.Maxa, benhnhan.Thamgiabh, benhnhan.Maloaicb, benhnhan.Ttbenhnhan,
                                benhnhan.DiaChiNoict, benhnhan.Opc, benhnhan.Ngaycap, benhnhan.Noicap }, trans);
                        }
                    }
                }

                // The short path runs only when pDanhSach is true and the parameter is exactly
                // "1". Any other parameter value, or pDanhSach false, falls through to the full
                // registration in the else block.
                if ((pDanhSach) && (LibraryApp.ClsThamSo.GetThamSo("kskhopdong.dangky") == "1"))
                {
                    // Psdangky is read here without a null check, so it must be set on this path.
                    // dadangky is always written as 0.
                    PgInsert(ClsTableName.tbl_c_psdangkyksk, new string[] { "mabn", "ngaydk", "madv", "maphong", "taikhoan", "tenmay", "thangkt", "namkt", "madvhd", "dadangky", "madt" },
                                                             new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["ngaydk"], benhnhan.Psdangky["madv"], benhnhan.Psdangky["maphong"], benhnhan.Psdangky["taikhoan"],
                                                                            benhnhan.Psdangky["tenmay"], benhnhan.Psdangky["thangkt"], benhnhan.Psdangky["namkt"], benhnhan.Psdangky["madvhd"], 0, benhnhan.Psdangky["madt"] }, trans);

                    //Cận lâm sàng công khám
                    if (benhnhan.Congkham != null)
                    {
                        // The line reuses the visit's ngaydk as ngaykcb and tienck as dongia, with
                        // macls taken from Congkham.
                        PgInsert(ClsTableName.tbl_c_chidinhclsksk, new string[] { "mabn", "macls", "ngaykcb", "dongia", "thangkt", "namkt", "madvhd" },
                                                                   new object[] { benhnhan.Psdangky["mabn"], benhnhan.Congkham["macls"], benhnhan.Psdangky["ngaydk"], benhnhan.Psdangky["tienck"], benhnhan.Psdangky["thangkt"],
                                                                                  benhnhan.Psdangky["namkt"], benhnhan.Psdangky["madvhd"] }, trans);
                    }

                    //Cận lâm sàng chỉ định
                    if ((benhnhan.Chidinhcls != null) && (benhnhan.Chidinhcls.Rows.Count > 0))
                    {
                        // Each row of Chidinhcls adds one line with its own macls and dongia. The
                        // visit fields come from Psdangky. A null or empty table adds nothing.
                        foreach (DataRow dr in benhnhan.Chidinhcls.Rows)
                        {
                            PgInsert(ClsTableName.tbl_c_chidinhclsksk, new string[] { "mabn", "macls", "ngaykcb", "dongia", "thangkt", "namkt", "madvhd" },
                                                                       new object[] { benhnhan.Psdangky["mabn"], dr["macls"], benhnhan.Psdangky["ngaydk"], dr["dongia"], benhnhan.Psdangky["thangkt"],
                                                                                      benhnhan.Psdangky["namkt"], benhnhan.Psdangky["madvhd"] }, trans);
                        }
                    }
                }
                else
                {
                    //Điều chỉnh số thứ tự khám
                    double sott = 0;
                    // With pStt, the queue number is taken as given from Psdangky["sott"].
                    // Otherwise it is one above GetMaxStt for the room, so a room whose highest
                    // number is 14 gives 15. A missing maphong is passed as "".
                    if (pStt)
                    {
                        sott = Convert.ToDouble(benhnhan.Psdangky["sott"]);

                        // The row is matched on both hisid (the patient's mabn) and mgnthisid. It
                        // is marked dadangky 1, and specialityid is set to the visit's madv.
                        PgUpdate("datlichkham.dangkykol", new string[] { "hisid", "mgnthisid" }, new string[] { "hisid", "mgnthisid", "dadangky", "specialityid" }, new object[] { benhnhan.Mabn, benhnhan.Mgnthisid, 1, benhnhan.Psdangky["madv"] }, trans);
                    }
                    else
                        sott = GetMaxStt(benhnhan.Psdangky["maphong"]?.ToString() ?? "") + 1;

                    // The visit, examination and room-counter writes below happen only when
                    // Psdangky is present.
                    if (benhnhan.Psdangky != null)
                    {
                        // The columns pair by position with the values in the next call. maphongbd
                        // receives the same maphong value as maphong.
                        string[] arrField2 = new string[] { "mabn", "makb", "sott", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "manoicap", "macc", "madt", "tuoi", "dvttuoi",
                            "noigt", "cdoantd", "loaiqh", "hotenqh", "diachiqh", "dienthoaiqh", "huyetap", "mach", "nhiptho", "tienck", "khamdv", "ngaydk", "madv", "maphong", "taikhoan",
                            "tenmay", "thangkt", "namkt", "chieucao", "vongdau", "vongnguc", "cannang", "nhietdo", "tuyen", "themoi", "cothe", "luongtt", "tienthu", "manoigt", "psphaitra", "hangbv",
                            "ptthu", "uutien", "tngt", "cbsv", "madvhd", "vanchuyen", "tienthu_ktc", "bacluong", "namsinh", "tuyenbv", "dtss", "mienchitra", "mahongheo", "ptngansach", "cv2384",
                            "giaychungsinh", "giayxacnhan", "bntaikham","maicdtd","maphonghd","dieutriopc","ngaymienct","cmndqh","loaibn","ngay5nam", "socttd", "tungaytd", "denngaytd", "mathe_gh", "ngaybd_gh", "ngaykt_gh","maphongbd","sdnguonkhac","thetam","tuyenxml","benhnhan_lao","mabv_dieutri_lao","ngaychungnhan_lao","nguycotenga","sangloctenga","quetcccd","trangthaichuyentuyen","giayxacnhancutru","giayluu","giayluuchuyentuyen","tinhtrang" };
                        // sott is the computed queue number, not Psdangky["sott"]. The last value
                        // inverts tinhtrang: "0" stores 1, and any other value, including null,
                        // stores 0.
                        PgInsert(ClsTableName.tbl_c_psdangky, arrField2, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], sott, benhnhan.Psdangky["mathe"], benhnhan.Psdangky["ngaybd"],
                            benhnhan.Psdangky["ngaykt"], benhnhan.Psdangky["mabvdk"], benhnhan.Psdangky["mabvkb"], benhnhan.Psdangky["manoicap"], benhnhan.Psdangky["macc"], benhnhan.Psdangky["madt"],
                            benhnhan.Psdangky["tuoi"], benhnhan.Psdangky["dvttuoi"], benhnhan.Psdangky["noigt"], benhnhan.Psdangky["cdoantd"], benhnhan.Psdangky["loaiqh"], benhnhan.Psdangky["hotenqh"],
                            benhnhan.Psdangky["diachiqh"], benhnhan.Psdangky["dienthoaiqh"], benhnhan.Psdangky["huyetap"], benhnhan.Psdangky["mach"], benhnhan.Psdangky["nhiptho"], benhnhan.Psdangky["tienck"],
                            benhnhan.Psdangky["khamdv"], benhnhan.Psdangky["ngaydk"], benhnhan.Psdangky["madv"], benhnhan.Psdangky["maphong"], benhnhan.Psdangky["taikhoan"], benhnhan.Psdangky["tenmay"],
                            benhnhan.Psdangky["thangkt"], benhnhan.Psdangky["namkt"], benhnhan.Psdangky["chieucao"], benhnhan.Psdangky["vongdau"], benhnhan.Psdangky["vongnguc"], benhnhan.Psdangky["cannang"],
                            benhnhan.Psdangky["nhietdo"], benhnhan.Psdangky["tuyen"], benhnhan.Psdangky["themoi"], benhnhan.Psdangky["cothe"], benhnhan.Psdangky["luongtt"], benhnhan.Psdangky["tienthu"], benhnhan.Psdangky["manoigt"], benhnhan.Psdangky["psphaitra"],
                            benhnhan.Psdangky["hangbv"], benhnhan.Psdangky["ptthu"], benhnhan.Psdangky["uutien"], benhnhan.Psdangky["tngt"], benhnhan.Psdangky["cbsv"], benhnhan.Psdangky["madvhd"],
                            benhnhan.Psdangky["vanchuyen"], benhnhan.Psdangky["tienthu_ktc"], benhnhan.Psdangky["bacluong"], benhnhan.Psdangky["namsinh"],
                            benhnhan.Psdangky["tuyenbv"], benhnhan.Psdangky["dtss"], benhnhan.Psdangky["mienchitra"], benhnhan.Psdangky["mahongheo"], benhnhan.Psdangky["ptngansach"], benhnhan.Psdangky["cv2384"],
                            benhnhan.Psdangky["giaychungsinh"], benhnhan.Psdangky["giayxacnhan"], benhnhan.Psdangky["bntaikham"], benhnhan.Psdangky["maicdtd"],
                            benhnhan.Psdangky["maphonghd"], benhnhan.Psdangky["dieutriopc"], benhnhan.Psdangky["ngaymienct"],
                            benhnhan.Psdangky["cmndqh"], benhnhan.Psdangky["loaibn"], benhnhan.Psdangky["ngay5nam"], benhnhan.Psdangky["socttd"], benhnhan.Psdangky["tungaytd"],
                            benhnhan.Psdangky["denngaytd"], benhnhan.Psdangky["mathe_gh"], benhnhan.Psdangky["ngaybd_gh"], benhnhan.Psdangky["ngaykt_gh"],benhnhan.Psdangky["maphong"],
                            benhnhan.Psdangky["sdnguonkhac"], benhnhan.Psdangky["thetam"],benhnhan.Psdangky["tuyenxml"],benhnhan.Psdangky["benhnhan_lao"],benhnhan.Psdangky["mabv_dieutri_lao"],benhnhan.Psdangky["ngaychungnhan_lao"],
                            benhnhan.Psdangky["nguycotenga"],benhnhan.Psdangky["sangloctenga"],benhnhan.Psdangky["quetcccd"],benhnhan.Psdangky["trangthaichuyentuyen"],
                            benhnhan.Psdangky["giayxacnhancutru"], benhnhan.Psdangky["giayluu"], benhnhan.Psdangky["giayluuchuyentuyen"],
                             ((benhnhan.Psdangky["tinhtrang"]?.ToString() ?? "") == "0" ? 1 : 0) }, trans);

                        // The examination row shares mabn, makb and sott with the visit row, so
                        // the two rows can be matched.
                        string[] arrField3 = new string[] { "mabn", "makb", "sott", "ngaykcb", "madv", "maphong", "huyetap", "nhietdo", "mach", "nhiptho", "chieucao", "cannang", "vongdau", "vongnguc", "tinhtrang", "thangkt", "namkt", "tenmay", "hb", "fio2" };
                        // Unlike the visit row, tinhtrang is copied here unchanged, and ngaydk is
                        // stored as ngaykcb.
                        PgInsert(ClsTableName.tbl_c_khambenh, arrField3, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], sott, benhnhan.Psdangky["ngaydk"], benhnhan.Psdangky["madv"], benhnhan.Psdangky["maphong"],
                            benhnhan.Psdangky["huyetap"], benhnhan.Psdangky["nhietdo"], benhnhan.Psdangky["mach"], benhnhan.Psdangky["nhiptho"], benhnhan.Psdangky["chieucao"], benhnhan.Psdangky["cannang"],
                            benhnhan.Psdangky["vongdau"], benhnhan.Psdangky["vongnguc"], benhnhan.Psdangky["tinhtrang"], benhnhan.Psdangky["thangkt"], benhnhan.Psdangky["namkt"], benhnhan.Psdangky["tenmay"], benhnhan.Psdangky["hb"], benhnhan.Psdangky["fio2"] }, trans);

                        //Update số theo phòng
                        string sql = "";
                        // succhua only ever rises to the new queue number. If succhua is 12 and
                        // sott is 15, it becomes 15. If sott is 10, the WHERE clause matches
                        // nothing and 12 stays.
                        sql += " update " + ClsTableName.tbl_dmphong;
                        sql += " set succhua = :succhua";
                        sql += " where maphong = :maphong and succhua <:succhua";

                        // The command is bound to trans, so the counter change rolls back with the
                        // rest.
                        cmd = new NpgsqlCommand(sql, bsConn, trans);
                        // A null maphong becomes "", which matches a room only if one has an empty
                        // code.
                        cmd.Parameters.Add("maphong", NpgsqlDbType.Varchar).Value = benhnhan.Psdangky["maphong"]?.ToString() ?? "";
                        cmd.Parameters.Add("succhua", NpgsqlDbType.Numeric).Value = sott;
                        cmd.ExecuteNonQuery();
                    }

                    //Nếu có thẻ BHYT
                    if (benhnhan.Dmthebhyt[1].ToString() != "")
                    {
                        // Dmthebhyt is an object array aligned with these 11 columns, so element 0
                        // is mabn and element 1 is mathe. The card is processed only when element
                        // 1 is non-empty.
                        string[] arrFieldInsert = new string[] { "mabn", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb", "manoicap", "macc", "namkt", "themoi", "khoa" };
                        // The card table is searched by element 0. The card row is inserted when
                        // absent and otherwise updated, with mabn as the key.
                        if (GetOneRow("select mabn from " + ClsTableName.tbl_dmthebhyt, "mabn", benhnhan.Dmthebhyt[0]?.ToString() ?? "") == null)
                            PgInsert(ClsTableName.tbl_dmthebhyt, arrFieldInsert, benhnhan.Dmthebhyt, trans);
                        else
                            PgUpdate(ClsTableName.tbl_dmthebhyt, new string[] { "mabn" }, arrFieldInsert, benhnhan.Dmthebhyt, trans);
                    }

                    //Số bệnh nhân
                    if (benhnhan.Sobn != null)
                    {
                        // Sobn's three values align with mabn, tam and dacap. mabn is the key
                        // column.
                        string[] arrFieldUpdateSobn = new string[] { "mabn", "tam", "dacap" };
                        PgUpdate(ClsTableName.tbl_c_sobn, new string[] { "mabn" }, arrFieldUpdateSobn, benhnhan.Sobn, trans);
                    }

                    //Số khám bệnh
                    if (benhnhan.Sokb != null)
                    {
                        // Sokb's three values align with makb, tam and dacap. makb is the key
                        // column.
                        string[] arrFieldUpdateSokb = new string[] { "makb", "tam", "dacap" };
                        PgUpdate(ClsTableName.tbl_c_sokb, new string[] { "makb" }, arrFieldUpdateSokb, benhnhan.Sokb, trans);
                    }

                    //Công khám
                    if (benhnhan.Congkham != null)
                    {
                        //tính tiền khám
                        if ((benhnhan.Congkham["tygia"]?.ToString() ?? "") == "0")
                        {
                            // The reference price is giabh when Bhyt is 1 or 2, and giadan
                            // otherwise. A null becomes 0.
                            object giadan = (benhnhan.Bhyt == 1 || benhnhan.Bhyt == 2 ? benhnhan.Congkham["giabh"] : benhnhan.Congkham["giadan"]) ?? 0;
                            // Prefixing "0" lets empty or DBNull values convert as 0. For example,
                            // 150000 becomes "0150000" and converts to 150000, while DBNull
                            // becomes "0" and converts to 0.
                            giadan = Math.Round(Convert.ToDouble("0" + giadan), 2);
                            // A DBNull giabh is stored as 0. Any other value is rounded to two
                            // decimals.
                            object giabh = benhnhan.Congkham["giabh"] == DBNull.Value ? 0 : Math.Round(Convert.ToDouble(benhnhan.Congkham["giabh"]), 2);

                            // These 25 columns pair by position with the values in the next call.
                            string[] arrField21 = new string[] { "mabn", "makb", "madt", "madv", "maphong", "ngaykcb", "macls", "soluong", "dongia", "giabh", "thanhtien", "chenhlech", "dichvu", "dathu", "taikhoan", "tenmay", "thangkt", "namkt", "tinhtrang", "mathe", "bhyt", "ldanh", "tile", "giabhdm", "chiphint" };
                            // chenhlech is tienck minus the reference price when tienck is higher,
                            // and 0 otherwise. For example, tienck 200000 against 150000 gives
                            // 50000. dichvu takes khamdv. tile takes tyle_tt only when Congkham
                            // bhyt is "1", and 0 otherwise.
                            PgInsert(ClsTableName.tbl_c_chidinhcls, arrField21, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["madt"], benhnhan.Psdangky["madv"], benhnhan.Psdangky["maphong"],
                                benhnhan.Psdangky["ngaydk"], benhnhan.Congkham["macls"], 1, benhnhan.Psdangky["tienck"], giabh, benhnhan.Psdangky["tienck"], Convert.ToDouble("0" + benhnhan.Psdangky["tienck"]?.ToString()) > Convert.ToDouble("0" + giadan) ? Convert.ToDouble("0" + benhnhan.Psdangky["tienck"]?.ToString()) - Convert.ToDouble("0" + giadan) : 0, benhnhan.Psdangky["khamdv"], benhnhan.Congkham["dathu"],
                                benhnhan.Psdangky["taikhoan"], benhnhan.Psdangky["tenmay"], benhnhan.Psdangky["thangkt"], benhnhan.Psdangky["namkt"], benhnhan.Psdangky["tinhtrang"],
                                benhnhan.Psdangky["mathe"], benhnhan.Congkham["bhyt"], benhnhan.Congkham["ldanh"], (benhnhan.Congkham["bhyt"]?.ToString() ?? "") == "1" ? benhnhan.Congkham["tyle_tt"] : 0, benhnhan.Congkham["giabhdm"], benhnhan.Congkham["chiphint"] }, trans);
                        }
                        else
                        {
                            // This branch runs when tygia is anything other than "0", including
                            // null, because null becomes "".
                            object giadan = (benhnhan.Bhyt == 1 || benhnhan.Bhyt == 2) ? benhnhan.Congkham["giabh"] : benhnhan.Congkham["giadan"];
                            giadan = Math.Round(Convert.ToDouble("0" + giadan), 2);
                            // Here giabh is converted with the same DBNull check used in the other
                            // branch.
                            object giabh = benhnhan.Congkham["giabh"] == DBNull.Value ? 0 : Math.Round(Convert.ToDouble(benhnhan.Congkham["giabh"]), 2);

                            // This list adds tygia, dongiausd and thanhtienusd. chenhlech and
                            // dichvu are written as the constant 0.
                            string[] arrField21 = new string[] { "mabn", "makb", "madt", "madv", "maphong", "ngaykcb", "macls", "soluong", "dongia", "giabh", "thanhtien", "chenhlech",
                                "dichvu", "dathu", "taikhoan", "tenmay", "thangkt", "namkt", "tinhtrang", "tygia", "dongiausd", "thanhtienusd", "mathe", "bhyt", "ldanh", "tile", "giabhdm", "chiphint"};
                            // Apart from the three extra columns, and chenhlech and dichvu being
                            // fixed at 0, the values follow the same order as in the branch above.
                            PgInsert(ClsTableName.tbl_c_chidinhcls, arrField21, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["madt"], benhnhan.Psdangky["madv"],
                                benhnhan.Psdangky["maphong"], benhnhan.Psdangky["ngaydk"], benhnhan.Congkham["macls"], 1, benhnhan.Psdangky["tienck"], giabh, benhnhan.Psdangky["tienck"], 0,
                                0, benhnhan.Congkham["dathu"], benhnhan.Psdangky["taikhoan"], benhnhan.Psdangky["tenmay"], benhnhan.Psdangky["thangkt"], benhnhan.Psdangky["namkt"], benhnhan.Psdangky["tinhtrang"],
                                benhnhan.Congkham["tygia"], benhnhan.Congkham["dongiausd"], benhnhan.Congkham["thanhtienusd"], benhnhan.Psdangky["mathe"],
                                benhnhan.Congkham["bhyt"], benhnhan.Congkham["ldanh"], (benhnhan.Congkham["bhyt"]?.ToString() ?? "") == "1" ? benhnhan.Congkham["tyle_tt"] : 0, benhnhan.Congkham["giabhdm"], benhnhan.Congkham["chiphint"]}, trans);
                        }

                        //Giảm 70% phụ thu những người điều trị khớp với chính sách của BHXH chuyển đến
                        if ((benhnhan.Psdangky["mathe"]?.ToString() ?? "") != "" && KTBenhNhan(benhnhan.Psdangky["mathe"]?.ToString() ?? "", (DateTime)benhnhan.Psdangky["ngaydk"]) > 1)
                        {
                            // The fee cut applies only when the visit has a card number and
                            // KTBenhNhan returns more than 1 for it. The cast requires ngaydk to
                            // hold a DateTime.
                            string sql2 = "";
                            sql2 += " update " + ClsTableName.tbl_c_chidinhcls;
                            // The three amounts keep 30 percent and tile becomes 30. For example,
                            // a dongia of 100000 becomes 30000.
                            sql2 += " set dongia = (dongia * 30/ 100), giabh = (giabh * 30/ 100), thanhtien = (thanhtien * 30/ 100), tile = 30";
                            sql2 += " where mabn = :mabn and makb = :makb";
                            // Every line of this visit whose service has maloai 'KB' in tbl_dmcls
                            // is cut, including the consultation line just inserted.
                            sql2 += " and macls in (select macls from " + ClsTableName.tbl_dmcls + " where maloai = 'KB')";
                            // The command runs under trans, so the cut rolls back if a later step
                            // fails.
                            cmd = new NpgsqlCommand(sql2, bsConn, trans);
                            cmd.Parameters.AddWithValue("mabn", benhnhan.Psdangky["mabn"]);
                            cmd.Parameters.AddWithValue("makb", benhnhan.Psdangky["makb"]);
                            cmd.ExecuteNonQuery();
                        }
                    }

                    //Order dánh số thứ tự
                    if (benhnhan.Order != null)
                    {
                        string[] arrFieldOrder = { "id", "tenphongkham", "loai", "stt", "mabn", "tenbn", "diachi", "cmnd", "gioitinh", "tuoi", "sobhyt", "uutien", "capnhat", "ghichu" };
                        // Every one of the 14 keys must exist in Order. Values are stored in the
                        // same order as arrFieldOrder.
                        PgInsert(ClsTableName.tbl_c_order, arrFieldOrder, new object[] { benhnhan.Order["id"], benhnhan.Order["tenphongkham"], benhnhan.Order["loai"], benhnhan.Order["stt"],
                            benhnhan.Order["mabn"], benhnhan.Order["tenbn"], benhnhan.Order["diachi"], benhnhan.Order["cmnd"], benhnhan.Order["gioitinh"],
                            benhnhan.Order["tuoi"], benhnhan.Order["sobhyt"], benhnhan.Order["uutien"], benhnhan.Order["capnhat"], benhnhan.Order["ghichu"] }, trans);
                    }

                    //Cập nhật nhật ký
                    if (benhnhan.Nhatky != null)
                    {
                        // ngaygio comes from GetTimeSystem, not from the Nhatky data.
                        PgInsert(ClsTableName.tbl_c_nhatky, new string[] { "taikhoan", "tenmay", "module", "tacvu", "noidung", "ngaygio" },
                                                            new object[] { benhnhan.Nhatky["taikhoan"], benhnhan.Nhatky["tenmay"], benhnhan.Nhatky["module"], benhnhan.Nhatky["tacvu"], benhnhan.Nhatky["noidung"], GetTimeSystem() }, trans);
                    }

                    // The parameter is read once, and the service lines and the two site blocks
                    // below all use it.
                    var mabvbh = LibraryApp.ClsThamSo.GetThamSo("mabvbh");

                    //Cận lâm sàng chỉ định
                    if ((benhnhan.Chidinhcls != null) && (benhnhan.Chidinhcls.Rows.Count > 0))
                    {
                        // Each requested service adds its own line, followed by any linked
                        // services.
                        foreach (DataRow dr in benhnhan.Chidinhcls.Rows)
                        {
                            // This list has 16 columns, and both inserts below reuse it.
                            string[] arrFieldInsertCls = new string[] { "mabn", "makb", "madt", "madv", "maphong", "ngaykcb", "macls", "soluong", "dongia", "thanhtien", "dathu",
                                "taikhoan", "tenmay", "thangkt", "namkt", "stt"};

                            // dongia and thanhtien are both the row's dongia, since soluong is 1.
                            // dathu is 0 when mabvbh is one of the three listed values, and 1
                            // otherwise. stt is always 1.
                            PgInsert(ClsTableName.tbl_c_chidinhcls, arrFieldInsertCls, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["madt"], benhnhan.Psdangky["madv"],
                                benhnhan.Psdangky["maphong"], benhnhan.Psdangky["ngaydk"], dr["macls"], 1, dr["dongia"], dr["dongia"], (mabvbh == "60152" || mabvbh == "92004" || mabvbh == "92127") ? 0 : 1 , benhnhan.Psdangky["taikhoan"],
                                benhnhan.Psdangky["tenmay"], benhnhan.Psdangky["thangkt"], benhnhan.Psdangky["namkt"], 1  }, trans);

                            //Cls kèm theo
                            DataTable dttemp = GetCLSCon(dr["macls"]?.ToString() ?? "");
                            // GetCLSCon returns the services linked to this macls. A null or empty
                            // result adds nothing.
                            if ((dttemp != null) && (dttemp.Rows.Count > 0))
                            {
                                foreach (DataRow dr2 in dttemp.Rows)
                                {
                                    // Linked services go in with dongia and thanhtien 0. They use
                                    // the same dathu rule as their parent line.
                                    PgInsert(ClsTableName.tbl_c_chidinhcls, arrFieldInsertCls, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["madt"], benhnhan.Psdangky["madv"],
                                        benhnhan.Psdangky["maphong"], benhnhan.Psdangky["ngaydk"], dr2["macls"], 1, 0, 0, (mabvbh == "60152" || mabvbh == "92004" || mabvbh == "92127") ? 0 : 1 , benhnhan.Psdangky["taikhoan"],
                                        benhnhan.Psdangky["tenmay"], benhnhan.Psdangky["thangkt"], benhnhan.Psdangky["namkt"], 1  }, trans);
                                }
                            }
                        }
                    }

                    //DatLichKham
                    if (mabvbh == "79029")
                    {
                        // The cast requires ngaydk to hold a DateTime. Its day, month and year are
                        // written into the SQL as integer literals, so Day 5 and Month 3 become "=
                        // 5" and "= 3".
                        DateTime dTime = (DateTime)benhnhan.Psdangky["ngaydk"];

                        string sql4 = "";
                        // Booking rows for this patient on the same calendar day, at any time of
                        // day, get trangthai 1.
                        sql4 += " update datlichkham.datlichkham_dangkydatlich ";
                        sql4 += " set trangthai = 1";
                        sql4 += " where msbn = :mabn";
                        sql4 += "   and date_part('day', ngaykham)   = " + dTime.Day;
                        sql4 += "   and date_part('month', ngaykham) = " + dTime.Month;
                        sql4 += "   and date_part('year', ngaykham)  = " + dTime.Year;

                        // Only mabn is a bound parameter. The date parts are already part of the
                        // SQL text.
                        cmd = new NpgsqlCommand(sql4, bsConn, trans);
                        cmd.Parameters.AddWithValue("mabn", benhnhan.Psdangky["mabn"]);
                        cmd.ExecuteNonQuery();
                    }
                    //Chỉ tiếp nhận BN đặt lịch khám
                    if (mabvbh == "79035") {
                        // The date is split into day, month and year literals the same way as in
                        // the block above.
                        DateTime dTime = (DateTime)benhnhan.Psdangky["ngaydk"];

                        string sql = "";
                        // This marks the patient's dangkykol row for the registration day as
                        // dadangky 1.
                        sql += " update datlichkham.dangkykol ";
                        sql += " set dadangky = 1";
                        sql += " where hisid = :mabn";
                        sql += "   and date_part('day', date)   = " + dTime.Day;
                        sql += "   and date_part('month', date) = " + dTime.Month;
                        sql += "   and date_part('year', date)  = " + dTime.Year;

                        cmd = new NpgsqlCommand(sql, bsConn, trans);
                        cmd.Parameters.AddWithValue("mabn", benhnhan.Psdangky["mabn"]);
                        // Services are replaced only when at least one booking row was marked.
                        if (cmd.ExecuteNonQuery() > 0) {
                            sql = "";
                            // ExecuteScalar reads examtype from the first matching row. No row, or
                            // a null value, becomes "".
                            sql += " select examtype from datlichkham.dangkykol";
                            sql += " where hisid = :mabn";
                            sql += "   and date_part('day', date)   = " + dTime.Day;
                            sql += "   and date_part('month', date) = " + dTime.Month;
                            sql += "   and date_part('year', date)  = " + dTime.Year;
                            cmd = new NpgsqlCommand(sql, bsConn, trans);
                            cmd.Parameters.AddWithValue("mabn", benhnhan.Psdangky["mabn"]);
                            string strarray = cmd.ExecuteScalar()?.ToString() ?? "";
                            if (strarray.Trim() != "") {
                                // Each code separated by ';' becomes its own bound parameter. For
                                // example, "A;B" gives two parameters, macls0 = "A" and macls1 =
                                // "B".
                                string[] arrmacls = strarray.Split(';');
                                string dsachmacls = "";
                                // The command is created with empty text, and its parameters are
                                // added inside the loop. The SQL is set after the list is built.
                                cmd = new NpgsqlCommand("", bsConn, trans);
                                for (int i = 0; i < arrmacls.Length; i++) {
                                    // The loop builds the list ":macls0,:macls1" from those two
                                    // codes, giving "in (:macls0,:macls1)".
                                    if (dsachmacls == "")
                                        dsachmacls = dsachmacls + ":macls" + i;
                                    else
                                        dsachmacls = dsachmacls + ",:macls" + i;
                                    cmd.Parameters.AddWithValue("macls" + i, arrmacls[i]);
                                }
                                sql = "";
                                sql = sql + " select * from " + ClsTableName.tbl_dmcls;
                                sql = sql + " where macls in (" + dsachmacls + ");";
                                cmd.CommandText = sql;
                                // The member dt receives the tbl_dmcls rows for the booked codes.
                                dt = new DataTable("dmcls");
                                new NpgsqlDataAdapter(cmd).Fill(dt);
                            }
                            if (dt != null && dt.Rows.Count > 0) {
                                sql = "";
                                // The visit's consultation line for that day gets xoa = 1.
                                sql = sql + " update " + ClsTableName.tbl_c_chidinhcls;
                                sql += "  set xoa = 1";
                                sql += " where mabn = :mabn and makb = :makb";
                                sql += "   and macls = :macls";
                                sql += "   and date_part('day', ngaykcb)   = " + dTime.Day;
                                sql += "   and date_part('month', ngaykcb) = " + dTime.Month;
                                sql += "   and date_part('year', ngaykcb)  = " + dTime.Year;
                                cmd = new NpgsqlCommand(sql, bsConn, trans);
                                cmd.Parameters.AddWithValue("mabn", benhnhan.Psdangky["mabn"]);
                                cmd.Parameters.AddWithValue("makb", benhnhan.Psdangky["makb"]);
                                // When Congkham is null, DBNull is bound, and "macls = NULL"
                                // matches no row.
                                cmd.Parameters.AddWithValue("macls", benhnhan.Congkham?["macls"] ?? DBNull.Value);
                                cmd.ExecuteNonQuery();

                                //Thêm cls trong app
                                foreach (DataRow dr in dt.Rows) {
                                    object giadan = (benhnhan.Bhyt == 1 || benhnhan.Bhyt == 2) ? dr["giabh07"] : dr["giadan07"];
                                    giadan = Math.Round(Convert.ToDouble("0" + giadan), 2);
                                    double giabh07 = Math.Round(Convert.ToDouble(dr["giabh07"]), 2);
                                    double giadv07 = Math.Round(Convert.ToDouble(dr["giadv07"]), 2);
                                    string[] arrField21 = new string[] { "mabn", "makb", "madt", "madv", "maphong", "ngaykcb", "macls",
                                        "soluong", "dongia", "giabh", "thanhtien", "chenhlech", "dichvu", "dathu", "taikhoan", "tenmay",
                                        "thangkt", "namkt", "tinhtrang", "mathe", "bhyt", "ldanh", "tile", "giabhdm", "chiphint" };
                                    // With bhyt "1", dongia and thanhtien take giabh07, and
                                    // chenhlech, dichvu and dathu are 0. With bhyt "0", the prices
                                    // come from giadv07, for example giabh07 30000 and giadv07
                                    // 50000 give dongia 50000 and chenhlech 20000, and dichvu and
                                    // dathu are 1. Any other bhyt value uses giadv07 with
                                    // chenhlech 0.
                                    PgInsert(ClsTableName.tbl_c_chidinhcls, arrField21, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["madt"],
                                        benhnhan.Psdangky["madv"], benhnhan.Psdangky["maphong"], benhnhan.Psdangky["ngaydk"], dr["macls"], 1, ((dr["bhyt"]?.ToString() ?? "") == "1" ? giabh07 : giadv07), giabh07,   //tien
                                        ((dr["bhyt"]?.ToString() ?? "") == "1" ? giabh07 : giadv07), ((dr["bhyt"]?.ToString() ?? "") == "0" ? giadv07 - giabh07 : 0), ((dr["bhyt"]?.ToString() ?? "") == "1") ? 0 : 1,  ((dr["bhyt"]?.ToString() ?? "") == "1") ? 0 : 1,
                                        benhnhan.Psdangky["taikhoan"], benhnhan.Psdangky["tenmay"], benhnhan.Psdangky["thangkt"], benhnhan.Psdangky["namkt"], benhnhan.Psdangky["tinhtrang"],
                                        benhnhan.Psdangky["mathe"], dr["bhyt"], dr["ldanh"], ((dr["bhyt"]?.ToString() ?? "") == "1") ? dr["tyle_tt"] : 0, dr["giabh07"], dr["chiphint"]}, trans);
                                }
                            }
                        }
                    }

                    //kq Chuẩn đoán + Kq cận lâm sàng
                    if ((benhnhan.Manv ?? "") != "")
                    {
                        // Diagnosis results are written only when a Manv is supplied.
                        string sql4 = "";
                        sql4 += " update " + ClsTableName.tbl_c_khambenh;
                        // The examination row also gets dakham = 2.
                        sql4 += " set dakham = 2,";
                        sql4 += "     manv=:manv,";
                        sql4 += "     maicd=:maicd,";
                        sql4 += "     kqcdoan=:kqcdoan,";
                        sql4 += "     maicdp=:maicdp,";
                        sql4 += "     kqcdoanp=:kqcdoanp";
                        // Only rows with no manv yet are filled, so rows that already have a
                        // doctor keep their diagnosis.
                        sql4 += " where COALESCE(manv, '') =''";
                        sql4 += "     and mabn=:mabn and makb=:makb and maphong=:maphong;";

                        // The same fields are copied onto the visit's service lines in the same
                        // room.
                        sql4 += " update " + ClsTableName.tbl_c_chidinhcls;
                        sql4 += " set manv=:manv,";
                        sql4 += "     maicd=:maicd,";
                        sql4 += "     kqcdoan=:kqcdoan,";
                        sql4 += "     maicdp=:maicdp,";
                        sql4 += "     kqcdoanp=:kqcdoanp";
                        sql4 += " where COALESCE(manv, '') =''";
                        sql4 += "     and mabn=:mabn and makb=:makb and maphong=:maphong;";
                        // Both statements run in one command and share the same named parameters.
                        cmd = new NpgsqlCommand(sql4, bsConn, trans);
                        cmd.Parameters.AddWithValue("mabn", benhnhan.Psdangky["mabn"]);
                        cmd.Parameters.AddWithValue("makb", benhnhan.Psdangky["makb"]);
                        cmd.Parameters.AddWithValue("maphong", benhnhan.Psdangky["maphong"]);
                        cmd.Parameters.AddWithValue("manv", benhnhan.Manv);
                        cmd.Parameters.AddWithValue("maicd", benhnhan.Maicd);
                        cmd.Parameters.AddWithValue("kqcdoan", benhnhan.Kqcdoan);
                        cmd.Parameters.AddWithValue("maicdp", benhnhan.Maicdp);
                        cmd.Parameters.AddWithValue("kqcdoanp", benhnhan.Kqcdoanp);
                        cmd.ExecuteNonQuery();
                    }

                    //Thông tin bệnh nhân ngừa té ngã - Nguy cơ TN cao
                    if ((benhnhan.Psdangky["nguycotenga"]?.ToString() ?? "") == "1")
                    {
                        //Clear trước đó hoặc đã có chỉnh sửa thì update thêm mới
                        PgDelete(ClsTableName.tbl_c_pstenga, new string[] { "mabn", "makb", "maba" }, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], "" }, trans);

                        // The delete above and this insert leave exactly one row with maba "" for
                        // this mabn and makb. loaitenga is stored in the loai column.
                        PgInsert(ClsTableName.tbl_c_pstenga, new string[] { "mabn", "makb", "loai", "nguycocao", "capcuunang", "chidinhchamsoc", "tsdiung", "nhiem",
                            "khongnguoinha", "khuyentat", "uutienhotro", "ycdichvu", "nguycotrungbinh", "diem", "thuocdiung", "maba" },
                            new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["loaitenga"], benhnhan.Psdangky["nguycocao"],
                                benhnhan.Psdangky["capcuunang"], benhnhan.Psdangky["chidinhchamsoc"], benhnhan.Psdangky["tsdiung"], benhnhan.Psdangky["nhiem"],
                                benhnhan.Psdangky["khongnguoinha"], benhnhan.Psdangky["khuyentat"], benhnhan.Psdangky["uutienhotro"],
                                benhnhan.Psdangky["ycdichvu"], benhnhan.Psdangky["nguycotrungbinh"], benhnhan.Psdangky["diem"], benhnhan.Psdangky["thuocdiung"], ""}, trans);
                    }
                    else
                    {
                        // Without the high-risk flag, any earlier row with maba "" for this visit
                        // is removed.
                        PgDelete(ClsTableName.tbl_c_pstenga, new string[] { "mabn", "makb", "maba" }, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], "" }, trans);
                    }
                }

                // The commit runs only after every write above has succeeded.
                trans.Commit();
                result = true;
            }
            catch (Exception ex)
            {
                // The rollback undoes every write made in this call. The exception then propagates
                // to the caller.
                trans.Rollback();
                throw ex;
            }
            finally
            {
                // The transaction is disposed whether it was committed or rolled back.
                trans.Dispose();
            }
            // This line is reached only after a commit, so result is true here.
            return result;
        }   
    }
}
