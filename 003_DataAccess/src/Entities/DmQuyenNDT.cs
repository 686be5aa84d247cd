namespace DataAccess.Entities{		
	/// <summary>
	/// Receipt book record. This class has no change tracking and its getters do not trim.
	/// </summary>
	public class DmQuyenNDT:IEntity
	{
		private string quyen;
		private string kyhieu;
		private string tuso;
		private string denso;
		private string sohientai;
		private int sudung;
		/// <summary>
		/// These public fields are never read or written by this class. The Quyen_old and
		/// Kyhieu_old properties below do not use them.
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
		/// Puts every field back to the constructor defaults. quyen_old and kyhieu_old are left
		/// unchanged.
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
		/// This property reads and writes quyen, the same field as Quyen, so setting Quyen_old
		/// overwrites the current book value.
		/// </summary>
		public string Quyen_old{
			set{quyen=value;}
			get{return quyen;}
		}
		
		/// <summary>
		/// Same as above: this property shares kyhieu with Kyhieu.
		/// </summary>
		public string Kyhieu_old{
			set{kyhieu=value;}
			get{return kyhieu;}
		}
	}
}
