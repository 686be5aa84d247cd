/*
 * Holds the dot-qualified names of database tables as public static strings, so other code can
 * name a table through a field instead of repeating the literal. The part before the dot groups
 * the tables: one entry under public, a large block under current, eight under fhi, one under
 * datlichkham, and a block under store. Each field in the store block mirrors a tbl_c_ field with
 * the same table part, so those tables have a current name and a store name. None of the fields is
 * const or readonly, so an assignment at runtime replaces the value for every later reader in the
 * process.
 */
namespace DataAccess
{
    /// <summary>
    /// Apart from one instance field, the class has only static members. Callers read the names as
    /// ClsTableName.tbl_... without creating an instance. The static initializers run before the
    /// first access to any of these fields.
    /// </summary>
    public class ClsTableName
    {
        /// <summary>
        /// With no initializer, each instance starts with false. The field is protected and per
        /// instance, so only this class and its subclasses can reach it, and it is separate from
        /// the shared static names below.
        /// </summary>
        protected bool bThangKetChuyen;

        /// <summary>
        /// This is the only name under the public prefix; the other entries use current, fhi,
        /// datlichkham or store. The values are plain strings, so nothing at compile time checks
        /// that a named table exists.
        /// </summary>
        public static string tbl_dinhkem = "public.dinhkem";
        /// <summary>
        /// Every entry from here to tbl_c_dmphong_cls takes the current prefix, whether the field
        /// is named tbl_, tbl_dm or tbl_c_. The string, not the field's prefix, decides which group
        /// a table belongs to.
        /// </summary>
        public static string tbl_cauhinhba = "current.cauhinhba";
        public static string tbl_cauhinhmay = "current.cauhinhmay";
        public static string tbl_cauhinhbacsiksk = "current.cauhinhbacsiksk";
        public static string tbl_chucnang = "current.chucnang";
        public static string tbl_dmautotext = "current.dmautotext";
        public static string tbl_dmbenhly = "current.dmbenhly";
        public static string tbl_dmbenhnhan = "current.dmbenhnhan";
        public static string tbl_dmfinger = "current.dmfinger";
        public static string tbl_dmmayvantay = "current.dmmayvantay";
        public static string tbl_dmbenhvien = "current.dmbenhvien";
        public static string tbl_dmnoicapthe = "current.dmnoicapthe";
        public static string tbl_dmbienchung = "current.dmbienchung";
        
