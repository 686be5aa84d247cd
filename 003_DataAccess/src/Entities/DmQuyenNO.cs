namespace DataAccess.Entities
{
	/// <summary>
	/// Sick-leave certificate book. Quyen_old and Kyhieu_old hold the key of the book being
	/// changed, apart from its new Quyen and Kyhieu.
	/// </summary>
	public class DmQuyenNO : IEntity
	{
		public string Quyen { get; set; } = "";
		public string Kyhieu { get; set; } = "";
		public string Tuso { get; set; } = "";
		public string Denso { get; set; } = "";
		public string Sohientai { get; set; } = "";
		public string Quyen_old { get; set; } = "";
		public string Kyhieu_old { get; set; } = "";
	}
}
