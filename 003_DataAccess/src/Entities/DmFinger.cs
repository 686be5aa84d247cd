/*
 * Holds one DmFinger record for a Mabn: two decimal index values, an untyped Features object and
 * an Xml string, all behind plain accessors with no change flag. The constructor sets everything
 * except xml, which stays null until assigned.
 */
namespace DataAccess.Entities
{	
	public class DmFinger:IEntity
	{
		private string mabn;
		private decimal fingerindex;
		private decimal indexvalue;
		private object features;
		private string xml;		
		
		public DmFinger()
		{			
			this.mabn="";
			this.fingerindex=0;
			this.indexvalue=0;
			this.features=null;
		}
		
		//---------------
		public string Mabn
		{
			set{ mabn=value;}
			get{return mabn;}
		}
		
		//---------------
		public decimal Fingerindex
		{
			set{ fingerindex=value;}
			get{return fingerindex;}
		}
		
		//---------------
		public decimal Indexvalue
		{
			set{ indexvalue=value;}
			get{return indexvalue;}
		}
		
		//---------------
		public object Features
		{
			set{ features=value;}
			get{return features;}
		}
		
		//---------------
		public string Xml
		{
			set{ xml=value;}
			get{return xml;}
		}		
		
	} //End of DmFinger class
	
} //End of namespace