        public static string tbl_dmbophan = "current.dmbophan";
        public static string tbl_dmcachdt = "current.dmcachdt";
        public static string tbl_dmcapdo = "current.dmcapdo";
        public static string tbl_dmchamsoc = "current.dmchamsoc";
        public static string tbl_dmchidinh = "current.dmchidinh";
        public static string tbl_dmchucai = "current.dmchucai";
        public static string tbl_dmchucvu = "current.dmchucvu";
        public static string tbl_dmnoigt = "current.dmnoigt";
        public static string tbl_dmchuyenkhoa = "current.dmchuyenkhoa";
        public static string tbl_dmbo = "current.dmbo";
        public static string tbl_bocls = "current.bocls";
        public static string tbl_dmcls = "current.dmcls";
        public static string tbl_dmdanhgia = "current.dmdanhgia";
        public static string tbl_dmdantoc = "current.dmdantoc";
        public static string tbl_dmdapung = "current.dmdapung";
        public static string tbl_dmdbtn = "current.dmdbtn";
        public static string tbl_dmdiadiem = "current.dmdiadiem";
        public static string tbl_dmdoituong = "current.dmdoituong";
        public static string tbl_dmdolot = "current.dmdolot";
        public static string tbl_dmdonvi = "current.dmdonvi";
        public static string tbl_dmlydocv = "current.dmlydocv";
        public static string tbl_dmdvt = "current.dmdvt";
        public static string tbl_dmgoithau = "current.dmgoithau";
        public static string tbl_dmhsba = "current.dmhsba";
        public static string tbl_dmhspa = "current.dmhspa";
        public static string tbl_dmhuyen = "current.dmhuyen";
        public static string tbl_dmicd = "current.dmicd";
        public static string tbl_dmkho = "current.dmkho";
        public static string tbl_dmkhocls = "current.dmkhocls";
        public static string tbl_dmkhocp = "current.dmkhocp";
        public static string tbl_dmkhoql = "current.dmkhoql";
        public static string tbl_dmloaibv = "current.dmloaibv";
        public static string tbl_dmloaick = "current.dmloaick";
        public static string tbl_dmloaicls = "current.dmloaicls";
        public static string tbl_dmloaidt = "current.dmloaidt";
        public static string tbl_dmloaidv = "current.dmloaidv";
        public static string tbl_dmloaikhoql = "current.dmloaikhoql";
        public static string tbl_dmloainv = "current.dmloainv";
        public static string tbl_dmloaipt = "current.dmloaipt";
        public static string tbl_dmloaiql = "current.dmloaiql";
        public static string tbl_dmloaitm = "current.dmloaitm";
        public static string tbl_dmloaixn = "current.dmloaixn";
        public static string tbl_dmmauda = "current.dmmauda";
        public static string tbl_dmmaytinh = "current.dmmaytinh";
        public static string tbl_dmmotabenhly = "current.dmmotabenhly";
        public static string tbl_dmnghe = "current.dmnghe";
        public static string tbl_dmngodoc = "current.dmngodoc";
        public static string tbl_dmnhanvien = "current.dmnhanvien";
        public static string tbl_dmnhomicd = "current.dmnhomicd";
        public static string tbl_dmnhommau = "current.dmnhommau";
        public static string tbl_dmnhomnd = "current.dmnhomnd";
        public static string tbl_dmnhomsp = "current.dmnhomsp";
        public static string tbl_dmnntn = "current.dmnntn";
        public static string tbl_dmnuoiduong = "current.dmnuoiduong";
        public static string tbl_dmoivo = "current.dmoivo";
        
        public static string tbl_dmphanicd = "current.dmphanicd";
        public static string tbl_dmphanung = "current.dmphanung";
        public static string tbl_dmphong = "current.dmphong";
        public static string tbl_mahoack917 = "current.mahoack917";
        public static string tbl_dmplbenh = "current.dmplbenh";
        public static string tbl_dmppde = "current.dmppde";
        public static string tbl_dmppdt = "current.dmppdt";
        public static string tbl_dmpphoisinh = "current.dmpphoisinh";
        public static string tbl_dmppvc = "current.dmppvc";
        public static string tbl_dmquocgia = "current.dmquocgia";
        public static string tbl_dmloaicb = "current.dmloaicb";
        public static string tbl_dmdonvihd = "current.dmdonvihd";
        public static string tbl_dmphonghd = "current.dmphonghd";
        public static string tbl_dmsinhthiet = "current.dmsinhthiet";
        /// <summary>
        /// This field has a tbl_c_ prefix but sits in the tbl_dm run. It has no store counterpart,
        /// so there is no tbl_s_pssinhthiet to switch to.
        /// </summary>
        public static string tbl_c_pssinhthiet = "current.pssinhthiet";
        public static string tbl_dmsoyt = "current.dmsoyt";
        public static string tbl_dmtacvu = "current.dmtacvu";
        public static string tbl_dmtaibien = "current.dmtaibien";
        
        public static string tbl_dmtgsinhhoat = "current.dmtgsinhhoat";
        public static string tbl_dmtgtv = "current.dmtgtv";
        public static string tbl_dmthanhtoan = "current.dmthanhtoan";
        public static string tbl_dmthebhyt = "current.dmthebhyt";
        public static string tbl_dmthuoc = "current.dmthuoc";
        public static string tbl_dmtiemchung = "current.dmtiemchung";
        public static string tbl_dmtienthai = "current.dmtienthai";
        public static string tbl_dmtinh = "current.dmtinh";
        public static string tbl_dmtinhtrangkh = "current.dmtinhtrangkh";
        public static string tbl_dmtinhtrangoi = "current.dmtinhtrangoi";
        public static string tbl_dmtoathuoc = "current.dmtoathuoc";
        public static string tbl_dmtongiao = "current.dmtongiao";
        public static string tbl_dmtrinhdo = "current.dmtrinhdo";
        public static string tbl_dmttdt = "current.dmttdt";
        public static string tbl_dmttkhisinh = "current.dmttkhisinh";
        public static string tbl_dmtttv = "current.dmtttv";
        public static string tbl_dmxa = "current.dmxa";

