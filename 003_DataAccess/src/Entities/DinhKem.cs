/*
 * Holds a Mabn key together with four image slots and two PDF slots, all typed as object and null
 * after construction. The accessors only store and return values. There is no change flag, no null
 * handling and no trimming, so whatever object a caller assigns is handed back as is.
 */
namespace DataAccess.Entities
{	
	public class DinhKem:IEntity
	{
		private string mabn;
		private object hinh1;
		private object hinh2;
		private object hinh3;
		private object hinh4;
		private object pdf1;
		private object pdf2;		
		
		public DinhKem()
		{			
			this.mabn="";
			this.hinh1=null;
			this.hinh2=null;
			this.hinh3=null;
			this.hinh4=null;
			this.pdf1=null;
			this.pdf2=null;
		}
		
		//---------------
		public string Mabn
		{
			set{ mabn=value;}
			get{return mabn;}
		}
		
		//---------------
		public object Hinh1
		{
			set{ hinh1=value;}
			get{return hinh1;}
		}
		
		//---------------
		public object Hinh2
		{
			set{ hinh2=value;}
			get{return hinh2;}
		}
		
		//---------------
		public object Hinh3
		{
			set{ hinh3=value;}
			get{return hinh3;}
		}
		
		//---------------
		public object Hinh4
		{
			set{ hinh4=value;}
			get{return hinh4;}
		}
		
		//---------------
		public object Pdf1
		{
			set{ pdf1=value;}
			get{return pdf1;}
		}
		
		//---------------
		public object Pdf2
		{
			set{ pdf2=value;}
			get{return pdf2;}
		}
		
	} //End of DinhKem class
	
} //End of namespace
