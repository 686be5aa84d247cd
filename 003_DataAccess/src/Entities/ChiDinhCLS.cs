/*
 * Holds the values of one ChiDinhCLS record as private fields behind properties, and tracks edits
 * through a dirty flag. Each scalar setter ORs into isChanged whether the new value differs from
 * the stored one, and IsChanged reports that flag. String getters return string.Empty for null and
 * otherwise TrimEnd the value, while the field itself keeps the raw string. Khambenh, Chidinh and
 * Cls carry a Hashtable, DataTable and DataRow alongside the record without touching the flag.
 * Nothing in the class resets isChanged once it becomes true.
 */
using System;
namespace DataAccess.Entities
{	
	public class ChiDinhCLS:IEntity
	{
		/// <summary>
		/// Starts false under both constructors. Setters only OR into it, so after one real change
		/// it stays true even if the value is later set back to what it was.
		/// </summary>
		private bool isChanged;
		private string mabn;
		private string makb;
		private string maba;
		private decimal noitru;
		private string madt;
		private string madv;
		private string maphong;
		private DateTime? ngaykcb;
		private string manv;
		private string soct;
		private string soctvp;
		private string macls;
		private string makl;
		private string ketluan;
		private decimal soluong;
		private decimal dongia;
		private decimal giabh;
		private decimal chenhlech;
		private decimal miengiam;
		private decimal ptmiengiam;
		private decimal thanhtien;
		private decimal dath;
		private decimal dain;
		private decimal dathu;
		private string taikhoan;
		private string tenmay;
		private decimal xoa;
		private DateTime? ngayxoa;
		private string thangkt;
		private string namkt;
		private string maicd;
		private string kqcdoan;
		private string maicdp;
		private string kqcdoanp;
		private decimal tinhtrang;
		/// <summary>
		/// These three related objects are only stored and returned by reference. Replacing them,
		/// or editing their contents, never changes IsChanged.
		/// </summary>
		private System.Collections.Hashtable khambenh;
		private System.Data.DataTable chidinh;
		private System.Data.DataRow cls;
		private int bhyt;
		public ChiDinhCLS(){
			
			 // Strings start as "" and decimals as 0, except tinhtrang, which starts at 1, and the
			 // two dates start null. maicdp, kqcdoanp, manoigt and bhyt are not assigned here, so
			 // they stay null, null, null and 0, and the getters read the nulls as "".
			 mabn="";
			
			 makb="";
			
			 maba="";
			
			 noitru=0;
			
			 madt="";
			
			 madv="";
			
			 maphong="";
			
			 ngaykcb=null;
			
			 manv="";
			
			 soct="";
			
			 soctvp="";
			
			 macls="";
			
			 makl="";
			
			 ketluan="";
			
			 soluong=0;
			
			 dongia=0;
			
			 giabh=0;
			
			 chenhlech=0;
			
			 miengiam=0;
			
			 ptmiengiam=0;
			
			 thanhtien=0;
			
			 dath=0;
			
			 dain=0;
			
			 dathu=0;
			
			 taikhoan="";
			
			 tenmay="";
			
			 xoa=0;
			
			 ngayxoa=null;
			
			 thangkt="";
			
			 namkt="";
			
			 maicd="";
			
			 kqcdoan="";

			 tinhtrang=1;

			 mathe="";
		}
		/// <summary>
		/// This field is declared below the constructor that assigns it. In C# field order has no
		/// effect on that, so a new object's Mathe reads "".
		/// </summary>
		private string mathe;
		public string Mathe
		{
			set{ isChanged |= mathe != value; mathe=value;}
			get{return mathe==null?string.Empty:mathe.TrimEnd();}
		}
		