        /// <summary>
        /// This names a different table from tbl_dmxa above. The two values differ only by the
        /// trailing digits, so picking the wrong field silently targets the other table.
        /// </summary>
        public static string tbl_dmxa4750 = "current.dmxa4750";
        public static string tbl_dmxutri = "current.dmxutri";
        /// <summary>
        /// From here to tbl_dmquyenndt the field names mix tbl_, tbl_dm, tbl_ps and tbl_icd forms.
        /// All of them still point under current, and none has a store counterpart.
        /// </summary>
        public static string tbl_system = "current.system";
        public static string tbl_dmmenu = "current.dmmenu";
        public static string tbl_thangkt = "current.thangkt";
        public static string tbl_psndnhom = "current.psndnhom";
        public static string tbl_psquyennhom = "current.psquyennhom";
        public static string tbl_pssdmay = "current.pssdmay";
        public static string tbl_icdbacsi = "current.icdbacsi";
        public static string tbl_icdchuyenkhoa = "current.icdchuyenkhoa";
        public static string tbl_lichtruc = "current.lichtruc";
        public static string tbl_psquyenmenu = "current.psquyenmenu";
        public static string tbl_dmquyenno = "current.dmquyenno";
        public static string tbl_dmphankhu = "current.dmphankhu";
        public static string tbl_dmquyenndt = "current.dmquyenndt";
        /// <summary>
        /// This starts the tbl_c_ block, where the field suffix usually equals the table part.
        /// Where a tbl_s_ field with the same suffix exists, it names the store copy: tbl_c_bamat
        /// gives current.bamat and tbl_s_bamat gives store.bamat.
        /// </summary>
        public static string tbl_c_bamat = "current.bamat";
        public static string tbl_c_bangoai = "current.bangoai";
        public static string tbl_c_barhm = "current.barhm";
        public static string tbl_c_batmh = "current.batmh";
        public static string tbl_c_bnnoitru = "current.bnnoitru";
        public static string tbl_c_bnsankhoa = "current.bnsankhoa";
        public static string tbl_c_bntruyenmau = "current.bntruyenmau";
        public static string tbl_c_capsoct = "current.capsoct";
        public static string tbl_c_chidinhcls = "current.chidinhcls";
        /// <summary>
        /// This field has no tbl_s_ counterpart, unlike tbl_c_chidinhcls just above it, so only the
        /// current name exists.
        /// </summary>
        public static string tbl_c_chidinhclsksk = "current.chidinhclsksk";
        /// <summary>
        /// Here the suffix does not equal the table part. The field is tbl_c_order but the value
        /// ends in tb_order, so a name built from the suffix would give current.order, a different
        /// table. Read the field itself. There is also no store counterpart.
        /// </summary>
        public static string tbl_c_order = "current.tb_order";
        public static string tbl_c_chitietxn = "current.chitietxn";
        public static string tbl_c_chungtu = "current.chungtu";
        public static string tbl_c_chuyenphong = "current.chuyenphong";
        public static string tbl_c_chuyenvien = "current.chuyenvien";
        public static string tbl_c_congno = "current.congno";
        public static string tbl_c_ekippt = "current.ekippt";
        public static string tbl_c_hbcnsinhhoat = "current.hbcnsinhhoat";
        public static string tbl_c_hbdichte = "current.hbdichte";
        public static string tbl_c_hbhoisinh = "current.hbhoisinh";
        public static string tbl_c_hbphukhoa = "current.hbphukhoa";
        public static string tbl_c_hbqtkythai = "current.hbqtkythai";
        public static string tbl_c_hbqtsinhtruong = "current.hbqtsinhtruong";
        public static string tbl_c_hbsankhoa = "current.hbsankhoa";
        public static string tbl_c_hbtresosinh = "current.hbtresosinh";
        public static string tbl_c_hbtsbenh = "current.hbtsbenh";
        public static string tbl_c_kbdieuduong = "current.kbdieuduong";
        public static string tbl_c_kbhuyethoc = "current.kbhuyethoc";
        public static string tbl_c_kbmat = "current.kbmat";
        public static string tbl_c_kbmatgl = "current.kbmatgl";
        public static string tbl_c_kbmatlvn = "current.kbmatlvn";
        public static string tbl_c_kbmatte = "current.kbmatte";
        public static string tbl_c_kbphukhoa = "current.kbphukhoa";
        public static string tbl_c_kbrhm = "current.kbrhm";
        public static string tbl_c_kbsan = "current.kbsan";
        public static string tbl_c_kbthankinh = "current.kbthankinh";
        public static string tbl_c_kbtmh = "current.kbtmh";
        public static string tbl_c_kbtongquat = "current.kbtongquat";
        public static string tbl_c_kbtqmat = "current.kbtqmat";
        public static string tbl_c_kbtresosinh = "current.kbtresosinh";
        public static string tbl_c_kehoach = "current.kehoach";
        public static string tbl_c_khambenh = "current.khambenh";
        public static string tbl_c_ngaylv = "current.ngaylv";
        /// <summary>
        /// Neither tbl_c_ordinal nor tbl_c_led below has a store counterpart, so these two tables
        /// are reachable only under current.
        /// </summary>
        public static string tbl_c_ordinal = "current.ordinal";
        public static string tbl_c_led = "current.led";
        public static string tbl_c_nhatky = "current.nhatky";
        public static string tbl_c_phauthuat = "current.phauthuat";
        public static string tbl_c_psbnbienchung = "current.psbnbienchung";
        public static string tbl_c_psbntaibien = "current.psbntaibien ";
        public static string tbl_c_psdangky = "current.psdangky";
        /// <summary>
        /// This field and tbl_c_benhnhanno below have only a current name, like
        /// tbl_c_chidinhclsksk. tbl_c_psdangky just above does have a store pair.
        /// </summary>
        public static string tbl_c_psdangkyksk = "current.psdangkyksk";
        public static string tbl_c_benhnhanno = "current.benhnhanno";
        /// <summary>
        /// From here through tbl_c_tongketba, each field has a store pair in the tbl_s_ block,
        /// listed in the same order, so the two runs can be compared line by line.
        /// </summary>
        public static string tbl_c_psdmtk = "current.psdmtk";
        public static string tbl_c_pshdxn = "current.pshdxn";
        public static string tbl_c_pshinhanh = "current.pshinhanh";
        public static string tbl_c_pshspa = "current.pshspa";
        public static string tbl_c_pskehoachct = "current.pskehoachct";
        public static string tbl_c_pskhamha = "current.pskhamha";
        public static string tbl_c_pskhamxn = "current.pskhamxn";
        public static string tbl_c_psmotabenhly = "current.psmotabenhly";
        public static string tbl_c_psmotaxn = "current.psmotaxn";
        public static string tbl_c_pssttcls = "current.pssttcls";
        public static string tbl_c_psthuocthau = "current.psthuocthau";
        public static string tbl_c_pstonkho = "current.pstonkho";
        public static string tbl_c_psttthuoc = "current.psttthuoc";
        public static string tbl_c_qtdieutri = "current.qtdieutri";
        public static string tbl_c_soba = "current.soba";
        public static string tbl_c_sobn = "current.sobn";
        public static string tbl_c_sokb = "current.sokb";
        public static string tbl_c_tainan = "current.tainan";
        public static string tbl_c_thuchi = "current.thuchi";
        public static string tbl_c_tksanbd = "current.tksanbd";
        public static string tbl_c_tongketba = "current.tongketba";
        /// <summary>
        /// The entries from here to tbl_c_dmphong_cls have no tbl_s_ counterpart. Giving one of
        /// these tables a store copy means adding a matching tbl_s_ field as well.
        /// </summary>
        public static string tbl_c_chinhdoituong = "current.chinhdoituong";
        public static string tbl_c_psdieuchuyen = "current.psdieuchuyen";
        public static string tbl_c_capthe = "current.capthe";
        public static string tbl_c_nghiom = "current.nghiom";
        public static string tbl_c_nghiduongthai = "current.nghiduongthai";
        public static string tbl_c_vippssuckhoe = "current.vippssuckhoe";
        public static string tbl_c_khaibaoyte = "current.khaibaoyte";
        public static string tbl_c_pstenga = "current.pstenga";
        /// <summary>
        /// This is separate from tbl_dmphong above. Its value ends in dmphong_cls, so the two
        /// fields name different tables even though both sit under current.
        /// </summary>
        public static string tbl_c_dmphong_cls = "current.dmphong_cls";

