/*
 * Saves an edited patient and, when a visit registration is being edited, that visit too, all
 * inside one transaction on bsConn. Update writes the patient master row first. In registration
 * mode it then writes the registration row, the examination row, the room's succhua and the
 * visit's exam charge line. In both modes it then writes the insurance card, the log and the
 * pstenga rows, in that order. Every write goes through the PgUpdate, PgInsert and PgDelete
 * helpers with the shared trans, and any exception rolls back everything written so far before it
 * propagates.
 */
using System;
using System.Linq;
using Npgsql;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using DataAccess.Entities;
using DH.XML4750;

namespace DataAccess.Adapters
{
    public partial class DmBenhNhanAdapter : PgFunctions
    {
        /// <summary>
        /// Writes the DmBenhNhan passed as entity; bDangKyKham selects registration mode and
        /// bChangePhong makes the visit take a new queue number in its room. The method either
        /// returns true after commit or throws, since the catch rethrows. trans, benhnhan,
        /// arrField, arrType, TableName and cmd are instance fields rather than locals, so they
        /// keep the values set here after the call returns.
        /// </summary>
        public bool Update(IEntity entity, bool bDangKyKham, bool bChangePhong)
        {
            // Stays false until the commit succeeds; no path returns it as false, because every
            // failure leaves through the rethrow.
            bool ok = false;
            // The cast below sits inside the try, after BeginTransaction, so passing an entity of
            // another type still reaches the rollback and dispose.
            try
            {
                // Every write that follows passes this transaction, so the patient, visit, card,
                // log and pstenga changes commit or roll back together.
                trans = bsConn.BeginTransaction();
                // Kept in the instance field so the later steps all read from the same entity.
                benhnhan = (DataAccess.Entities.DmBenhNhan)entity;
                // Registration mode updates the patient columns and then the visit tables;
                // otherwise only the patient row and the shared card, log and pstenga steps run.
                if (bDangKyKham)
                {
                    // Chooses between two column sets by whether tbl_dmthebhyt has a row for this
                    // mabn; only the branch with no card row writes madtuong.
                    if (GetOneRow("SELECT mabn FROM " + ClsTableName.tbl_dmthebhyt, "mabn", benhnhan.Mabn) == null)
                    {
                        // The value array below must match these names in count and order, because
                        // each value is paired with the field at its index.
                        arrField = new string[] { "mabn","holot","ten","hinh","ngaysinh","gioitinh","diachi","dienthoai"
                                        ,"cmnd","giayks","noict","macv","maqg","manghe","madt","matg","maxa","madtuong"
                                   ,"thamgiabh","maloaicb"
                    ,"diachinoict","opc","mstnoict","email","bhxh", "nhom_mau", "noicap", "ngaycap"
                                    };
                        // Writes to whatever TableName currently holds, which this branch does not
                        // set; the else branch's assignment persists on the instance and can carry
                        // into later calls. mabn is both the key and the first field, and its
                        // value is the first in the array.
                        PgUpdate(
                                    TableName
                                    , new string[] { "mabn" }
                                    , arrField
                                    , new object[] { benhnhan.Mabn,benhnhan.Holot,benhnhan.Ten
                                        ,benhnhan.Hinh,benhnhan.Ngaysinh,benhnhan.Gioitinh,benhnhan.Diachi
                                        ,benhnhan.Dienthoai,benhnhan.Cmnd,benhnhan.Giayks,benhnhan.Noict
                                        ,benhnhan.Macv,benhnhan.Maqg,benhnhan.Manghe,benhnhan.Madt,benhnhan.Matg
                                        ,benhnhan.Maxa,benhnhan.Madtuong,benhnhan.Thamgiabh,benhnhan.Maloaicb
                                        ,benhnhan.DiaChiNoict,benhnhan.Opc,benhnhan.Mstnoict,benhnhan.Email,benhnhan.Bhxh,benhnhan.NhomMau, benhnhan.Noicap, benhnhan.Ngaycap }
                                    , trans
                                );
                    }
                    else
                    {

                        // This assignment stays on the instance after the call, so a later call
                        // that takes the other branch also writes here.
                        TableName = ClsTableName.tbl_dmbenhnhan;
                        // Same list as the branch above without madtuong; the value array skips
                        // benhnhan.Madtuong to stay aligned.
                        arrField = new string[]{"mabn","holot","ten","hinh","ngaysinh","gioitinh","diachi","dienthoai"
                                        ,"cmnd","giayks","noict","macv","maqg","manghe","madt","matg","maxa"
                                   ,"thamgiabh"
                    ,"maloaicb","diachinoict","opc","mstnoict","email","bhxh","nhom_mau", "noicap", "ngaycap"
                                    };
                        // No type array is passed, so parameter typing is left to this PgUpdate
                        // overload.
                        PgUpdate(TableName, new string[] { "mabn" }, arrField
                                                                    , new object[] { benhnhan.Mabn,benhnhan.Holot,benhnhan.Ten
                                        ,benhnhan.Hinh,benhnhan.Ngaysinh,benhnhan.Gioitinh,benhnhan.Diachi
                                        ,benhnhan.Dienthoai,benhnhan.Cmnd,benhnhan.Giayks,benhnhan.Noict
                                        ,benhnhan.Macv,benhnhan.Maqg,benhnhan.Manghe,benhnhan.Madt,benhnhan.Matg
                                        ,benhnhan.Maxa,benhnhan.Thamgiabh,benhnhan.Maloaicb
                                        ,benhnhan.DiaChiNoict,benhnhan.Opc,benhnhan.Mstnoict,benhnhan.Email,benhnhan.Bhxh,benhnhan.NhomMau,benhnhan.Noicap, benhnhan.Ngaycap }, trans);
                    }
                    // The queue number shared by the registration row, the examination row and, on
                    // a room change, the room's succhua.
                    double stt = 0;
                    // On a room change the number is one past the room's current maximum, for
                    // example GetMaxStt returning 7 gives 8; otherwise the stored sott is kept,
                    // and prefixing "0" makes "12" parse as 12 and a null parse as 0.
                    if(bChangePhong)
                        stt = GetMaxStt(benhnhan.Psdangky["maphong"]?.ToString() ?? "") + 1;
                    else 
                        stt = Convert.ToDouble("0" + benhnhan.Psdangky["sott"]?.ToString());
                    // Listed in the same order as the value array in the next call; maphongbd sits
                    // near the end and tinhtrang is last.
                    string[] arrFieldPs = new string[]{"mabn","makb","sott","mathe","ngaybd","ngaykt","mabvdk","mabvkb","manoicap"
                                   ,"macc","madt","tuoi","dvttuoi","noigt","cdoantd","loaiqh","hotenqh","diachiqh"
                                   ,"dienthoaiqh","huyetap","mach","nhiptho","tienck","khamdv","ngaydk","madv"
                                   ,"maphong","thangkt","namkt","chieucao","vongdau","vongnguc","cannang","nhietdo"
                                   ,"tuyen","themoi","cothe","luongtt","tienthu","manoigt","psphaitra","hangbv","ptthu"
                                   ,"uutien","tngt","cbsv","madvhd","vanchuyen","tienthu_ktc","bacluong","namsinh","tuyenbv"
                                   ,"dtss","mienchitra","mahongheo","ptngansach","cv2384","giaychungsinh","giayxacnhan"
                                   ,"bntaikham","maicdtd","dieutriopc","ngaymienct","cmndqh","loaibn","ngay5nam","socttd"
                                   ,"tungaytd","denngaytd","mathe_gh","ngaybd_gh","ngaykt_gh"
                                   ,"maphongbd", "sdnguonkhac", "thetam", "tuyenxml", "benhnhan_lao", "mabv_dieutri_lao", "ngaychungnhan_lao"
                                   , "nguycotenga", "sangloctenga", "quetcccd", "trangthaichuyentuyen", "giayxacnhancutru", "tinhtrang"};

                    // The row is keyed on mabn and makb. sott takes the computed stt, not the raw
                    // Psdangky value, and maphongbd is filled from Psdangky["maphong"]. tinhtrang
                    // is stored inverted: "0" becomes 1, and any other value, null included,
                    // becomes 0.
                    PgUpdate(
                        ClsTableName.tbl_c_psdangky
                        , new string[] { "mabn", "makb" }, arrFieldPs
                        , new object[] {
                                benhnhan.Psdangky["mabn"],benhnhan.Psdangky["makb"],stt,benhnhan.Psdangky["mathe"],benhnhan.Psdangky["ngaybd"],benhnhan.Psdangky["ngaykt"],benhnhan.Psdangky["mabvdk"]
                                ,benhnhan.Psdangky["mabvkb"],benhnhan.Psdangky["manoicap"]
                                   ,benhnhan.Psdangky["macc"],benhnhan.Psdangky["madt"],benhnhan.Psdangky["tuoi"],benhnhan.Psdangky["dvttuoi"],benhnhan.Psdangky["noigt"]
                                   ,benhnhan.Psdangky["cdoantd"],benhnhan.Psdangky["loaiqh"],benhnhan.Psdangky["hotenqh"],benhnhan.Psdangky["diachiqh"]
                                   ,benhnhan.Psdangky["dienthoaiqh"],benhnhan.Psdangky["huyetap"],benhnhan.Psdangky["mach"],benhnhan.Psdangky["nhiptho"]
                                   ,benhnhan.Psdangky["tienck"],benhnhan.Psdangky["khamdv"],benhnhan.Psdangky["ngaydk"],benhnhan.Psdangky["madv"]
                                   ,benhnhan.Psdangky["maphong"],benhnhan.Psdangky["thangkt"],benhnhan.Psdangky["namkt"]
                                   ,benhnhan.Psdangky["chieucao"],benhnhan.Psdangky["vongdau"],benhnhan.Psdangky["vongnguc"],benhnhan.Psdangky["cannang"]
                                   ,benhnhan.Psdangky["nhietdo"],benhnhan.Psdangky["tuyen"],benhnhan.Psdangky["themoi"],benhnhan.Psdangky["cothe"]
                                   ,benhnhan.Psdangky["luongtt"],benhnhan.Psdangky["tienthu"],benhnhan.Psdangky["manoigt"],benhnhan.Psdangky["psphaitra"]
                                   ,benhnhan.Psdangky["hangbv"],benhnhan.Psdangky["ptthu"],benhnhan.Psdangky["uutien"],benhnhan.Psdangky["tngt"]
                                   ,benhnhan.Psdangky["cbsv"],benhnhan.Psdangky["madvhd"],benhnhan.Psdangky["vanchuyen"],benhnhan.Psdangky["tienthu_ktc"]
                                   ,benhnhan.Psdangky["bacluong"],benhnhan.Psdangky["namsinh"],benhnhan.Psdangky["tuyenbv"],benhnhan.Psdangky["dtss"]
                                   ,benhnhan.Psdangky["mienchitra"],benhnhan.Psdangky["mahongheo"],benhnhan.Psdangky["ptngansach"],benhnhan.Psdangky["cv2384"]
                                   ,benhnhan.Psdangky["giaychungsinh"],benhnhan.Psdangky["giayxacnhan"],benhnhan.Psdangky["bntaikham"],benhnhan.Psdangky["maicdtd"]
                                   ,benhnhan.Psdangky["dieutriopc"],benhnhan.Psdangky["ngaymienct"],benhnhan.Psdangky["cmndqh"],benhnhan.Psdangky["loaibn"]
                                   ,benhnhan.Psdangky["ngay5nam"],benhnhan.Psdangky["socttd"],benhnhan.Psdangky["tungaytd"],benhnhan.Psdangky["denngaytd"]
                                   ,benhnhan.Psdangky["mathe_gh"],benhnhan.Psdangky["ngaybd_gh"],benhnhan.Psdangky["ngaykt_gh"]
                                   ,benhnhan.Psdangky["maphong"],benhnhan.Psdangky["sdnguonkhac"],benhnhan.Psdangky["thetam"],benhnhan.Psdangky["tuyenxml"], benhnhan.Psdangky["benhnhan_lao"]
                                   ,benhnhan.Psdangky["mabv_dieutri_lao"],benhnhan.Psdangky["ngaychungnhan_lao"]
                                   ,benhnhan.Psdangky["nguycotenga"],benhnhan.Psdangky["sangloctenga"],benhnhan.Psdangky["quetcccd"],benhnhan.Psdangky["trangthaichuyentuyen"]
                                   ,benhnhan.Psdangky["giayxacnhancutru"], (benhnhan.Psdangky["tinhtrang"]?.ToString() ?? "") == "0" ? 1 : 0}
                        , trans);
                    // giayluu is written in its own update only when present, so a null value
                    // leaves the stored column unchanged instead of clearing it.
                    if (benhnhan.Psdangky["giayluu"] != null)
                    {
                        PgUpdate(
                        ClsTableName.tbl_c_psdangky
                        , new string[] { "mabn", "makb" }, new string[] { "mabn", "makb", "giayluu" }
                        , new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["giayluu"] }
                        , trans);
                    }

                    // Same pattern as giayluu: the column is touched only when the entity carries
                    // a value for it.
                    if (benhnhan.Psdangky["giayluuchuyentuyen"] != null)
                    {
                        PgUpdate(
                        ClsTableName.tbl_c_psdangky
                        , new string[] { "mabn", "makb" }, new string[] { "mabn", "makb", "giayluuchuyentuyen" }
                        , new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["giayluuchuyentuyen"] }
                        , trans);
                    }
                    // The examination row repeats the visit's room, stt and vital signs; ngaykcb
                    // is filled from Psdangky["ngaydk"].
                    string[] arrFieldKb = new string[]{"mabn","makb","madv","maphong","sott","ngaykcb","huyetap"
                                   ,"nhietdo","mach","nhiptho","chieucao","cannang","vongdau","vongnguc","tinhtrang"
                                   ,"tenmay","hb", "fio2"};
                    // One type per field in arrFieldKb, by position; tinhtrang is typed Numeric
                    // and receives the raw Psdangky value, not the inverted one written to the
                    // registration row.
                    NpgsqlTypes.NpgsqlDbType[] arrTypeKb = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                    ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Timestamp
                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Numeric
                                                    ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                    ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                    ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                    ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Varchar
                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar};

