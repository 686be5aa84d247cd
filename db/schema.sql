-- Schema for HosReg: the tables and columns that the program's SQL reads and writes
-- (003_DataAccess adapters, ClsDDmBenhNhan, ClsKSKHopDong), in the types their parameters
-- and casts imply. Loaded by db/create.sh.

CREATE SCHEMA IF NOT EXISTS current;
CREATE SCHEMA IF NOT EXISTS datlichkham;
CREATE SCHEMA IF NOT EXISTS fhi;
CREATE SCHEMA IF NOT EXISTS sms;
CREATE SCHEMA IF NOT EXISTS store;

-- Some SQL names tables without a schema (dmthebhyt, dmnhanvien, dmchucai ...).
DO $$ BEGIN
    EXECUTE format('ALTER DATABASE %I SET search_path = current, public', current_database());
END $$;
SET search_path = current, public;

-- current.isnull(value, default): COALESCE under the name the SQL uses.
CREATE FUNCTION current.isnull(anyelement, anyelement) RETURNS anyelement
    LANGUAGE sql IMMUTABLE AS 'SELECT COALESCE($1, $2)';

-- current.sumtext(text): concatenates the group's texts; the callers append their own separator.
CREATE AGGREGATE current.sumtext(text) (SFUNC = textcat, STYPE = text, INITCOND = '');

CREATE TABLE current.benhnhanno (
    dathu numeric,
    mabn varchar,
    ngaydk timestamp,
    tongno numeric,
    xoa numeric
);

CREATE TABLE current.bnnoitru (
    bant numeric,
    buong varchar,
    cannang numeric,
    cdoantd varchar,
    chieucao numeric,
    dtss varchar,
    ghichu varchar,
    huyetap varchar,
    kqcdoan varchar,
    kqcdoanp varchar,
    kqcdoanpvv varchar,
    kqcdoanvv varchar,
    loidan varchar,
    lydovv varchar,
    maba varchar,
    mabenhan varchar,
    mabn varchar,
    mabvdk varchar,
    mabvkb varchar,
    macc varchar,
    mach numeric,
    madt varchar,
    madv varchar,
    madvvv varchar,
    mahsba varchar,
    maicd varchar,
    maicdp varchar,
    maicdpvv varchar,
    maicdvv varchar,
    makb varchar,
    manoicap varchar,
    manv varchar,
    manvvv varchar,
    maphong varchar,
    mathe varchar,
    mienchitra numeric,
    namkt varchar,
    namsinh numeric,
    namvien integer,
    ngay5nam timestamp,
    ngaybd date,
    ngaykt date,
    ngayrv timestamp,
    ngayvv timestamp,
    nhietdo numeric,
    nhiptho numeric,
    noigt varchar,
    ptthu numeric,
    ravien numeric,
    sogiuong varchar,
    thangkt varchar,
    thetam numeric,
    tuyen numeric,
    tuyenxml numeric,
    vanchuyen numeric,
    tinhtrangvv numeric,
    ngaykcb timestamp,
    manoigt varchar,
    luongtt numeric,
    themoi numeric,
    hangbv numeric,
    tienthu numeric,
    tienthu_ktc numeric,
    mahongheo varchar,
    ptngansach numeric,
    ngaymienct timestamp,
    vongdau numeric,
    tuyenbv numeric,
    sdnguonkhac numeric,
    vongnguc numeric
);

CREATE TABLE current.bocls (
    mabo varchar,
    macls varchar,
    thutu numeric
);

CREATE TABLE current.capthe (
    mabn varchar,
    ngaycap timestamp
);

CREATE TABLE current.cauhinh_phong_cls (
    macls varchar,
    maphong varchar
);

CREATE TABLE current.cauhinhbacsiksk (
    manv_cls varchar,
    manv_dalieu varchar,
    manv_ketluan varchar,
    manv_mat varchar,
    manv_ngoaikhoa varchar,
    manv_noikhoa varchar,
    manv_rhm varchar,
    manv_sanphukhoa varchar,
    manv_tmh varchar
);

CREATE TABLE current.cauhinhmay (
    bankham numeric,
    com varchar,
    maphong varchar,
    module varchar,
    phienban varchar,
    tenmay varchar,
    tenmayw varchar
);

