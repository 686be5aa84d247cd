namespace DataAccess.Entities
{
	/// <summary>
	/// A patient number of the pool: held back (Tam) or given out (Dacap).
	/// </summary>
	public class SoBN : IEntity
	{
		public string Mabn { get; set; }
		public bool Tam { get; set; }
		public bool Dacap { get; set; }
	}
}
