/*
 * Holds one RegCapSoCT record of five strings and an int Stt, and tracks edits. Each setter ORs
 * into isChanged when the new value differs from the stored one. String getters return
 * string.Empty for null and otherwise trim trailing blanks. Both constructors leave isChanged
 * false, and nothing in the class resets it once it is set.
 */
using System;
namespace DataAccess.Entities
{	
	public class RegCapSoCT:IEntity
	{
		private bool isChanged;
		private string thangkt;
		private string namkt;
		private string loaixn;
		private string tenmay;
		private int stt;
		private string maloai;
		
		//---------------		
		public RegCapSoCT(){isChanged=false;
							this.thangkt="";
					this.namkt="";
					this.loaixn="";
					this.tenmay="";
					this.stt=0;
					this.maloai="";
					}
		
		/// <summary>
		/// Constructor với đầy đủ tham số
		/// </summary>
		public RegCapSoCT(string thangkt, string namkt, string loaixn, string tenmay, int stt, string maloai)
		{
			// Assigns the fields directly rather than through the setters, so a record built this
			// way is not marked changed. isChanged keeps its default of false.
			this.thangkt=thangkt;
			this.namkt=namkt;
			this.loaixn=loaixn;
			this.tenmay=tenmay;
			this.stt=stt;
			this.maloai=maloai;
		}
		
		/// <summary>
		/// Kiểm tra xem có sự thay đổi hay không
		/// </summary>
		public bool IsChanged{get{ return isChanged;}}		
		
		public string Thangkt
		{
			// The setter compares the raw field, not the trimmed value the getter returns. If
			// thangkt holds "01 ", setting "01" marks a change although Thangkt reads the same
			// before and after.
			set{ isChanged |= thangkt != value; thangkt=value;}
			get{return thangkt==null?string.Empty:thangkt.TrimEnd();}
		}
		
		public string Namkt
		{
			set{ isChanged |= namkt != value; namkt=value;}
			get{return namkt==null?string.Empty:namkt.TrimEnd();}
		}
		
		public string Loaixn
		{
			set{ isChanged |= loaixn != value; loaixn=value;}
			get{return loaixn==null?string.Empty:loaixn.TrimEnd();}
		}
		
		public string Tenmay
		{
			set{ isChanged |= tenmay != value; tenmay=value;}
			get{return tenmay==null?string.Empty:tenmay.TrimEnd();}
		}
		
		public int Stt
		{
			// With stt at 5, setting Stt to 5 leaves isChanged as it was. Setting 6 makes it true
			// for the rest of the object's life.
			set{ isChanged |= stt != value; stt=value;}
			get{return stt;}
		}
		
		public string Maloai
		{
			set{ isChanged |= maloai != value; maloai=value;}
			get{return maloai==null?string.Empty:maloai.TrimEnd();}
		}
		
	}	
}