CREATE TABLE current.chidinhcls (
    bant numeric,
    bhyt numeric,
    chenhlech numeric,
    chiphint numeric,
    dain numeric,
    dalappttt numeric,
    dath numeric DEFAULT 0,
    dathu numeric DEFAULT 0,
    dichvu numeric,
    dinhsuat numeric,
    divat varchar,
    dongia numeric,
    dongiausd numeric,
    giabh numeric,
    giabhdm numeric,
    id varchar,
    idchidinh varchar,
    iddienbien varchar,
    idpacs varchar,
    kqcdoan varchar,
    kqcdoanp varchar,
    ktcao numeric,
    ldanh numeric,
    maba varchar,
    mabn varchar,
    macls varchar,
    madt varchar,
    madv varchar,
    maicd varchar,
    maicdp varchar,
    makb varchar,
    manoigt varchar,
    manv varchar,
    maphong varchar,
    mathe varchar,
    miengiam numeric,
    mienphi numeric,
    namkt varchar,
    ngaykcb timestamp,
    ngayxoa timestamp,
    noitru numeric,
    ptmiengiam numeric,
    pttraituyen numeric,
    soctvp varchar,
    soluong numeric,
    sophong varchar,
    stt numeric,
    stt_led numeric,
    taikhoan varchar,
    tenclsphu varchar,
    tenmay varchar,
    tenyhct varchar,
    thangkt varchar,
    thanhtien numeric,
    thanhtienmg numeric,
    thanhtienusd numeric,
    thatthuchenhlech numeric,
    tile numeric,
    tinhtrang numeric,
    tygia numeric,
    xoa numeric DEFAULT 0,
    soctvphd varchar,
    giolaymau varchar,
    mayhct varchar
);

CREATE TABLE current.chidinhclsksk (
    dongia numeric,
    mabn varchar,
    macls varchar,
    madvhd varchar,
    namkt varchar,
    ngaykcb timestamp,
    thangkt varchar
);

CREATE TABLE current.chinhdoituong (
    maba varchar,
    mabn varchar,
    mabvdk varchar,
    mabvdk_bd varchar,
    madt varchar,
    madt_bd varchar,
    makb varchar,
    mathe varchar,
    mathe_bd varchar,
    namkt varchar,
    ngaybd date,
    ngaybd_bd date,
    ngaychinh timestamp,
    ngaykt date,
    ngaykt_bd date,
    noitru numeric,
    taikhoan varchar,
    tenmay varchar,
    thangkt varchar
);

CREATE TABLE current.chungtu (
    bant numeric,
    benhnang varchar,
    boan varchar,
    chedoan varchar,
    dain numeric,
    ghichu varchar,
    iddienbien varchar,
    kho varchar,
    kqcdoan varchar,
    kqcdoanp varchar,
    kyhieu varchar,
    loaixn varchar,
    mabn varchar,
    madt varchar,
    madv varchar,
    maicd varchar,
    maicdp varchar,
    makh varchar,
    manv varchar,
    maphong varchar,
    muangoai numeric,
    namkt varchar,
    ngayhd timestamp,
    ngaylap timestamp,
    ngayuong numeric,
    noitru numeric,
    phancm varchar,
    sinhhoat varchar,
    sohd varchar,
    taikham numeric,
    taikhoan varchar,
    thangkt varchar,
    thobt varchar,
    toatutruc numeric,
    trekhat varchar,
    tresot varchar,
    xoa numeric,
    khole varchar,
    thanhtien numeric,
    tutruc varchar,
    maba varchar
);

CREATE TABLE current.chuyenphong (
    mabn varchar,
    madvc varchar,
    makb varchar,
    mapc varchar
);

CREATE TABLE current.chuyenvien (
    kqcdoan varchar,
    kqcdoanp varchar,
    lydoct numeric,
    maba varchar,
    mabn varchar,
    maicd varchar,
    makb varchar,
    malydocv varchar,
    manv varchar,
    ngaycv timestamp,
    socv varchar,
    xoa numeric
);

CREATE TABLE current.dmbenhnhan (
    bhxh varchar,
    bophan_ksk varchar,
    chucdanh_ksk varchar,
    cmnd varchar,
    diachi varchar,
    diachinoict varchar,
    dienthoai varchar,
    email varchar,
    ghichu_ksk varchar,
    giayks varchar,
    gioitinh numeric,
    hinh bytea,
    holot varchar,
    mabn varchar,
    macv varchar,
    madt varchar,
    madtuong varchar,
    maloaicb varchar,
    manghe varchar,
    maqg varchar,
    matg varchar,
    maxa varchar,
    mstnoict varchar,
    ngaycap timestamp,
    ngaysinh date,
    nhom_mau varchar,
    noicap varchar,
    noict varchar,
    opc numeric,
    ten varchar,
    thamgiabh date,
    ttbenhnhan numeric,
    xuatnt numeric
);

