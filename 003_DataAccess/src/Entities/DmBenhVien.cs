/*
 * Holds one DmBenhVien record of ten strings with change tracking. Each setter ORs into isChanged
 * when the new string differs from the stored one, and the getters return the value with trailing
 * blanks removed. The one-argument constructor marks the object changed and leaves the other nine
 * fields null, which the getters from Tenbv to Hang read as string.Empty. The ten-argument and
 * parameterless constructors leave isChanged false.
 */
using System;
namespace DataAccess.Entities
{	
	public class DmBenhVien:IEntity
	{
		private bool isChanged;
		private string mabv;
		private string tenbv;
		private string diachi;
		private string dienthoai;
		private string email;
		private string website;
		private string masyt;
		private string maloai;
		private string matinh;
		private string hang;
		
		//---------------
		public DmBenhVien(string mabv){
			// Starts changed, so a record built from only a key counts as modified before any
			// setter runs.
			isChanged=true;
			this.mabv=mabv;
		}
		public DmBenhVien(string mabv,string tenbv,string diachi,string dienthoai,string email,string website,string masyt,string maloai,string matinh,string hang){
			
			// Assigns the fields directly, bypassing the setters, so the new object is not marked
			// changed.
			this.mabv=mabv;
			
			this.tenbv=tenbv;
			
			this.diachi=diachi;
			
			this.dienthoai=dienthoai;
			
			this.email=email;
			
			this.website=website;
			
			this.masyt=masyt;
			
			this.maloai=maloai;
			
			this.matinh=matinh;
			
			this.hang=hang;
			
		}
		
		public DmBenhVien(){
			
			// Every field starts as "", so a default object reads empty strings throughout and is
			// not marked changed.
			mabv="";
			
			tenbv="";
			
			diachi="";
			
			dienthoai="";
			
			email="";
			
			website="";
			
			masyt="";
			
			maloai="";
			
			matinh="";
			
			hang="";
			
		}
		
		/// <summary>
		/// Kiểm tra xem có sự thay đổi hay không
		/// </summary>
		public bool IsChanged{get{ return isChanged;}}		
		
		public string Mabv
		{
			set{ isChanged |= mabv != value; mabv=value;}
			// Returns the key without trailing blanks, while the field keeps them. If mabv holds
			// "BV1  ", setting "BV1" still marks a change.
			get{return mabv.TrimEnd();}
		}
		
		public string Tenbv
		{
			set{ isChanged |= tenbv != value; tenbv=value;}
			get{return tenbv==null?string.Empty:tenbv.TrimEnd();}
		}
		
		public string Diachi
		{
			set{ isChanged |= diachi != value; diachi=value;}
			get{return diachi==null?string.Empty:diachi.TrimEnd();}
		}
		
		public string Dienthoai
		{
			set{ isChanged |= dienthoai != value; dienthoai=value;}
			get{return dienthoai==null?string.Empty:dienthoai.TrimEnd();}
		}
		
		public string Email
		{
			set{ isChanged |= email != value; email=value;}
			get{return email==null?string.Empty:email.TrimEnd();}
		}
		
		public string Website
		{
			set{ isChanged |= website != value; website=value;}
			get{return website==null?string.Empty:website.TrimEnd();}
		}
		
		public string Masyt
		{
			set{ isChanged |= masyt != value; masyt=value;}
			get{return masyt==null?string.Empty:masyt.TrimEnd();}
		}
		
		public string Maloai
		{
			set{ isChanged |= maloai != value; maloai=value;}
			get{return maloai==null?string.Empty:maloai.TrimEnd();}
		}
		
		public string Matinh
		{
			set{ isChanged |= matinh != value; matinh=value;}
			get{return matinh==null?string.Empty:matinh.TrimEnd();}
		}
		
		public string Hang
		{
			set{ isChanged |= hang != value; hang=value;}
			get{return hang==null?string.Empty:hang.TrimEnd();}
		}
	}	
}