        /// <summary>
        /// This starts the block of eight fhi names. Both the field and the table part repeat the
        /// fhi_ prefix, and none of them has a current or store counterpart.
        /// </summary>
        public static string tbl_fhi_loaibenhnhan = "fhi.fhi_loaibenhnhan";
        public static string tbl_fhi_phacdo = "fhi.fhi_phacdo";
        public static string tbl_fhi_dieutriarv = "fhi.fhi_dieutriarv";
        public static string tbl_fhi_quanhe = "fhi.fhi_quanhe";
        public static string tbl_fhi_dmchon = "fhi.fhi_dmchon";
        public static string tbl_fhi_henkham = "fhi.fhi_henkham";
        public static string tbl_fhi_dmnoikhangdinhhiv = "fhi.fhi_dmnoikhangdinhhiv";
        /// <summary>
        /// Its last part, qtdieutri, is shared with tbl_c_qtdieutri and tbl_s_qtdieutri, yet it
        /// names a third table under the fhi prefix. The three fields are not interchangeable.
        /// </summary>
        public static string tbl_fhi_qtdieutri = "fhi.fhi_qtdieutri";

        /// <summary>
        /// The field's dlk prefix does not match the value's datlichkham prefix. This is the only
        /// entry under that prefix.
        /// </summary>
        public static string tbl_dlk_dangkykol = "datlichkham.dangkykol";