CREATE TABLE current.dmbenhvien (
    cskcb varchar,
    cungtuyen numeric,
    mabv varchar,
    matinh varchar,
    tenbv varchar,
    tuyencmkt numeric,
    xoa numeric,
    bhyt numeric,
    diachi varchar
);

CREATE TABLE current.dmbo (
    mabo varchar,
    madvhd varchar,
    tenbo varchar
);

CREATE TABLE current.capsoct (
    thangkt varchar,
    namkt varchar,
    loaixn varchar,
    tenmay varchar,
    maloai varchar,
    stt integer
);

CREATE TABLE current.dmchucai (
    macc varchar,
    madt varchar,
    maql varchar,
    moi numeric,
    ngaygiahan timestamp,
    ptngansach numeric,
    ptthu numeric,
    sotltt_ktc numeric,
    uutien numeric,
    vanchuyen numeric,
    tencc varchar,
    macdinh numeric
);

CREATE TABLE current.dmchucvu (
    macv varchar,
    tencv varchar
);

CREATE TABLE current.dmcls (
    bhyt numeric,
    chiphint numeric,
    dichvu numeric,
    diengiaicls varchar,
    dvt varchar,
    giabh numeric,
    giabh03 numeric,
    giabh07 numeric,
    giadan numeric,
    giadan03 numeric,
    giadan07 numeric,
    giadv numeric,
    giadv03 numeric,
    giadv07 numeric,
    giausd numeric,
    gioitinh numeric,
    dinhsuat numeric,
    kho varchar,
    ktcao numeric,
    laybo numeric,
    ldanh numeric,
    macha varchar,
    mack varchar,
    macls varchar,
    maloai varchar,
    mienphi numeric,
    nguonkhac numeric,
    ptmiengiam numeric,
    pttraituyen numeric,
    slmau varchar,
    songay numeric,
    stt numeric,
    sttxn numeric,
    sudung numeric,
    tencls varchar,
    thuchien numeric,
    tt37 numeric,
    tyle_tt numeric,
    trisobt varchar
);

CREATE TABLE current.dmdantoc (
    madt varchar,
    tendt varchar
);

CREATE TABLE current.dmdoituong (
    bhyt numeric,
    cccd_required varchar,
    cothe numeric,
    macls varchar,
    madt varchar,
    sdnguonkhac numeric,
    tendt varchar,
    tienck numeric,
    tienckdv numeric,
    xoa numeric
);

CREATE TABLE current.dmdonvi (
    khoaduoc numeric,
    madv varchar,
    tendv varchar,
    xoa numeric
);

CREATE TABLE current.dmdonvihd (
    diachi varchar,
    khoa boolean,
    maclsloaitru varchar,
    madvhd varchar,
    maxa varchar,
    tendvhd varchar,
    xoa numeric,
    tile numeric
);

CREATE TABLE current.dmfinger (
    fingerindex numeric,
    mabn varchar,
    phai varchar,
    trai varchar
);

CREATE TABLE current.dmhsba (
    mahsba varchar,
    tenhsba varchar
);

CREATE TABLE current.dmhuyen (
    mahuyen varchar,
    matinh varchar,
    tenhuyen varchar
);

CREATE TABLE current.dmicd (
    capchuyenmon varchar,
    maicd varchar,
    manhom varchar,
    tenrieng varchar,
    tenviet varchar,
    xoa numeric
);

CREATE TABLE current.dmkhocls (
    diengiai varchar,
    kho varchar
);

CREATE TABLE current.dmloaicb (
    maloaicb varchar,
    tenloaicb varchar
);

CREATE TABLE current.dmloaicls (
    kho varchar,
    maloai varchar,
    phieuyc varchar,
    stt numeric,
    tenloai varchar
);

CREATE TABLE current.dmloaipt (
    maloai varchar,
    tenloai varchar
);

CREATE TABLE current.dmlydocv (
    diengiai varchar,
    malydocv varchar
);

CREATE TABLE current.dmmayvantay (
    id varchar,
    key varchar,
    serial varchar
);

CREATE TABLE current.dmnghe (
    manghe varchar,
    tennghe varchar
);

CREATE TABLE current.dmnhanvien (
    chuky varchar,
    duockham varchar,
    holot varchar,
    loai varchar,
    manv varchar,
    matkhau varchar,
    taikhoan varchar,
    ten varchar,
    trangthai numeric,
    madv varchar
);

