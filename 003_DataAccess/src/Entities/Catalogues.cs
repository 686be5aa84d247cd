namespace DataAccess.Entities
{
	// Entities the business classes create and hand out; no adapter reads a member of them.
	public class DmCLS { }
	public class DmDoiTuong { }
	public class DmLoaiCLS { }
	public class DmPhong { }
	public class DmQuocGia { }
	public class DmXa { }
	public class HeThong { }
	public class PsDangKy { }
	public class SoKB { }
}
