/*
 * Holds a DmBo code and name with no change tracking. Setters store values as given, and getters
 * return string.Empty for null and otherwise trim trailing blanks.
 */
using System;
namespace DataAccess.Entities
{	
	public class DmBo:IEntity
	{
		private string mabo;
		private string tenbo;
		
		//---------------
		public DmBo(){
			
			mabo="";
			
			tenbo="";
			
		}
		
		public string Mabo{
			
			set { mabo=value; }
			get { return mabo==null?string.Empty:mabo.TrimEnd();}
		}
		
		public string Tenbo{
			
			set { tenbo=value; }
			get { return tenbo==null?string.Empty:tenbo.TrimEnd();}
		}
	}
}