CREATE TABLE current.dmnhomicd (
    manhom varchar,
    tennhom varchar
);

CREATE TABLE current.dmnoicapcccd (
    id numeric,
    noicap varchar,
    stt numeric
);

CREATE TABLE current.dmnoicapthe (
    manoicap varchar,
    tennoicap varchar
);

CREATE TABLE current.dmnoigt (
    manoigt varchar,
    noigt varchar
);

CREATE TABLE current.dmphankhu (
    led numeric,
    phankhu varchar
);

CREATE TABLE current.dmphong (
    dichvu numeric,
    loaiphong varchar,
    mack varchar,
    madv varchar,
    makv varchar,
    maphong varchar,
    noingoai numeric,
    sophong varchar,
    succhua numeric,
    tenphong varchar,
    thannhantao numeric,
    xoa numeric,
    stt numeric
);

CREATE TABLE current.dmphong_cls (
    maphong varchar,
    ngay timestamp,
    sophong varchar,
    stt numeric
);

CREATE TABLE current.dmphonghd (
    madvhd varchar,
    maphonghd varchar,
    tenphonghd varchar
);

CREATE TABLE current.dmplbenh (
    mapl varchar,
    tenpl varchar
);

CREATE TABLE current.dmppvc (
    diengiai varchar,
    mappvc varchar
);

CREATE TABLE current.dmquocgia (
    maqg varchar,
    tenqg varchar
);

CREATE TABLE current.dmquyenndt (
    denso varchar,
    kyhieu varchar,
    ngungsd numeric,
    quyen varchar,
    sohientai varchar,
    sudung numeric,
    tuso varchar
);

CREATE TABLE current.dmquyenno (
    denso varchar,
    kyhieu varchar,
    ngungsd numeric,
    quyen varchar,
    sohientai varchar,
    sudung numeric,
    tuso varchar
);

CREATE TABLE current.dmthebhyt (
    chuaky varchar,
    khoa numeric,
    mabn varchar,
    mabvdk varchar,
    mabvkb varchar,
    macc varchar,
    manoicap varchar,
    mathe varchar,
    namkt varchar,
    ngaybd date,
    ngaycuoi integer default 0,
    ngaykcb timestamp,
    ngaykt date,
    themoi numeric,
    songay integer
);

CREATE TABLE current.dmthuoc (
    dachat numeric,
    dvt varchar,
    hamluong varchar,
    mahh varchar,
    maloai varchar,
    tenhc varchar,
    tenhh varchar,
    theodon numeric
);

CREATE TABLE current.dmtinh (
    matinh varchar,
    tentinh varchar
);

CREATE TABLE current.dmtongiao (
    matg varchar,
    tentg varchar
);

CREATE TABLE current.dmxa (
    mahuyen varchar,
    maxa varchar,
    tenxa varchar,
    viettat varchar
);

CREATE TABLE current.dmxa4750 (
    id varchar,
    mahuyen varchar,
    matinh varchar,
    maxa varchar,
    tenhuyen varchar,
    tentinh varchar,
    tenxa varchar,
    viettat varchar,
    loai numeric
);

CREATE TABLE current.ekippt (
    manv varchar,
    phauthuat numeric,
    id varchar
);

CREATE TABLE current.gdpsthoiquen (
    mabn varchar
);

CREATE TABLE current.hbtsbenh (
    maba varchar,
    mabn varchar,
    makb varchar,
    qtbenhly varchar,
    tsbanthan varchar,
    tsgiadinh varchar
);

CREATE TABLE current.kbtongquat (
    bophan varchar,
    daxutri varchar,
    kqcls varchar,
    maba varchar,
    mabn varchar,
    makb varchar,
    tmh varchar,
    toanthan varchar
);

CREATE TABLE current.khaibaoyte (
    dauhong integer,
    ho integer,
    khotho integer,
    mabn varchar,
    makb varchar,
    namkt varchar,
    ngaylap timestamp,
    ngayxoa timestamp,
    ngoaitinh_di integer,
    ngoaitinh_di_huyen varchar,
    ngoaitinh_di_tinh varchar,
    ngoaitinh_tx integer,
    ngoaitinh_tx_huyen varchar,
    ngoaitinh_tx_ten varchar,
    ngoaitinh_tx_tinh varchar,
    sot integer,
    thangkt varchar,
    xoa numeric
);

