-- Example rows for trying HosReg: the settings the start reads, this month's statistics period,
-- a few catalogue rows, two exam rooms, two health-check contracts, three staff (none assigned to a contract) and three patients registered today (one of them left "in examination",
-- one with diagnosis J00). Load after db/create.sh:  psql -h 127.0.0.1 -U postgres -d hosreg -f db/example.sql
SET search_path = current, public;

DELETE FROM system WHERE tents IN ('mabvbh', 'matinh', 'cap');  -- schema.sql's defaults, replaced below
INSERT INTO system (tents, giatri) VALUES ('mabvbh', '79001'), ('matinh', '79'), ('phuongxa', '0'), ('hangbv', '3'),
    ('cap', '3'), ('tuyenbv', '0'), ('luongtt', '1800000'), ('sothang_ltt', '1'), ('ngoaitru.phieuthu', '0'), ('dmdiaphuong', '0');
INSERT INTO thangkt (thang, ngaybd, ngaykt, khoa)
    SELECT extract(month FROM now())::int || '/' || extract(year FROM now())::int, date_trunc('month', now()),
           date_trunc('month', now()) + interval '1 month - 1 day', 0;

INSERT INTO dmquocgia VALUES ('VN', 'Việt Nam');
INSERT INTO dmdantoc VALUES ('01', 'Kinh');
INSERT INTO dmtongiao VALUES ('00', 'Không');
INSERT INTO dmnghe VALUES ('01', 'Công nhân');
INSERT INTO dmchucvu VALUES ('00', 'Không');
INSERT INTO dmtinh VALUES ('79', 'TP Hồ Chí Minh');
INSERT INTO dmxa4750 (id, maxa, tenxa, matinh, tentinh, viettat, loai)
    VALUES ('26734', '26734', 'Phường Sài Gòn', '79', 'TP Hồ Chí Minh', 'SG', 0), ('26740', '26740', 'Phường Tân Định', '79', 'TP Hồ Chí Minh', 'TD', 0);
INSERT INTO dmbenhvien (mabv, tenbv, matinh, tuyencmkt, cskcb, xoa, bhyt) VALUES ('79001', 'Bệnh viện thử', '79', 3, '1', 0, 1);
INSERT INTO dmnoicapthe VALUES ('79', 'BHXH TP Hồ Chí Minh');
INSERT INTO dmdoituong (madt, tendt, bhyt, cothe, xoa) VALUES ('01', 'Bảo hiểm y tế', 1, 1, 0), ('06', 'Thu phí', 0, 0, 0);
INSERT INTO dmchucai (macc, maql, moi, ptthu, ptngansach, vanchuyen, sotltt_ktc, madt) VALUES ('DN', '4', 1, 80, 0, '0', '0', '01'), ('HT', '3', 1, 95, 0, '0', '0', '01');
INSERT INTO dmdonvihd (madvhd, tendvhd, khoa) VALUES ('HD01', 'Công ty thử', false), ('HD02', 'Công ty khám sức khỏe', false);
INSERT INTO dmdonvi (madv, tendv) VALUES ('KB', 'Khoa khám bệnh');
INSERT INTO dmphong (maphong, tenphong, madv, noingoai, xoa, succhua, sophong) VALUES ('101', 'Phòng khám 101', 'KB', 0, 0, 3, '101'),
    ('P01', 'Phòng khám P01', 'KB', 0, 0, 0, 'P01');
INSERT INTO dmnhanvien (manv, holot, ten, taikhoan, trangthai, madv) VALUES ('NV01', 'Phạm Thị', 'Hoa', 'hoa', 1, 'KB'),
    ('NV02', 'Đỗ Văn', 'Long', 'long', 1, 'KB'), ('NV03', 'Vũ Minh', 'Tâm', 'tam', 1, 'KB');
INSERT INTO dmicd (maicd, tenviet, xoa) VALUES ('J00', 'Viêm mũi họng cấp', 0), ('J06', 'Nhiễm trùng hô hấp trên cấp', 0);

INSERT INTO dmbenhnhan (mabn, holot, ten, ngaysinh, gioitinh, maqg, diachi, maxa, madt, matg, manghe, dienthoai, cmnd, macv) VALUES
    ('25000001', 'NGUYỄN VĂN', 'AN', '1980-05-01', 1, 'VN', '12 Lê Lợi', '26734', '01', '00', '01', '0901234567', '079080000001', '00'),
    ('25000002', 'TRẦN THỊ', 'BÌNH', '1992-11-20', 0, 'VN', '5 Hai Bà Trưng', '26740', '01', '00', '01', '0912345678', '079192000002', '00'),
    ('25000003', 'LÊ MINH', 'CƯỜNG', '2015-02-14', 1, 'VN', '40 Pasteur', '26734', '01', '00', '01', '0987654321', '', '00');

INSERT INTO psdangky (mabn, makb, ngaydk, thangkt, namkt, tuoi, dvttuoi, madt, mathe, ngaybd, ngaykt, mabvdk, mabvkb, manoicap, maicd,
                      tuyen, maphong, taikhoan, bant, dain, madvhd, tienck)
    SELECT p.mabn, to_char(now(), 'YYMM') || p.stt, now(), extract(month FROM now())::int::text, extract(year FROM now())::int::text,
           p.tuoi, 1, p.madt, p.mathe, date_trunc('year', now()), date_trunc('year', now()) + interval '1 year - 1 day',
           '79001', '79001', '79', CASE WHEN p.mabn = '25000001' THEN 'J00' ELSE '' END, 1, '101', 'admin', 0, 0, 'HD01', '0'
    FROM (VALUES ('25000001', '000001', 45, '01', 'DN4797900000001'), ('25000002', '000002', 33, '01', 'HT3797900000002'),
                 ('25000003', '000003', 10, '06', '')) AS p(mabn, stt, tuoi, madt, mathe);
INSERT INTO khambenh (mabn, makb, maphong, dakham, dain, xoa, thangkt, namkt, ngaykcb, maicd)
    SELECT mabn, makb, maphong, CASE WHEN mabn = '25000002' THEN 4 ELSE 0 END, 0, 0, thangkt, namkt, ngaydk,
           CASE WHEN mabn = '25000001' THEN 'J00' ELSE '' END
    FROM psdangky;
