/*
 * Holds one NhatKy record of eleven fields: a timestamp and ten strings, all starting as "".
 * Accessors store and return values unchanged, with no change tracking, trimming or null handling.
 * Any of the strings can therefore become null if a caller assigns null.
 */
using System;
namespace DataAccess.Entities
{	
	public class NhatKy:IEntity
	{
		private string taikhoan;
		private DateTime ngaygio;
		private string tenmay;
		private string hostip;
		private string tacvu;
		private string bangdl;
		private string hoadon;
		private string maloi;
		private string tenloi;
		private string module;
		private string noidung;		
		
		public NhatKy()
		{			
			this.taikhoan="";
			// Stamps the local time when the object is created, not when the entry is later used
			// or saved. Assign Ngaygio to record a different moment.
			this.ngaygio=DateTime.Now;
			this.tenmay="";
			this.hostip="";
			this.tacvu="";
			this.bangdl="";
			this.hoadon="";
			this.maloi="";
			this.tenloi="";
			this.module="";
			this.noidung="";
		}
		
		//---------------
		public string Taikhoan
		{
			set{ taikhoan=value;}
			get{return taikhoan;}
		}
		
		//---------------
		public DateTime Ngaygio
		{
			set{ ngaygio=value;}
			get{return ngaygio;}
		}
		
		//---------------
		public string Tenmay
		{
			set{ tenmay=value;}
			get{return tenmay;}
		}
		
		//---------------
		public string Hostip
		{
			set{ hostip=value;}
			get{return hostip;}
		}
		
		//---------------
		public string Tacvu
		{
			set{ tacvu=value;}
			get{return tacvu;}
		}
		
		//---------------
		public string Bangdl
		{
			set{ bangdl=value;}
			get{return bangdl;}
		}
		
		//---------------
		public string Hoadon
		{
			set{ hoadon=value;}
			get{return hoadon;}
		}
		
		//---------------
		public string Maloi
		{
			set{ maloi=value;}
			get{return maloi;}
		}
		
		//---------------
		public string Tenloi
		{
			set{ tenloi=value;}
			get{return tenloi;}
		}
		
		//---------------
		public string Module
		{
			set{ module=value;}
			get{return module;}
		}
		
		//---------------
		public string Noidung
		{
			set{ noidung=value;}
			get{return noidung;}
		}		
		
	} //End of NhatKy class
	
} //End of namespace