CREATE TABLE current.khambenh (
    bant numeric,
    cannang numeric,
    chieucao numeric,
    dakham numeric,
    fio2 varchar,
    hb varchar,
    huyetap varchar,
    kqcdoan varchar,
    kqcdoanp varchar,
    lydo varchar,
    maba varchar,
    mabn varchar,
    mabv varchar,
    mach numeric,
    madv varchar,
    maicd varchar,
    maicdp varchar,
    makb varchar,
    manv varchar,
    maphong varchar,
    mapl varchar,
    maxt varchar,
    namkt varchar,
    ngaybenh numeric,
    ngaykcb timestamp,
    nhietdo numeric,
    nhiptho numeric,
    sohd varchar,
    sott numeric,
    taikhoan varchar,
    tenmay varchar,
    thangkt varchar,
    tinhtrang numeric,
    tuvankhac varchar,
    vongdau numeric,
    vongnguc numeric,
    xoa numeric DEFAULT 0,
    xutritenga varchar,
    dain numeric
);

CREATE TABLE current.led (
    ban numeric,
    denso numeric,
    ngaykcb timestamp,
    phankhu varchar,
    tuso numeric
);

CREATE TABLE current.lichtruc (
    manv varchar,
    trangthai numeric
);

CREATE TABLE current.mahoack917 (
    mack varchar,
    tenck varchar
);

CREATE TABLE current.ngaylv (
    ngay timestamp,
    thang varchar,
    khoa smallint
);

CREATE TABLE current.nghiduongthai (
    denngay timestamp,
    ghichu varchar,
    iddienbien varchar,
    kyhieu varchar,
    lydo varchar,
    maba varchar,
    mabn varchar,
    madd varchar,
    madv varchar,
    makb varchar,
    manv varchar,
    mathe varchar,
    namkt varchar,
    namsinh integer,
    ngaylap timestamp,
    ngayxoa timestamp,
    noict varchar,
    quyen varchar,
    sobhxh varchar,
    songay integer,
    sophieu varchar,
    tenmay varchar,
    thangkt varchar,
    tungay timestamp,
    xoa numeric,
    tuanthai integer
);

CREATE TABLE current.nghiom (
    denngay timestamp,
    ghichu varchar,
    hotencha varchar,
    hotenme varchar,
    iddienbien varchar,
    kyhieu varchar,
    lydo varchar,
    maba varchar,
    mabn varchar,
    madd varchar,
    madv varchar,
    makb varchar,
    manv varchar,
    mathe varchar,
    namkt varchar,
    namsinh integer,
    ngaylap timestamp,
    ngayxoa timestamp,
    noict varchar,
    quyen varchar,
    sobhxh varchar,
    songay integer,
    sophieu varchar,
    tenmay varchar,
    thangkt varchar,
    tungay timestamp,
    xoa numeric
);

CREATE TABLE current.nhatky (
    module varchar,
    ngaygio timestamp,
    noidung varchar,
    tacvu varchar,
    taikhoan varchar,
    tenmay varchar
);

CREATE TABLE current.ordinal (
    denso numeric,
    ngaykcb timestamp,
    phankhu varchar,
    so numeric,
    tenmayw varchar,
    tuso numeric
);

CREATE TABLE current.phauthuat (
    ghichu varchar,
    id varchar,
    kqcdoanps varchar,
    kqcdoanpt varchar,
    kqcdoans varchar,
    kqcdoant varchar,
    maba varchar,
    mabn varchar,
    macls varchar,
    madv varchar,
    maicds varchar,
    maicdt varchar,
    makb varchar,
    maloai varchar,
    mappvc varchar,
    namkt varchar,
    ngaygiobd timestamp,
    thangkt varchar
);

