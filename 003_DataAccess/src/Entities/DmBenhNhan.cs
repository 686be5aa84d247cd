/*
 * Holds one DmBenhNhan record. Its scalar fields sit behind setters that OR a difference test into
 * isChanged. Hashtable, object[] and DataTable slots carry related data and are stored without
 * touching that flag. Unlike most entities here, getters return the stored value untouched, so
 * nulls and trailing blanks come back exactly as they were set. IsChanged starts false under the
 * parameterless constructor and true under the three-argument one, and nothing in the class clears
 * it.
 */
using System;
using System.Collections;
using System.Data;
namespace DataAccess.Entities
{	
	public class DmBenhNhan:IEntity
	{
		private bool isChanged;
		private string mabn;
		private string holot;
		private string ten;
		/// <summary>
		/// Typed as object, so the setter's != compares references. Assigning a new array with the
		/// same bytes marks the record changed, while reassigning the same instance does not.
		/// </summary>
		private object hinh;
		private DateTime? ngaysinh;
		private DateTime? ngaycap;
		private int gioitinh;
		private string diachi;
		private string dienthoai;
		private string cmnd;
		private string noicap;
		private string bhxh;
		private string email;
		private string giayks;
		private string noict;
		private string diachinoict;
		private string mstnoict;
		private string macv;
		private string maqg;
		private string manghe;
		private string madt;
		private string matg;
		private string maxa;
		private string madtuong;
		private DateTime? thamgiabh;
		private string maloaicb;
		private int ttbenhnhan;
		private string nhom_mau;
		private string mgnthisid;
		private string makb;
		private int bhyt;
		/// <summary>
		/// These related-data slots are plain reference holders; their setters never update
		/// isChanged.
		/// </summary>
		private Hashtable psdangky;
		private object[] sobn;
		private object[] sokb;
		private object[] dmthebhyt;
		private DataTable chidinhcls;
		private Hashtable order;
		private Hashtable nhatky;
		/// <summary>
		/// Opc, Manv and the ICD code and result fields below are also untracked: their setters
		/// assign without comparing. Changing them alone leaves IsChanged false.
		/// </summary>
		private int opc;
		private string manv;
		private string maicd;
		private string kqcdoan;
		private string maicdp;
		private string kqcdoanp;
		private Hashtable congkham;
		private string bophan_ksk;
		private string chucdanh_ksk;
		private string ghichu_ksk;
		//-------
		public DmBenhNhan()
		{			
			// Only some fields get defaults here. bhxh, email, diachinoict, mstnoict, makb, manv,
			// the ICD and result fields and the three _ksk fields stay null, while gioitinh,
			// ttbenhnhan, bhyt and opc stay 0.
			this.mabn="";
			this.holot="";
			this.ten="";
			this.hinh=null;
			this.ngaysinh=null;
			this.ngaycap=null;
			this.gioitinh=0;
			this.diachi="";
			this.dienthoai="";
			this.cmnd="";
			this.noicap="";
			this.giayks="";
			this.noict="";
			this.macv="";
			this.maqg="";
			this.manghe="";
			this.madt="";
			this.matg="";
			this.maxa="";
			this.madtuong="";
			this.thamgiabh=null;
			this.maloaicb="";
			this.ttbenhnhan=0;
			this.nhom_mau="";
			this.mgnthisid="";
		}
		
		//---------------
		public DmBenhNhan(string mabn, string holot, string ten)
		{
			// Marks the object as changed before any setter runs. Every field other than the three
			// given keeps its language default, so strings such as Diachi read null here rather
			// than "".
			isChanged=true;
			this.mabn=mabn;
			this.holot=holot;
			this.ten=ten;
		}
		
		/// <summary>
		/// Kiểm tra xem có sự thay đổi hay không
		/// </summary>
		public bool IsChanged{	get{ return isChanged;	}}		
		
		public string Mabn
		{
			set{ isChanged |= mabn != value; mabn=value;}
			// Returned without trimming or null handling, so any trailing spaces stored in mabn
			// reach the caller as they are.
			get{return mabn;}
		}
		
		public string Holot
		{
			set{ isChanged |= holot != value; holot=value;}
			get{return holot;}
		}
		public string NhomMau
		{
			set{ isChanged |= nhom_mau != value; nhom_mau=value;}
			get{return nhom_mau;}
		}
		public string Mgnthisid
		{
			set{ isChanged |= mgnthisid != value; mgnthisid=value;}
			get{return mgnthisid;}
		}
		
		public string Ten
		{
			set{ isChanged |= ten != value; ten=value;}
			get{return ten;}
		}
		
				
		public object Hinh
		{
			set{ isChanged |= hinh != value; hinh=value;}
			get{return hinh;}
		}
		
		public DateTime? Ngaysinh
		{
			// This is a lifted comparison on DateTime?. Setting null over an already null date
			// counts as equal and does not mark a change.
			set{ isChanged |= ngaysinh != value; ngaysinh=value;}
			get{return ngaysinh;}
		}
		
		public DateTime? Ngaycap
		{
			set{ isChanged |= ngaycap != value; ngaycap=value;}
			get{return ngaycap;}
		}
		