        /// <summary>
        /// This starts the store block. Each tbl_s_ field has a tbl_c_ field with the same suffix
        /// and the same table part under current, listed in the same relative order. Current-only
        /// entries are simply skipped here.
        /// </summary>
        public static string tbl_s_bamat = "store.bamat";
        public static string tbl_s_bangoai = "store.bangoai";
        public static string tbl_s_barhm = "store.barhm";
        public static string tbl_s_batmh = "store.batmh";
        public static string tbl_s_bnnoitru = "store.bnnoitru";
        public static string tbl_s_bnsankhoa = "store.bnsankhoa";
        public static string tbl_s_bntruyenmau = "store.bntruyenmau";
        public static string tbl_s_capsoct = "store.capsoct";
        public static string tbl_s_chidinhcls = "store.chidinhcls";
        public static string tbl_s_chitietxn = "store.chitietxn";
        public static string tbl_s_chungtu = "store.chungtu";
        /// <summary>
        /// In the current block, tbl_c_chuyenvien sits between chuyenphong and congno, but it has
        /// no store entry, so congno follows directly here.
        /// </summary>
        public static string tbl_s_chuyenphong = "store.chuyenphong";
        public static string tbl_s_congno = "store.congno";
        public static string tbl_s_ekippt = "store.ekippt";
        public static string tbl_s_hbcnsinhhoat = "store.hbcnsinhhoat";
        public static string tbl_s_hbdichte = "store.hbdichte";
        public static string tbl_s_hbhoisinh = "store.hbhoisinh";
        public static string tbl_s_hbphukhoa = "store.hbphukhoa";
        public static string tbl_s_hbqtkythai = "store.hbqtkythai";
        public static string tbl_s_hbqtsinhtruong = "store.hbqtsinhtruong";
        public static string tbl_s_hbsankhoa = "store.hbsankhoa";
        public static string tbl_s_hbtresosinh = "store.hbtresosinh";
        public static string tbl_s_hbtsbenh = "store.hbtsbenh";
        public static string tbl_s_kbdieuduong = "store.kbdieuduong";
        public static string tbl_s_kbhuyethoc = "store.kbhuyethoc";
        public static string tbl_s_kbmat = "store.kbmat";
        public static string tbl_s_kbmatgl = "store.kbmatgl";
        public static string tbl_s_kbmatlvn = "store.kbmatlvn";
        public static string tbl_s_kbmatte = "store.kbmatte";
        public static string tbl_s_kbphukhoa = "store.kbphukhoa";
        public static string tbl_s_kbrhm = "store.kbrhm";
        public static string tbl_s_kbsan = "store.kbsan";
        public static string tbl_s_kbthankinh = "store.kbthankinh";
        public static string tbl_s_kbtmh = "store.kbtmh";
        public static string tbl_s_kbtongquat = "store.kbtongquat";
        public static string tbl_s_kbtqmat = "store.kbtqmat";
        public static string tbl_s_kbtresosinh = "store.kbtresosinh";
        public static string tbl_s_kehoach = "store.kehoach";
        public static string tbl_s_khambenh = "store.khambenh";
        public static string tbl_s_ngaylv = "store.ngaylv";
        /// <summary>
        /// In the current block, tbl_c_ordinal and tbl_c_led sit between ngaylv and nhatky. They
        /// have no store copies, so nhatky comes straight after ngaylv here.
        /// </summary>
        public static string tbl_s_nhatky = "store.nhatky";
        public static string tbl_s_phauthuat = "store.phauthuat";
        public static string tbl_s_psbnbienchung = "store.psbnbienchung";
        public static string tbl_s_psbntaibien = "store.psbntaibien ";
        /// <summary>
        /// This is the store copy of tbl_c_psdangky. The ksk variant tbl_c_psdangkyksk and
        /// tbl_c_benhnhanno have no store entries, so the next field is psdmtk.
        /// </summary>
        public static string tbl_s_psdangky = "store.psdangky";
        public static string tbl_s_psdmtk = "store.psdmtk";
        public static string tbl_s_pshdxn = "store.pshdxn";
        public static string tbl_s_pshinhanh = "store.pshinhanh";
        public static string tbl_s_pshspa = "store.pshspa";
        public static string tbl_s_pskehoachct = "store.pskehoachct";
        public static string tbl_s_pskhamha = "store.pskhamha";
        public static string tbl_s_pskhamxn = "store.pskhamxn";
        public static string tbl_s_psmotabenhly = "store.psmotabenhly";
        public static string tbl_s_psmotaxn = "store.psmotaxn";
        public static string tbl_s_pssttcls = "store.pssttcls";
        public static string tbl_s_psthuocthau = "store.psthuocthau";
        public static string tbl_s_pstonkho = "store.pstonkho";
        public static string tbl_s_psttthuoc = "store.psttthuoc";
        /// <summary>
        /// This is the store twin of tbl_c_qtdieutri. tbl_fhi_qtdieutri has the same last part but
        /// belongs to neither pair.
        /// </summary>
        public static string tbl_s_qtdieutri = "store.qtdieutri";
        public static string tbl_s_soba = "store.soba";
        public static string tbl_s_sobn = "store.sobn";
        public static string tbl_s_sokb = "store.sokb";
        public static string tbl_s_tainan = "store.tainan";
        public static string tbl_s_thuchi = "store.thuchi";
        public static string tbl_s_tksanbd = "store.tksanbd";
        /// <summary>
        /// This is the last store entry, paired with tbl_c_tongketba. In the current block,
        /// tongketba is followed by tbl_c_chinhdoituong and the other current-only names, which
        /// have no store copies.
        /// </summary>
        public static string tbl_s_tongketba = "store.tongketba";
    }
}