CREATE TABLE current.psdangky (
    bacluong varchar,
    bant numeric,
    benhnhan_lao numeric,
    bntaikham varchar,
    cacbenh_ksk varchar,
    cangiaiquyet_ksk varchar,
    cannang numeric,
    cbsv varchar,
    cdoantd varchar,
    chieucao numeric,
    cmndqh varchar,
    co_ksk varchar,
    cothe numeric,
    cotk numeric,
    cv2384 varchar,
    dain numeric,
    dalieu_ksk varchar,
    dathu numeric,
    denngaytd timestamp,
    diachiqh varchar,
    dienthoaiqh varchar,
    dieutriopc numeric,
    dtss varchar,
    dvttuoi numeric,
    ghichu_ksk varchar,
    giaychungsinh varchar,
    giayluu bytea,
    giayluuchuyentuyen bytea,
    giayxacnhan varchar,
    giayxacnhancutru numeric,
    hangbv numeric,
    hohap_ksk varchar,
    hotenqh varchar,
    huyetap varchar,
    keluu varchar,
    khamdv numeric,
    loaibn numeric,
    loaiqh varchar,
    luongtt numeric,
    luubenh numeric,
    maba varchar,
    mabn varchar,
    mabv_dieutri_lao varchar,
    mabvdk varchar,
    mabvkb varchar,
    macc varchar,
    mach numeric,
    madt varchar,
    madv varchar,
    madvhd varchar,
    mahongheo varchar,
    maicdtd varchar,
    makb varchar,
    manoicap varchar,
    manoigt varchar,
    maphong varchar,
    maphong_inphieu varchar,
    maphongbd varchar,
    maphonghd varchar,
    matbenh_ksk varchar,
    mathe varchar,
    mathe_gh varchar,
    mienchitra numeric,
    namkt varchar,
    namsinh numeric,
    ngay5nam timestamp,
    ngaybd date,
    ngaybd_gh date,
    ngaychungnhan_lao timestamp,
    ngaydk timestamp,
    ngayinphieu timestamp,
    ngaykt date,
    ngaykt_gh date,
    ngaymienct timestamp,
    ngaytaikham timestamp,
    ngoaikhoa_ksk varchar,
    nguycotenga numeric,
    nhietdo numeric,
    nhiptho numeric,
    noigt varchar,
    noitiet_ksk varchar,
    plsuckhoe_ksk varchar,
    psphaitra numeric,
    ptngansach numeric,
    ptthu numeric,
    quetcccd varchar,
    rhmbenh_ksk varchar,
    sangloctenga varchar,
    sanphukhoa_ksk varchar,
    sdnguonkhac numeric,
    sms numeric,
    socttd varchar,
    soluutru varchar,
    sott numeric,
    taikham numeric,
    taikhoan varchar,
    tamthan_ksk varchar,
    tenmay varchar,
    than_ksk varchar,
    thangkt varchar,
    thankinh_ksk varchar,
    themoi numeric,
    thetam numeric,
    tienck numeric,
    tienthu numeric,
    tienthu_ktc numeric,
    tiepnhan varchar,
    tieuhoa_ksk varchar,
    tinhtrang numeric,
    tmhbenh_ksk varchar,
    tngt varchar,
    trangthai_ketluan_ksk numeric,
    trangthaichuyentuyen varchar,
    ttkham numeric default 0,
    tuanhoan_ksk varchar,
    tungaytd timestamp,
    tuoi numeric,
    tuyen numeric,
    tuyenbv numeric,
    tuyenxml numeric,
    uutien numeric,
    vanchuyen numeric,
    vongdau numeric,
    vongnguc numeric,
    xoa numeric DEFAULT 0,
    amdao_ksk varchar,
    denghi_ksk varchar,
    diung_ksk varchar,
    ketluan_ksk varchar,
    kqcls_ksk varchar,
    noingoaikhoa_ksk varchar,
    tsgiadinh_ksk varchar,
    tucung_ksk varchar,
    tuyenvu_ksk varchar,
    madvvv varchar,
    maicd varchar,
    maicdp varchar
);

CREATE TABLE current.psdangkyksk (
    dadangky numeric,
    mabn varchar,
    madt varchar,
    madv varchar,
    madvhd varchar,
    maphong varchar,
    namkt varchar,
    ngaydk timestamp,
    taikhoan varchar,
    tenmay varchar,
    thangkt varchar
);

CREATE TABLE current.psdieuchuyen (
    maphong varchar,
    maphongdc varchar
);

CREATE TABLE current.pshdxn (
    bhyt numeric,
    giaban numeric,
    giabhyt numeric,
    giakc numeric,
    giavat numeric,
    loaixn varchar,
    mabn varchar,
    mahh varchar,
    makh varchar,
    maphong varchar,
    ngaylap timestamp,
    sdnguonkhac numeric,
    sohd varchar,
    stt varchar,
    taikhoan varchar,
    thanhtien numeric,
    thanhtienbhyt numeric,
    theodon numeric,
    thuock varchar,
    tienvat numeric,
    xoa numeric,
    cachuong varchar,
    handung varchar,
    solo varchar,
    visa varchar,
    noitru numeric,
    maba varchar,
    kyhieu varchar,
    loaitoa numeric,
    muangoai numeric,
    iddienbien varchar,
    bant numeric,
    madt varchar,
    dain numeric,
    soluong numeric
);