		//---------------
		public ChiDinhCLS( string mabn,string makb,string maba,decimal noitru,string madt,string madv,string maphong,DateTime ngaykcb,string manv,string soct,string soctvp,string macls,string makl,string ketluan,decimal soluong,decimal dongia,decimal giabh,decimal chenhlech,decimal miengiam,decimal ptmiengiam,decimal thanhtien,decimal dath,decimal dain,decimal dathu,string taikhoan,string tenmay,decimal xoa,DateTime ngayxoa,string thangkt,string namkt,string maicd,string kqcdoan)
		{			
			 // Copies each argument straight into its field without going through the setters, so
			 // isChanged stays false. tinhtrang, mathe, maicdp, kqcdoanp, manoigt and bhyt are not
			 // parameters, so here tinhtrang is 0 rather than the 1 set by the parameterless
			 // constructor.
			 this.mabn=mabn;			
			 this.makb=makb;			
			 this.maba=maba;			
			 this.noitru=noitru;			
			 this.madt=madt;			
			 this.madv=madv;			
			 this.maphong=maphong;			
			 // The non-nullable DateTime argument converts to a DateTime? that has a value, so
			 // Ngaykcb and Ngayxoa are not null right after this constructor.
			 this.ngaykcb=ngaykcb;			
			 this.manv=manv;			
			 this.soct=soct;			
			 this.soctvp=soctvp;			
			 this.macls=macls;			
			 this.makl=makl;			
			 this.ketluan=ketluan;			
			 this.soluong=soluong;			
			 this.dongia=dongia;			
			 this.giabh=giabh;			
			 this.chenhlech=chenhlech;			
			 this.miengiam=miengiam;			
			 this.ptmiengiam=ptmiengiam;			
			 this.thanhtien=thanhtien;			
			 this.dath=dath;			
			 this.dain=dain;			
			 this.dathu=dathu;			
			 this.taikhoan=taikhoan;			
			 this.tenmay=tenmay;			
			 this.xoa=xoa;			
			 this.ngayxoa=ngayxoa;			
			 this.thangkt=thangkt;			
			 this.namkt=namkt;			
			 this.maicd=maicd;			
			 this.kqcdoan=kqcdoan;			
			}
		
		/// <summary>
		/// Kiểm tra xem có sự thay đổi hay không
		/// </summary>
		public bool IsChanged{get{ return isChanged;}}		
		
		public string Mabn
		{
			// The setter compares the raw field, not the trimmed value the getter returns. With
			// mabn holding "BN01  ", setting "BN01" marks the record changed even though Mabn read
			// "BN01" both before and after.
			set{ isChanged |= mabn != value; mabn=value;}
			get{return mabn==null?string.Empty:mabn.TrimEnd();}
		}
		
		public string Makb
		{
			set{ isChanged |= makb != value; makb=value;}
			get{return makb==null?string.Empty:makb.TrimEnd();}
		}
		
		public string Maba
		{
			set{ isChanged |= maba != value; maba=value;}
			get{return maba==null?string.Empty:maba.TrimEnd();}
		}
		
		public decimal Noitru
		{
			// Decimal != compares numeric value, so setting 1.00 over a stored 1 leaves isChanged
			// as it was.
			set{ isChanged |= noitru != value; noitru=value;}
			get{return noitru;}
		}
		
		public string Madt
		{
			set{ isChanged |= madt != value; madt=value;}
			get{return madt==null?string.Empty:madt.TrimEnd();}
		}
		
		public string Madv
		{
			set{ isChanged |= madv != value; madv=value;}
			get{return madv==null?string.Empty:madv.TrimEnd();}
		}
		
		public string Maphong
		{
			set{ isChanged |= maphong != value; maphong=value;}
			get{return maphong==null?string.Empty:maphong.TrimEnd();}
		}
		
		public DateTime? Ngaykcb
		{
			// This is a lifted comparison on DateTime?. Null against null counts as equal, while
			// null against a date, or a date against null, marks a change.
			set{ isChanged |= ngaykcb != value; ngaykcb=value;}
			get{return ngaykcb;}
		}
		
		public string Manv
		{
			set{ isChanged |= manv != value; manv=value;}
			get{return manv==null?string.Empty:manv.TrimEnd();}
		}
		
		public string Soct
		{
			set{ isChanged |= soct != value; soct=value;}
			get{return soct==null?string.Empty:soct.TrimEnd();}
		}
		
		public string Soctvp
		{
			set{ isChanged |= soctvp != value; soctvp=value;}
			get{return soctvp==null?string.Empty:soctvp.TrimEnd();}
		}
		
		public string Macls
		{
			set{ isChanged |= macls != value; macls=value;}
			get{return macls==null?string.Empty:macls.TrimEnd();}
		}
		
		public string Makl
		{
			set{ isChanged |= makl != value; makl=value;}
			get{return makl==null?string.Empty:makl.TrimEnd();}
		}
		
		public string Ketluan
		{
			set{ isChanged |= ketluan != value; ketluan=value;}
			get{return ketluan==null?string.Empty:ketluan.TrimEnd();}
		}
		
