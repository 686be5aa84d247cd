/*
 * Holds a DmQuyenNDT entry: Quyen and Kyhieu, the Tuso, Denso and Sohientai strings, an int
 * Sudung, and a second Quyen_old/Kyhieu_old pair. Accessors are plain, with no trimming, null
 * handling or change flag.
 */
namespace DataAccess.Entities{		
	public class DmQuyenNDT:IEntity
	{
		private string quyen;
		private string kyhieu;
		private string tuso;
		private string denso;
		private string sohientai;
		private int sudung;
		/// <summary>
		/// The key of the book being edited, kept by Quyen_old and Kyhieu_old below.
		/// </summary>
		public string quyen_old;
		public string kyhieu_old;
		//---------------
		public DmQuyenNDT(){quyen="";
			
			 kyhieu="";
			
			 tuso="";
			
			 denso="";
			
			 sohientai="";
			
			 sudung=0;
		}
		
		/// <summary>
		/// Puts the six main fields back to the constructor's values so the object can be reused.
		/// quyen_old and kyhieu_old keep whatever they held.
		/// </summary>
		public void SetNull(){
		quyen="";
		
		 kyhieu="";
		
		 tuso="";
		
		 denso="";
		
		 sohientai="";
		
		 sudung=0;
		}
		
		public string Quyen{
			
			set { quyen=value; }
			get { return quyen;}
		}
		
		public string Kyhieu{
			
			set { kyhieu=value; }
			get { return kyhieu;}
		}
		
		public string Tuso{
			
			set { tuso=value; }
			get { return tuso;}
		}
		
		public string Denso{
			
			set { denso=value; }
			get { return denso;}
		}
		
		public string Sohientai{
			
			set { sohientai=value; }
			get { return sohientai;}
		}
		
		public int Sudung{
			
			set { sudung=value; }
			get { return sudung;}
		}
		
		/// <summary>
		/// Reads and writes the public quyen_old field, so setting either the field or this
		/// property changes the same value.
		/// </summary>
		public string Quyen_old{
			set{quyen_old=value;}
			get{return quyen_old;}
		}
		
		public string Kyhieu_old{
			set{kyhieu_old=value;}
			get{return kyhieu_old;}
		}
	}
}