CREATE TABLE current.pskhamha (
    ketluan_plaintext varchar,
    mabn varchar,
    macls varchar,
    makb varchar
);

CREATE TABLE current.pskhamsk (
    cacbenh varchar,
    cangiaiquyet varchar,
    cannang numeric,
    chieucao numeric,
    co varchar,
    dalieu varchar,
    ghichu varchar,
    hamduoi varchar,
    hamtren varchar,
    hohap varchar,
    huyetap varchar,
    kmatphai varchar,
    kmattrai varchar,
    mabn varchar,
    mach varchar,
    makb varchar,
    matbenh varchar,
    matphai varchar,
    mattrai varchar,
    ngoaikhoa varchar,
    noitham varchar,
    noithuong varchar,
    noitiet varchar,
    plsuckhoe varchar,
    pltheluc varchar,
    rhmbenh varchar,
    sanphukhoa varchar,
    tamthan varchar,
    than varchar,
    thankinh varchar,
    theluc varchar,
    tieuhoa varchar,
    tmhbenh varchar,
    tnoitham varchar,
    tnoithuong varchar,
    tuanhoan varchar,
    benh varchar,
    plco varchar,
    pldalieu varchar,
    plhohap varchar,
    plmat varchar,
    plngoaikhoa varchar,
    plnoitiet varchar,
    plrhm varchar,
    plsanphukhoa varchar,
    pltamthan varchar,
    plthan varchar,
    plthankinh varchar,
    pltieuhoa varchar,
    pltmh varchar,
    pltuanhoan varchar
);

CREATE TABLE current.psmotaxn (
    batthuong numeric,
    ketqua varchar,
    mabn varchar,
    macls varchar,
    makb varchar,
    maloai varchar,
    trisobt varchar
);

CREATE TABLE current.pssinhthiet (
    chandoanlamsang varchar,
    dungdichcodinh varchar,
    duoclaytu varchar,
    ketqualantruoc varchar,
    maba varchar,
    mabn varchar,
    macls varchar,
    makb varchar,
    manvchidinh varchar,
    namkt varchar,
    ngaycodinh timestamp,
    ngaykcb timestamp,
    nhanxetdaithelaysinhthiet varchar,
    quatrinhdieutri varchar,
    thangkt varchar,
    tomtat varchar
);

CREATE TABLE current.pstenga (
    capcuunang varchar,
    chidinhchamsoc varchar,
    diem varchar,
    khongnguoinha varchar,
    khuyentat varchar,
    loai varchar,
    maba varchar,
    mabn varchar,
    makb varchar,
    nguycocao varchar,
    nguycotrungbinh varchar,
    nhiem varchar,
    thuocdiung varchar,
    tsdiung varchar,
    uutienhotro varchar,
    ycdichvu varchar
);

CREATE TABLE current.pstiepnhan (
    dadk numeric,
    hoten varchar,
    ngaydk timestamp,
    phankhu varchar,
    sott varchar,
    uutien numeric
);

CREATE TABLE current.qtdieutri (
    buong varchar,
    dienbien varchar,
    iddienbien varchar,
    khamcuoi numeric,
    kqcdoan varchar,
    kqcdoanp varchar,
    maba varchar,
    mabn varchar,
    madv varchar,
    maicd varchar,
    maicdp varchar,
    makb varchar,
    manv varchar,
    maphong varchar,
    maxt varchar,
    namkt varchar,
    ngaygio timestamp,
    sogiuong varchar,
    thangkt varchar
);

CREATE TABLE current.sobn (
    dacap boolean,
    mabn varchar,
    tam boolean
);

CREATE TABLE current.sokb (
    dacap boolean,
    makb varchar,
    tam boolean
);

CREATE TABLE current.system (
    anh oid,
    diengiai varchar,
    giatri varchar,
    id numeric,
    loai numeric,
    module numeric,
    tents varchar
);

CREATE TABLE current.tb_order (
    capnhat boolean,
    cmnd varchar,
    diachi varchar,
    ghichu varchar,
    gioitinh varchar,
    id varchar,
    loai varchar,
    mabn varchar,
    sobhyt varchar,
    stt numeric,
    tenbn varchar,
    tenphongkham varchar,
    tuoi varchar,
    uutien boolean
);

CREATE TABLE current.thangkt (
    ngaybd timestamp,
    ngaykt timestamp,
    thang varchar,
    khoa smallint
);

CREATE TABLE current.thuchi (
    loai varchar,
    mabn varchar,
    makb varchar,
    noitru numeric,
    xoa numeric,
    hddt_thaythe numeric
);