                    // The examination row is written with the stt computed above, the same value
                    // as the registration row.
                    PgUpdate(
                        ClsTableName.tbl_c_khambenh
                        , new string[] { "mabn", "makb" }, arrFieldKb, arrTypeKb
                        , new object[] { benhnhan.Psdangky["mabn"],benhnhan.Psdangky["makb"],benhnhan.Psdangky["madv"]
                                   ,benhnhan.Psdangky["maphong"],stt,benhnhan.Psdangky["ngaydk"]
                                   ,benhnhan.Psdangky["huyetap"],benhnhan.Psdangky["nhietdo"],benhnhan.Psdangky["mach"]
                                   ,benhnhan.Psdangky["nhiptho"],benhnhan.Psdangky["chieucao"],benhnhan.Psdangky["cannang"]
                                   ,benhnhan.Psdangky["vongdau"],benhnhan.Psdangky["vongnguc"],benhnhan.Psdangky["tinhtrang"]
                                   ,benhnhan.Psdangky["tenmay"],benhnhan.Psdangky["hb"], benhnhan.Psdangky["fio2"]}
                        , trans);
                    // The room's succhua is written only when the room changes, using the stt
                    // computed above.
                    if (bChangePhong)
                    {
                        // On a room change the room row's succhua is set to the newly issued stt,
                        // so the next GetMaxStt sees it.
                        string[] arrFieldPhong = new string[]{ "maphong", "succhua" };
                        NpgsqlTypes.NpgsqlDbType[] arrTypePhong = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Numeric};
                        PgUpdate(
                        ClsTableName.tbl_dmphong
                        , new string[] { "maphong" }, arrFieldPhong, arrTypePhong
                        , new object[] { benhnhan.Psdangky["maphong"],stt}
                        , trans);
                    }
                    // With a Congkham present, the visit's existing exam charge lines are
                    // soft-deleted and one new line is inserted; without one, the pending lines
                    // only get their service, room and date refreshed.
                    if (benhnhan.Congkham != null)
                    {
                        // Marks with xoa = 1 and ngayxoa the visit's lines that have no manv and
                        // are either unpaid (dathu = 0) or paid without a soctvp or soctvphd. Only
                        // lines whose macls belongs to tbl_dmcls with maloai 'KB' and kho 'KB' are
                        // affected.
                        string strSQL = " update " + ClsTableName.tbl_c_chidinhcls 
                                        + " set xoa = 1, ngayxoa = LOCALTIMESTAMP "
                                        + " where mabn=:mabn "
                                        + "   and makb=:makb "
                                        + "   and COALESCE(manv, '') ='' "
                                        + "   and (dathu = 0 or (dathu =1 and COALESCE(soctvp,'') = '' and COALESCE(soctvphd,'') = '')) "
                                        + "   and macls in (select macls from " + ClsTableName.tbl_dmcls + " where maloai='KB' and kho = 'KB')";
                        // Built directly on bsConn with trans, so the soft delete belongs to the
                        // same transaction as the PgUpdate calls.
                        cmd = new NpgsqlCommand(strSQL, bsConn, trans);
                        // A null mabn or makb is bound as an empty string, which matches no row
                        // and so leads to no insert below.
                        cmd.Parameters.Add("mabn", NpgsqlTypes.NpgsqlDbType.Varchar).Value = benhnhan.Psdangky["mabn"]?.ToString() ?? "" ;
                        cmd.Parameters.Add("makb", NpgsqlTypes.NpgsqlDbType.Varchar).Value = benhnhan.Psdangky["makb"]?.ToString() ?? "";
                        // The new charge line is inserted only if at least one line was
                        // soft-deleted; when nothing matched, for example because every line was
                        // already paid with a receipt, the visit gets no new line.
                        if (cmd.ExecuteNonQuery() != 0)
                        {
                            // A tygia of "0" takes the local-currency insert. Any other value
                            // takes the branch with the USD columns, and that includes null, which
                            // becomes "" here.
                            if ((benhnhan.Congkham["tygia"]?.ToString() ?? "") == "0")
                            {
                                // Order must match the value array in the PgInsert below, with the
                                // types in arrType2 at the same positions.
                                string[] arrField2 = new string[] { "mabn", "makb", "madt", "madv", "maphong", "ngaykcb", "macls", "soluong", "dongia", "giabh", "thanhtien", "chenhlech", "dichvu", "dathu", "taikhoan", "tenmay", "thangkt", "namkt", "tinhtrang", "mathe", "bhyt", "ldanh", "tile", "giabhdm", "chiphint" };
                                NpgsqlTypes.NpgsqlDbType[] arrType2 = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Timestamp
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        , NpgsqlTypes.NpgsqlDbType.Numeric };
                                // The reference price for chenhlech is giabh when the patient's
                                // Bhyt is 1 or 2 and giadan otherwise.
                                object stt02 = (benhnhan.Bhyt == 1 || benhnhan.Bhyt == 2) ? benhnhan.Congkham["giabh"] : benhnhan.Congkham["giadan"];
                                // soluong is 1, while dongia and thanhtien both take tienck.
                                // chenhlech is tienck minus the reference price when positive,
                                // else 0: a tienck of 150000 against 100000 gives 50000, and 80000
                                // against 100000 gives 0. tile takes tyle_tt only when Congkham
                                // bhyt is "1", otherwise 0.
                                PgInsert(ClsTableName.tbl_c_chidinhcls
                                    , arrField2, arrType2
                                    , new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["madt"], benhnhan.Psdangky["madv"],
                                benhnhan.Psdangky["maphong"], benhnhan.Psdangky["ngaydk"], benhnhan.Congkham["macls"], 1, benhnhan.Psdangky["tienck"],
                                benhnhan.Congkham["giabh"],benhnhan.Psdangky["tienck"], 
                                        Convert.ToDouble("0" + benhnhan.Psdangky["tienck"]?.ToString()) > Convert.ToDouble("0" + stt02?.ToString()) ? Convert.ToDouble("0" + benhnhan.Psdangky["tienck"]?.ToString()) - Convert.ToDouble("0" + stt02?.ToString()) : 0,
                                    benhnhan.Psdangky["khamdv"], benhnhan.Congkham["dathu"],
                                benhnhan.Psdangky["taikhoan"], benhnhan.Psdangky["tenmay"], benhnhan.Psdangky["thangkt"], benhnhan.Psdangky["namkt"],
                                benhnhan.Psdangky["tinhtrang"], benhnhan.Psdangky["mathe"], benhnhan.Congkham["bhyt"], benhnhan.Congkham["ldanh"],
                                (benhnhan.Congkham["bhyt"]?.ToString() ?? "") == "1" ? benhnhan.Congkham["tyle_tt"] : 0,
                                benhnhan.Congkham["giabhdm"], benhnhan.Congkham["chiphint"]}
                                    , trans);

                            }
                            else
                            {
                                // Adds tygia, dongiausd and thanhtienusd to the local-currency
                                // list, placed between tinhtrang and mathe.
                                string[] arrField2 = new string[] { "mabn", "makb", "madt", "madv", "maphong", "ngaykcb", "macls", "soluong", "dongia", "giabh", "thanhtien", "chenhlech"
                                                                    , "dichvu", "dathu", "taikhoan", "tenmay", "thangkt", "namkt", "tinhtrang", "tygia", "dongiausd", "thanhtienusd", "mathe"
                                                                    , "bhyt", "ldanh", "tile", "giabhdm", "chiphint" };
                                NpgsqlTypes.NpgsqlDbType[] arrType2 = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Timestamp
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                                                        , NpgsqlTypes.NpgsqlDbType.Numeric };
                                // Here chenhlech and dichvu are written as 0 rather than computed,
                                // and tygia, dongiausd and thanhtienusd come straight from
                                // Congkham; the other columns follow the local-currency branch.
                                PgInsert(ClsTableName.tbl_c_chidinhcls
                                    , arrField2, arrType2
                                    , new object[]{benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["madt"], benhnhan.Psdangky["madv"],
                                benhnhan.Psdangky["maphong"], benhnhan.Psdangky["ngaydk"], benhnhan.Congkham["macls"], 1, benhnhan.Psdangky["tienck"],
                                benhnhan.Congkham["giabh"],benhnhan.Psdangky["tienck"],
                                       0,0,
                                    benhnhan.Congkham["dathu"],
                                benhnhan.Psdangky["taikhoan"], benhnhan.Psdangky["tenmay"], benhnhan.Psdangky["thangkt"], benhnhan.Psdangky["namkt"],
                                benhnhan.Psdangky["tinhtrang"], benhnhan.Congkham["tygia"], benhnhan.Congkham["dongiausd"], benhnhan.Congkham["thanhtienusd"],
                                benhnhan.Psdangky["mathe"], benhnhan.Congkham["bhyt"], benhnhan.Congkham["ldanh"],
                                (benhnhan.Congkham["bhyt"]?.ToString() ?? "") == "1" ? benhnhan.Congkham["tyle_tt"] : 0,
                                benhnhan.Congkham["giabhdm"], benhnhan.Congkham["chiphint"]}
                                    , trans);
                            }
                        }
                    }
                    else
                    {
                        // dath is both a field and, in the call below, a key column; the key
                        // values are the leading entries of the value array.
                        string[] arrFieldCls = new string[]{ "mabn","makb","dath","madv","maphong","ngaykcb"};
                        NpgsqlTypes.NpgsqlDbType[] arrTypeCls = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Numeric,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                                                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Timestamp
        };

                        // Passing dath as 0 among the key values limits the update to this visit's
                        // lines with dath = 0, and moves them to the registration's current
                        // service, room and date.
                        PgUpdate(
                           ClsTableName.tbl_c_chidinhcls
                           , new string[] { "mabn", "makb", "dath" }, arrFieldCls, arrTypeCls
                           , new object[] { benhnhan.Psdangky["mabn"],benhnhan.Psdangky["makb"],0,benhnhan.Psdangky["madv"],benhnhan.Psdangky["maphong"],benhnhan.Psdangky["ngaydk"]}
                           , trans);
                    }
                }
                else
                {
                    // Outside registration mode the same card-row test chooses the column set,
                    // which here ends in ttbenhnhan instead of the registration-only columns.
                    if (GetOneRow("SELECT mabn FROM " + ClsTableName.tbl_dmthebhyt, "mabn", benhnhan.Mabn) == null)
                    {
                        // Only the identity and address columns plus ttbenhnhan are written;
                        // email, bhxh, nhom_mau, noicap and ngaycap are not touched in this mode.
                        arrField = new string[]{"mabn","holot","ten","hinh","ngaysinh","gioitinh","diachi","dienthoai"
                                        ,"cmnd","giayks","noict","macv","maqg","manghe","madt","matg","maxa","madtuong"
                                   ,"thamgiabh","ttbenhnhan"};
                        // Twenty types for twenty fields, by position: hinh is sent as Bytea,
                        // ngaysinh and thamgiabh as Date, gioitinh and ttbenhnhan as Numeric.
                        arrType = new NpgsqlTypes.NpgsqlDbType[] {   NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Bytea
                                                                    ,NpgsqlTypes.NpgsqlDbType.Date,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Date
                                                                    ,NpgsqlTypes.NpgsqlDbType.Numeric
        };

                        // As in registration mode, this branch writes to the current TableName
                        // without setting it.
                        PgUpdate(
                                    TableName
                                    , new string[] { "mabn" }
                                    , arrField
                                    , arrType
                                    , new object[] { benhnhan.Mabn,benhnhan.Holot,benhnhan.Ten
                                        ,benhnhan.Hinh,benhnhan.Ngaysinh,benhnhan.Gioitinh,benhnhan.Diachi
                                        ,benhnhan.Dienthoai,benhnhan.Cmnd,benhnhan.Giayks,benhnhan.Noict
                                        ,benhnhan.Macv,benhnhan.Maqg,benhnhan.Manghe,benhnhan.Madt,benhnhan.Matg
                                        ,benhnhan.Maxa,benhnhan.Madtuong,benhnhan.Thamgiabh,benhnhan.Ttbenhnhan }
                                    , trans
                                );
                    }
                    else
                    {
                        // Sets TableName on the instance, as the registration-mode else branch
                        // does.
                        TableName = ClsTableName.tbl_dmbenhnhan;
                        arrField = new string[]{"mabn","holot","ten","hinh","ngaysinh","gioitinh","diachi","dienthoai"
                                        ,"cmnd","giayks","noict","macv","maqg","manghe","madt","matg","maxa"
                                   ,"thamgiabh","ttbenhnhan"};
                        // Nineteen types, one fewer than the branch above because madtuong is
                        // absent; thamgiabh stays Date and ttbenhnhan Numeric at the end.
                        arrType = new NpgsqlTypes.NpgsqlDbType[] {   NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Bytea
                                                                    ,NpgsqlTypes.NpgsqlDbType.Date,NpgsqlTypes.NpgsqlDbType.Numeric
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                                                                    ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Date
                                                                    ,NpgsqlTypes.NpgsqlDbType.Numeric
        };
                        // The value array drops benhnhan.Madtuong so that it lines up with the
                        // field list and types above.
                        PgUpdate(TableName, new string[] { "mabn" }, arrField
                                                                    , arrType
                                                                    , new object[] { benhnhan.Mabn,benhnhan.Holot,benhnhan.Ten
                                        ,benhnhan.Hinh,benhnhan.Ngaysinh,benhnhan.Gioitinh,benhnhan.Diachi
                                        ,benhnhan.Dienthoai,benhnhan.Cmnd,benhnhan.Giayks,benhnhan.Noict
                                        ,benhnhan.Macv,benhnhan.Maqg,benhnhan.Manghe,benhnhan.Madt,benhnhan.Matg
                                        ,benhnhan.Maxa,benhnhan.Thamgiabh,benhnhan.Ttbenhnhan }, trans);
                    }
                }
                // Slot 1 of Dmthebhyt holds the card number. When it is empty, the card row is
                // deleted only outside registration mode, so registration leaves an existing card
                // untouched.
                if (benhnhan.Dmthebhyt[1].ToString() != "")
                {
                    // Dmthebhyt is passed as the value array as-is, so its elements must follow
                    // this order: mabn first, mathe second, then the dates and the rest.
                    string[] arrFieldThe = new string[] { "mabn", "mathe", "ngaybd", "ngaykt", "mabvdk", "mabvkb"
                        ,"manoicap","macc", "namkt", "themoi"};
                    NpgsqlTypes.NpgsqlDbType[] arrTypeThe = new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                        ,NpgsqlTypes.NpgsqlDbType.Date,NpgsqlTypes.NpgsqlDbType.Date,NpgsqlTypes.NpgsqlDbType.Varchar
                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Varchar
                        ,NpgsqlTypes.NpgsqlDbType.Varchar,NpgsqlTypes.NpgsqlDbType.Integer
                        ,NpgsqlTypes.NpgsqlDbType.Numeric};

                    // Looks up the card row by Dmthebhyt[0], not by benhnhan.Mabn. If none is
                    // found the card is inserted, otherwise it is updated by mabn.
                    if (GetOneRow("select mabn from " + ClsTableName.tbl_dmthebhyt, "mabn", benhnhan.Dmthebhyt[0]?.ToString() ?? "") == null)
                         PgInsert( ClsTableName.tbl_dmthebhyt, arrFieldThe, arrTypeThe, benhnhan.Dmthebhyt , trans);
                    else PgUpdate(ClsTableName.tbl_dmthebhyt, new string[] { "mabn" }, arrFieldThe, arrTypeThe, benhnhan.Dmthebhyt, trans);
                }
                else
                {   if(!bDangKyKham) PgDelete(ClsTableName.tbl_dmthebhyt, "mabn", benhnhan.Mabn, trans);
                }
                
                // A log row is written only when the entity carries Nhatky; ngaygio comes from
                // GetTimeSystem, not from the entity.
                if (benhnhan.Nhatky != null)
                {
                    PgInsert(ClsTableName.tbl_c_nhatky
                            , new string[] { "taikhoan", "tenmay", "module", "tacvu", "noidung", "ngaygio" }
                            , new NpgsqlTypes.NpgsqlDbType[] { NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Varchar, NpgsqlTypes.NpgsqlDbType.Timestamp }
                            , new object[] { benhnhan.Nhatky["taikhoan"], benhnhan.Nhatky["tenmay"], benhnhan.Nhatky["module"], benhnhan.Nhatky["tacvu"], benhnhan.Nhatky["noidung"], GetTimeSystem() }
                            , trans);
                }

                // The pstenga row for this visit exists only while nguycotenga is "1". It is
                // replaced when the flag is set and removed otherwise, and a null flag counts as
                // not set.
                if ((benhnhan.Psdangky["nguycotenga"]?.ToString() ?? "") == "1")
                {
                    // Deleting before inserting keeps one row per mabn, makb and empty maba
                    // instead of adding another on each save.
                    PgDelete(ClsTableName.tbl_c_pstenga, new string[] { "mabn", "makb", "maba" }, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], "" }, trans);
                    // The loai column takes Psdangky["loaitenga"], and maba is written as an empty
                    // string to match the delete key above.
                    PgInsert(ClsTableName.tbl_c_pstenga, new string[] { "mabn", "makb", "loai", "nguycocao", "capcuunang", "chidinhchamsoc", "tsdiung", "nhiem", "khongnguoinha", "khuyentat", "uutienhotro", "ycdichvu", "nguycotrungbinh", "diem", "thuocdiung", "maba" }
                        , new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], benhnhan.Psdangky["loaitenga"]
                            , benhnhan.Psdangky["nguycocao"], benhnhan.Psdangky["capcuunang"], benhnhan.Psdangky["chidinhchamsoc"]
                            , benhnhan.Psdangky["tsdiung"], benhnhan.Psdangky["nhiem"], benhnhan.Psdangky["khongnguoinha"]
                            , benhnhan.Psdangky["khuyentat"], benhnhan.Psdangky["uutienhotro"], benhnhan.Psdangky["ycdichvu"]
                            , benhnhan.Psdangky["nguycotrungbinh"], benhnhan.Psdangky["diem"],
                            benhnhan.Psdangky["thuocdiung"],""}
                        , trans);
                }
                else
                {
                    // Removes any earlier pstenga row once the flag is cleared.
                    PgDelete(ClsTableName.tbl_c_pstenga, new string[] { "mabn", "makb", "maba" }, new object[] { benhnhan.Psdangky["mabn"], benhnhan.Psdangky["makb"], "" }, trans);
                
                }
                // Reached only when every write above has succeeded, so either all of them persist
                // or none do.
                trans.Commit();
                ok = true;
            }
            catch (Exception e)
            {
                // Undoes the partial writes before the exception leaves the method; the caller
                // sees the exception, not a false result.
                trans.Rollback();
                throw e;
            }
            finally
            {
                // Runs on both success and failure, after the commit or the rollback, so the
                // transaction object is released either way.
                trans.Dispose();
            }
            // At this point ok is always true, since the failure path has already thrown.
            return ok;
        }
    }
}
