namespace DataAccess.Entities
{
	/// <summary>
	/// Staff login record: account, staff code and password.
	/// </summary>
	public class DmNhanVien : IEntity
	{
		public string Taikhoan { get; set; }
		public string Manv { get; set; }
		public string Matkhau { get; set; }
	}
}