CREATE TABLE current.vippssuckhoe (
    mabn varchar,
    makb varchar
);

CREATE TABLE datlichkham.dangkykhambenhchitiet (
    lk_id varchar,
    mabenhly varchar,
    msbn varchar,
    sotien numeric,
    tenbenhly varchar
);

CREATE TABLE datlichkham.dangkykhamsuckhoe (
    dadangky numeric,
    msbn varchar,
    ngaykham timestamp,
    ngaylaymau timestamp,
    sotiendangky numeric,
    sotiendinhmuc numeric,
    sotienvuot numeric,
    thanhtoan numeric
);

CREATE TABLE datlichkham.dangkykhamsuckhoechitiet (
    mabenhly varchar,
    msbn varchar,
    sotien numeric,
    tenbenhly varchar
);

CREATE TABLE datlichkham.dangkykol (
    dadangky numeric,
    examtype varchar,
    expireddate timestamp,
    fiveyeardate timestamp,
    hiqrcode varchar,
    hisid varchar,
    hospitalid varchar,
    mgnthisid varchar,
    number integer,
    orderid varchar,
    patienttype varchar,
    roomid varchar,
    specialityid varchar,
    startdate timestamp,
    timeslot varchar,
    date timestamp
);

CREATE TABLE datlichkham.datlichkham_benhnhan (
    cmnd varchar,
    congty_ma varchar,
    diachi varchar,
    email varchar,
    gioitinh numeric,
    holot varchar,
    hoten varchar,
    maxa varchar,
    msbn varchar,
    ngaysinh timestamp,
    sdt varchar,
    ten varchar
);

CREATE TABLE datlichkham.datlichkham_dangkydatlich (
    dangkydatlichid varchar,
    hotennv varchar,
    manv varchar,
    maphong varchar,
    mathe varchar,
    msbn varchar,
    ngaykham timestamp,
    slotgio_tuden varchar,
    tenphong varchar,
    trangthai numeric
);

CREATE TABLE datlichkham.lichsugiaodich (
    lichsugiaodichid varchar,
    loaigiaodich numeric,
    msbn varchar,
    noidung varchar,
    sotien numeric,
    trangthai numeric
);

CREATE TABLE fhi.fhi_qtdieutri (
    dakham numeric,
    hanbd date,
    hankt date,
    mabenhan varchar,
    mabn varchar,
    mabvdk varchar,
    madt varchar,
    makb varchar,
    mathe varchar,
    ngaydt timestamp
);

CREATE TABLE public.dinhkem (
    hinh1 bytea,
    hinh2 bytea,
    hinh3 bytea,
    hinh4 bytea,
    mabn varchar,
    pdf1 bytea,
    pdf2 bytea
);

CREATE TABLE sms.sms (
    phong varchar,
    sdt varchar,
    stt varchar,
    tenbn varchar,
    error numeric,
    giocapstt varchar,
    ngay timestamp
);

CREATE TABLE current.pskhamkskhd (
    madvhd varchar,
    manv varchar
);

CREATE TABLE current.soba (
    maba varchar,
    tam boolean,
    dacap boolean
);

CREATE TABLE current.congno (
    mabn varchar,
    maba varchar
);

CREATE TABLE current.ttcon (
    mabnme varchar,
    makbme varchar,
    mabame varchar
);

CREATE TABLE fhi.fhi_sothebhyt (
    mabenhan varchar,
    mabn varchar,
    mathe varchar,
    ngaybd date,
    ngaykt date,
    ngaydk timestamp
);

-- Settings the program reads at the start or parses without a fallback (ClsThamSo.GetThamSo):
-- the hospital code and its province, the hospital level "cap" (Int32.Parse in
-- FrmHieuChinhBN.setTuyen) and the sick-leave number width "nghiom.sophieu" (Convert.ToInt32).
-- The statistics month (current.thangkt, a row per month: thang 'm/yyyy', ngaybd, ngaykt) is
-- data, not schema: the tests and the README add it.
INSERT INTO current.system (id, tents, diengiai, giatri, loai, module) VALUES
    (1, 'mabvbh', 'Mã bệnh viện (BHYT)', '01001', 0, 0),
    (2, 'matinh', 'Mã tỉnh', '01', 0, 0),
    (3, 'cap', 'Cấp bệnh viện', '1', 0, 0),
    (4, 'nghiom.sophieu', 'Độ dài số phiếu nghỉ', '6', 0, 0);