		public decimal Soluong
		{
			set{ isChanged |= soluong != value; soluong=value;}
			get{return soluong;}
		}
		
		public decimal Dongia
		{
			set{ isChanged |= dongia != value; dongia=value;}
			get{return dongia;}
		}
		
		public decimal Giabh
		{
			set{ isChanged |= giabh != value; giabh=value;}
			get{return giabh;}
		}
		
		public decimal Chenhlech
		{
			set{ isChanged |= chenhlech != value; chenhlech=value;}
			get{return chenhlech;}
		}
		
		public decimal Miengiam
		{
			set{ isChanged |= miengiam != value; miengiam=value;}
			get{return miengiam;}
		}
		
		public decimal Ptmiengiam
		{
			set{ isChanged |= ptmiengiam != value; ptmiengiam=value;}
			get{return ptmiengiam;}
		}
		
		public decimal Thanhtien
		{
			set{ isChanged |= thanhtien != value; thanhtien=value;}
			get{return thanhtien;}
		}
		
		public decimal Dath
		{
			set{ isChanged |= dath != value; dath=value;}
			get{return dath;}
		}
		
		public decimal Dain
		{
			set{ isChanged |= dain != value; dain=value;}
			get{return dain;}
		}
		
		public decimal Dathu
		{
			set{ isChanged |= dathu != value; dathu=value;}
			get{return dathu;}
		}
		
		public string Taikhoan
		{
			set{ isChanged |= taikhoan != value; taikhoan=value;}
			get{return taikhoan==null?string.Empty:taikhoan.TrimEnd();}
		}
		
		public string Tenmay
		{
			set{ isChanged |= tenmay != value; tenmay=value;}
			get{return tenmay==null?string.Empty:tenmay.TrimEnd();}
		}
		
		public decimal Xoa
		{
			set{ isChanged |= xoa != value; xoa=value;}
			get{return xoa;}
		}
		
		public DateTime? Ngayxoa
		{
			set{ isChanged |= ngayxoa != value; ngayxoa=value;}
			get{return ngayxoa;}
		}
		
		public string Thangkt
		{
			set{ isChanged |= thangkt != value; thangkt=value;}
			get{return thangkt==null?string.Empty:thangkt.TrimEnd();}
		}
		
		public string Namkt
		{
			set{ isChanged |= namkt != value; namkt=value;}
			get{return namkt==null?string.Empty:namkt.TrimEnd();}
		}
		
		public string Maicd
		{
			set{ isChanged |= maicd != value; maicd=value;}
			get{return maicd==null?string.Empty:maicd.TrimEnd();}
		}
		
		public string Kqcdoan
		{
			set{ isChanged |= kqcdoan != value; kqcdoan=value;}
			get{return kqcdoan==null?string.Empty:kqcdoan.TrimEnd();}
		}
		
		public string Maicdp
		{
			set{ isChanged |= maicdp != value; maicdp=value;}
			get{return maicdp==null?string.Empty:maicdp.TrimEnd();}
		}
		
		public string Kqcdoanp
		{
			set{ isChanged |= kqcdoanp != value; kqcdoanp=value;}
			get{return kqcdoanp==null?string.Empty:kqcdoanp.TrimEnd();}
		}
		
		public decimal Tinhtrang
		{
			// Defaults to 1 only through the parameterless constructor. Like the other decimals,
			// it is returned exactly as stored.
			set{ isChanged |= tinhtrang != value; tinhtrang=value;}
			get{return tinhtrang;}
		}
		
		public System.Collections.Hashtable Khambenh
		{
			set{khambenh=value;}
			get{return khambenh;}
		}
		
		public System.Data.DataTable Chidinh
		{
			set{chidinh=value;}
			get{return chidinh;}
		}
		
		public System.Data.DataRow Cls
		{
			set{cls=value;}
			get{return cls;}
		}
		
		public int Bhyt
		{
			// Neither constructor sets this, so it reads 0 until assigned. Assigning 0 at that
			// point does not mark a change.
			set{ isChanged |= bhyt != value; bhyt=value;}
			get{return bhyt;}
		}
		private string manoigt;
		public string Manoigt
		{
			// Neither constructor sets this. The getter turns the resulting null into
			// string.Empty, and the setter compares against that raw null, so assigning "" still
			// marks the record changed.
			set{ isChanged |= manoigt != value; manoigt=value;}
			get{return manoigt==null?string.Empty:manoigt.TrimEnd();}
		}
	}	
}
