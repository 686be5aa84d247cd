/*
 * Carries the card's fields as plain settable properties with no checks; Ngaybd and Ngaykt are
 * non-nullable DateTime, so dates never set read DateTime.MinValue.
 */
using System;
namespace DataAccess.Entities
{
	/// <summary>
	/// Health-insurance card of a patient.
	/// </summary>
	public class DmTheBHYT : IEntity
	{
		public string Mabn { get; set; }
		public string Mathe { get; set; }
		public DateTime Ngaybd { get; set; }
		public DateTime Ngaykt { get; set; }
		public string Mabvdk { get; set; }
		public string Mabvkb { get; set; }
		public string Macc { get; set; }
		public int Ngaycuoi { get; set; }
		public int Songay { get; set; }
		public string Namkt { get; set; }
	}
}