		public int Gioitinh
		{
			// Stored and compared as a plain int; no range is checked.
			set{ isChanged |= gioitinh != value; gioitinh=value;}
			get{return gioitinh;}
		}
		
		public string Diachi
		{
			set{ isChanged |= diachi != value; diachi=value;}
			get{return diachi;}
		}
		
		public string Dienthoai
		{
			set{ isChanged |= dienthoai != value; dienthoai=value;}
			get{return dienthoai;}
		}
		
		public string Cmnd
		{
			set{ isChanged |= cmnd != value; cmnd=value;}
			get{return cmnd;}
		}
		
		public string Noicap
		{
			set{ isChanged |= noicap != value; noicap=value;}
			get{return noicap;}
		}
		
		public string Bhxh
		{
			set{ isChanged |= bhxh != value; bhxh=value;}
			get{return bhxh;}
		}
		
		public string Email
		{
			set{ isChanged |= email != value; email=value;}
			get{return email;}
		}
		
		public string Giayks
		{
			set{ isChanged |= giayks != value; giayks=value;}
			get{return giayks;}
		}
		
		public string Noict
		{
			set{ isChanged |= noict != value; noict=value;}
			get{return noict;}
		}
		
		public string DiaChiNoict
		{
			set{ isChanged |= diachinoict != value; diachinoict=value;}
			get{return diachinoict;}
		}
		
		public string Mstnoict
		{
			set{ isChanged |= mstnoict != value; mstnoict=value;}
			get{return mstnoict;}
		}
		
		public string Macv
		{
			set{ isChanged |= macv != value; macv=value;}
			get{return macv;}
		}
		
		public string Maqg
		{
			set{ isChanged |= maqg != value; maqg=value;}
			get{return maqg;}
		}
		
		public string Manghe
		{
			set{ isChanged |= manghe != value; manghe=value;}
			get{return manghe;}
		}
		
		public string Madt
		{
			set{ isChanged |= madt != value; madt=value;}
			get{return madt;}
		}
		
		public string Matg
		{
			set{ isChanged |= matg != value; matg=value;}
			get{return matg;}
		}
		
		public string Maxa
		{
			set{ isChanged |= maxa != value; maxa=value;}
			get{return maxa;}
		}
		
		public string Madtuong
		{
			set{ isChanged |= madtuong != value; madtuong=value;}
			get{return madtuong;}
		}
		
		public DateTime? Thamgiabh
		{
			set{ isChanged |= thamgiabh != value; thamgiabh=value;}
			get{return thamgiabh;}
		}
		
		public string Maloaicb
		{
			set{ isChanged |= maloaicb != value; maloaicb=value;}
			get{return maloaicb;}
		}
		
		public int Ttbenhnhan
		{
			set{ isChanged |= ttbenhnhan != value; ttbenhnhan=value;}
			get{return ttbenhnhan;}
		}
		
		public string Makb
		{
			set{ isChanged |= makb != value; makb=value;}
			get{return makb;}
		}
		
		public int Bhyt
		{
			set{ isChanged |= bhyt != value; bhyt=value;}
			get{return bhyt;}
		}
		
		public Hashtable Psdangky
		{
			set{psdangky=value;}
			get{return psdangky;}
		}
		
		public object[] Sobn
		{
			// The array is kept by reference. Editing its elements afterwards changes what this
			// property returns without marking the record changed.
			set{sobn=value;}
			get{return sobn;}
		}
		public object[] Sokb
		{
			set{sokb=value;}
			get{return sokb;}
		}
		public object[] Dmthebhyt
		{
			set{dmthebhyt=value;}
			get{return dmthebhyt;}
		}
		public DataTable Chidinhcls
		{
			set{chidinhcls=value;}
			get{return chidinhcls;}
		}
		
		public Hashtable Congkham
		{
			set{congkham=value;}
			get{return congkham;}
		}
		public Hashtable Order
		{
			set{order=value;}
			get{return order;}
		}
		public Hashtable Nhatky
		{
			set{nhatky=value;}
			get{return nhatky;}
		}
		public int Opc
		{
			set{opc=value;}
			get{return opc;}
		}
		public string Manv
		{
			set{manv=value;}
			get{return manv;}
		}
		public string Maicd
		{
			set{maicd=value;}
			get{return maicd;}
		}
		public string Kqcdoan
		{
			set{kqcdoan=value;}
			get{return kqcdoan;}
		}
		public string Maicdp
		{
			set{maicdp=value;}
			get{return maicdp;}
		}
		public string Kqcdoanp
		{
			set{kqcdoanp=value;}
			get{return kqcdoanp;}
		}
		public string Bophan_ksk
		{
			// Unlike Manv or Maicd above, the setters of these three _ksk fields do take part in
			// change tracking.
			set{ isChanged |= bophan_ksk != value; bophan_ksk=value;}
			get{return bophan_ksk;}
		}
		public string Chucdanh_ksk
		{
			set{ isChanged |= chucdanh_ksk != value; chucdanh_ksk=value;}
			get{return chucdanh_ksk;}
		}
		public string Ghichu_ksk
		{
			set{ isChanged |= ghichu_ksk != value; ghichu_ksk=value;}
			get{return ghichu_ksk;}
		}
	}	
}
