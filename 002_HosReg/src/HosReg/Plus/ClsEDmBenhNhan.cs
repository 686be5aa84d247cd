/*
 * Holds a large set of independent values in private fields and exposes each one through a get/set
 * property. Most setters compare the incoming value with the stored one before assigning it, and
 * set a shared isChanged flag on any difference. The flag is exposed read-only through IsChanged,
 * and nothing in this class sets it back to false. The properties Nhatky, Chidinhcls, Thaydoidt,
 * Madtuongcu, Thaydoitienck and Dmthebhyt assign without touching the flag, so changing only those
 * leaves IsChanged as it was. The constructor fills only some fields; the rest keep the runtime
 * defaults of null, zero or false.
 */
using System;
using System.Collections;

namespace HosReg.Plus
{

	/// <summary>
	/// Does no validation or cross-field checks: each property stands alone, and the only logic
	/// beyond storage is the difference test that feeds the change flag.
	/// </summary>
	public class ClsEDmBenhNhan
	{
		//Fields
		private bool isChanged;
		private string mabn;
		private string holot;
		private string ten;
		/// <summary>
		/// Typed as object, so the setter's != is reference inequality, not value equality.
		/// </summary>
		private object hinh;
		private DateTime? ngaysinh;
		private DateTime? ngaycap;
		private int gioitinh;
		private string diachi;
		private string dienthoai;
		private string cmnd;
		private string noicap;
		/// <summary>
		/// The constructor does not initialise email or bhxh, so both start as null rather than
		/// String.Empty.
		/// </summary>
		private string email;
		private string bhxh;
		private string giayks;
		/// <summary>
		/// Also left out of the constructor and starts null, unlike its neighbour noict, which
		/// starts as String.Empty.
		/// </summary>
		private string noict;
		private string diachinoict;
		private string macv;
		private string maqg;
		private string manghe;
		private string madt;
		private string matg;
		private string maxa;
		private string madtuong;
		private DateTime? thamgiabh;
		private string nhom_mau;
		private string maphong;
		private string maba;
		private int bhyt;
        /// <summary>
        /// No field from here down is set by the constructor: strings start null, numbers zero,
        /// nullable dates and floats null, booleans false.
        /// </summary>
        private decimal tuoi;
        private decimal dvttuoi;
        private string makb;
        private string loaiqh;
        private string hotenqh;
        private string diachiqh;
        private string dienthoaiqh;
        private string cmndqh;
        private int tuyen;
        private string manoigt;
        private string socttd;
        private string trangthaichuyentuyen;
        private int giayxacnhancutru;
        /// <summary>
        /// Object-typed like hinh, so Giayluu and Giayluuchuyentuyen detect changes by reference
        /// identity only.
        /// </summary>
        private object giayluu;
        private DateTime? tungaytd;
        private DateTime? denngaytd;
        private object giayluuchuyentuyen;
        private string noigt;
        private int hangbv;
        private decimal ptthu;
        private int vanchuyen;
        private string bacluong;
        private int namsinh;
        private int tuyenbv;
        private string dtss;
        private string mahongheo;
        private string cdoantd;

        private string huyetap;
        private string hb;
        private string fio2;
        private float? mach;
        private float? nhiptho;
        private float? chieucao;
        private float? vongdau;
        private float? vongnguc;
        private float? cannang;
        private float? nhietdo;
        private decimal ptngansach;
        private double tienthu_ktc;
        private double tienthu;
        private double luongtt;
        private double ptramthu;
        private int sdnguonkhac;
        private int thetam;
        private int tuyenxml;
        private string mathe;
        private DateTime? ngaybd;
        private DateTime? ngaykt;
        private string mabvdk;
        private string mabvkb;
        private string manoicap;
        private string id;
        /// <summary>
        /// Neither this table nor chidinhcls takes part in change tracking; replacing or mutating
        /// them never sets isChanged.
        /// </summary>
        private Hashtable nhatky;
        private int tinhtrang;
        private int mienchitra;
        private DateTime? ngaymienct;
        private DateTime? ngay5nam;
        /// <summary>
        /// Set directly through their properties and never compared, so they carry caller-supplied
        /// state without affecting IsChanged.
        /// </summary>
        private Boolean thaydoidt;
        private Boolean thaydoitienck;
        private string madtuongcu;
        private double tienck;
        private Hashtable chidinhcls;
        /// <summary>
        /// Stores whatever array reference the caller passes; elements are not copied or tracked.
        /// </summary>
        private Object[] dmthebhyt;
        private int benhnhan_lao;
		private string mabv_dieutri_lao;
		private DateTime? ngaychungnhan_lao;
		private int bant;


		/// <summary>
		/// Constructor for type ClsEDmBenhNhan.
		/// </summary>
		public ClsEDmBenhNhan()
		{
			// Writes the fields directly instead of going through the properties, so a new
			// instance reports IsChanged as false. The explicit null and 0 assignments match the
			// defaults the runtime already gives.
			mabn=String.Empty;
			holot=String.Empty;
			ten=String.Empty;
			hinh=null;
			ngaysinh=null;
			ngaycap=null;
			gioitinh=0;
			diachi=String.Empty;
			dienthoai=String.Empty;
			cmnd=String.Empty;
			noicap= String.Empty;
			giayks=String.Empty;
			noict=String.Empty;
			macv=String.Empty;
			maqg=String.Empty;
			manghe=String.Empty;
			madt=String.Empty;
			matg=String.Empty;
			maxa=String.Empty;
			madtuong=String.Empty;
			thamgiabh=null;
			nhom_mau=String.Empty;
			maphong=String.Empty;
			maba=String.Empty;
			bhyt=0;
		}

		/// <summary>
		/// Gets a value indicating whether the current instance has been modified.
		/// </summary>
		public Boolean IsChanged
		{
			// Becomes true the first time any tracked setter receives a different value, and then
			// stays true for the life of the instance, because no member here resets it. Setting a
			// property back to its earlier value does not clear it.
			get {return isChanged;}
		}

		//Accessor methods
		
		public String Mabn
		{
			get {return mabn;}
			set
			{
        // The comparison must run before the assignment; if the order were swapped, the field
        // would already equal value and no change would ever be detected. String != compares
        // contents ordinally, so "A" vs "a" counts as a change, and so does null vs String.Empty.
        if (mabn != value)
          isChanged = true;
				mabn= value;
			}
		}	
    /// <summary>
    /// Same compare-then-assign pattern as Mabn; the field starts as String.Empty, so assigning
    /// null marks the instance changed.
    /// </summary>
    public String Maba
    {
      get {return maba;}
      set
      {
        if (maba != value)
          isChanged = true;
        maba= value;
      }
    }    
    /// <summary>
    /// Tracked string like Maba; the constructor's String.Empty is the baseline for the first
    /// comparison.
    /// </summary>
    public String Maphong
    {
      get {return maphong;}
      set
      {
        if (maphong != value)
          isChanged = true;
        maphong= value;
      }
    }    
		
    public String Holot
		{
			get {return holot;}
			set
			{
        if (holot != value)
          isChanged = true;
				holot= value;
			}
		}	

    /// <summary>
    /// The property name differs from its backing field nhom_mau; a search for one name will not
    /// find the other.
    /// </summary>
    public String NhomMau
    {
      get { return nhom_mau; }
      set
      {
        if (nhom_mau != value)
          isChanged = true;
        nhom_mau = value;
      }
    }	
    public String Ten
		{
			get {return ten;}
			set
			{
        if (ten != value)
          isChanged = true;
				ten= value;
			}
		}	
    public object Hinh
		{
			get {return hinh;}
			set
			{
        // Reference comparison: assigning a different object with equal content still sets the
        // flag. For example, two separately boxed ints holding 5 are distinct references, so the
        // second assignment counts as a change. Reassigning the same reference does not.
        if (hinh != value)
          isChanged = true;
				hinh= value;
			}
		}	
    public DateTime? Ngaysinh
		{
			get {return ngaysinh;}
			set
			{
        // Nullable DateTime comparison is lifted: null vs null is equal, null vs any date differs,
        // and two dates compare by ticks. For example, the same instant with a different
        // DateTimeKind compares equal and does not set the flag.
        if (ngaysinh != value)
          isChanged = true;
				ngaysinh= value;
			}
		}	
    public DateTime? Ngaycap
		{
			get {return ngaycap;}
			set
			{
        if (ngaycap != value)
          isChanged = true;
				ngaycap= value;
			}
		}	
    public int Gioitinh
		{
			get {return gioitinh;}
			set
			{
        // Any integer is accepted; the setter checks only that it differs from the stored value,
        // not that it falls in a range.
        if (gioitinh != value)
          isChanged = true;
				gioitinh= value;
			}
		}	
    /// <summary>
    /// Starts at 0 from the constructor, so assigning 0 to a new instance leaves IsChanged false.
    /// </summary>
    public int Bhyt
		{
			get {return bhyt;}
			set
			{
        if (bhyt != value)
          isChanged = true;
				bhyt= value;
			}
		}	
    public String Diachi
		{
			get {return diachi;}
			set
			{
        if (diachi != value)
          isChanged = true;
				diachi= value;
			}
		}	
    public String Dienthoai
		{
			get {return dienthoai;}
			set
			{
        if (dienthoai != value)
          isChanged = true;
				dienthoai= value;
			}
		}	
    public String Cmnd
		{
			get {return cmnd;}
			set
			{
        if (cmnd != value)
          isChanged = true;
				cmnd= value;
			}
		}	
    public String Noicap
		{
			get {return noicap;}
			set
			{
        if (noicap != value)
          isChanged = true;
				noicap= value;
			}
		}	
    public String Email
		{
			get {return email;}
			set
			{
        // Because email starts null, the first assignment of String.Empty already counts as a
        // change, unlike fields the constructor sets to String.Empty.
        if (email != value)
          isChanged = true;
				email= value;
			}
		}	
    public String Bhxh
		{
			get {return bhxh;}
			set
			{
        // Same null starting point as email, so an empty-string assignment marks the instance
        // changed.
        if (bhxh != value)
          isChanged = true;
				bhxh= value;
			}
		}	
    public String Giayks
		{
			get {return giayks;}
			set
			{
        if (giayks != value)
          isChanged = true;
				giayks= value;
			}
		}	
    public String Noict
		{
			get {return noict;}
			set
			{
        if (noict != value)
          isChanged = true;
				noict= value;
			}
		}	
    public String Diachinoict
		{
			get {return diachinoict;}
			set
			{
        // Starts null, so clearing it to String.Empty on a new instance sets the flag, while the
        // same on noict does not.
        if (diachinoict != value)
          isChanged = true;
				diachinoict= value;
			}
		}	
    public String Macv
		{
			get {return macv;}
			set
			{
        if (macv != value)
          isChanged = true;
				macv= value;
			}
		}	
    public String Maqg
		{
			get {return maqg;}
			set
			{
        if (maqg != value)
          isChanged = true;
				maqg= value;
			}
		}	
    public String Manghe
		{
			get {return manghe;}
			set
			{
        if (manghe != value)
          isChanged = true;
				manghe= value;
			}
		}	
    public String Madt
		{
			get {return madt;}
			set
			{
        if (madt != value)
          isChanged = true;
				madt= value;
			}
		}	
    public String Matg
		{
			get {return matg;}
			set
			{
        if (matg != value)
          isChanged = true;
				matg= value;
			}
		}	
    public String Maxa
		{
			get {return maxa;}
			set
			{
        if (maxa != value)
          isChanged = true;
				maxa= value;
			}
		}	
    public String Madtuong
		{
			get {return madtuong;}
			set
			{
        if (madtuong != value)
          isChanged = true;
				madtuong= value;
			}
		}	
    public DateTime? Thamgiabh
		{
			get {return thamgiabh;}
			set
			{
        // Tracked like the other nullable dates; assigning null to a fresh instance is not a
        // change because the field already holds null.
        if (thamgiabh != value)
          isChanged = true;
				thamgiabh= value;
			}
		}

    public int Tuyen
		{
			get {return tuyen;}
			set
			{
        if (tuyen != value)
          isChanged = true;
				tuyen= value;
			}
		}	
    public decimal Tuoi
		{
			get {return tuoi;}
			set
			{
        // Decimal equality ignores scale, so 5m and 5.0m compare equal and do not set the flag.
        // The assignment still runs, so the stored value takes the new scale and formats
        // differently afterwards.
        if (tuoi != value)
          isChanged = true;
				tuoi= value;
			}
		}	
    public decimal Dvttuoi
		{
			get {return dvttuoi;}
			set
			{
        // Tracked separately from Tuoi; the class does not check that the two fields are
        // consistent with each other.
        if (dvttuoi != value)
          isChanged = true;
				dvttuoi= value;
			}
		}	
    public String Makb
		{
			get {return makb;}
			set
			{
        if (makb != value)
          isChanged = true;
				makb= value;
			}
		}	
    public String Loaiqh
		{
			get {return loaiqh;}
			set
			{
        if (loaiqh != value)
          isChanged = true;
				loaiqh= value;
			}
		}	
    public String Hotenqh
		{
			get {return hotenqh;}
			set
			{
        if (hotenqh != value)
          isChanged = true;
				hotenqh= value;
			}
		}	
    public String Diachiqh
		{
			get {return diachiqh;}
			set
			{
        if (diachiqh != value)
          isChanged = true;
				diachiqh= value;
			}
		}	
    public String Dienthoaiqh
		{
			get {return dienthoaiqh;}
			set
			{
        if (dienthoaiqh != value)
          isChanged = true;
				dienthoaiqh= value;
			}
		}	
    public String Cmndqh
		{
			get {return cmndqh;}
			set
			{
        if (cmndqh != value)
          isChanged = true;
				cmndqh= value;
			}
		}	
    public String Manoigt
		{
			get {return manoigt;}
			set
			{
        if (manoigt != value)
          isChanged = true;
				manoigt= value;
			}
		}	
    public String Trangthaichuyentuyen
		{
			get {return trangthaichuyentuyen;}
			set
			{
        if (trangthaichuyentuyen != value)
          isChanged = true;
				trangthaichuyentuyen= value;
			}
		}	
    public int Giayxacnhancutru
		{
			get {return giayxacnhancutru;}
			set
			{
        if (giayxacnhancutru != value)
          isChanged = true;
				giayxacnhancutru= value;
			}
		}	
    public object Giayluu
		{
			get {return giayluu;}
			set
			{
        // Reference comparison as with Hinh; a new object holding identical data still marks the
        // instance changed.
        if (giayluu != value)
          isChanged = true;
				giayluu= value;
			}
		}

    public object Giayluuchuyentuyen
    {
      get { return giayluuchuyentuyen; }
      set
      {
        // Object reference comparison; null to null is no change, null to any object is a change.
        if (giayluuchuyentuyen != value)
          isChanged = true;
        giayluuchuyentuyen = value;
      }
    }	
    public DateTime? Tungaytd
		{
			get {return tungaytd;}
			set
			{
        // Tracked independently of Denngaytd; the class does not relate the two dates.
        if (tungaytd != value)
          isChanged = true;
				tungaytd= value;
			}
		}	
    public DateTime? Denngaytd
		{
			get {return denngaytd;}
			set
			{
        // Lifted nullable comparison as for the other dates; a value compared with null always
        // counts as a change.
        if (denngaytd != value)
          isChanged = true;
				denngaytd= value;
			}
		}	
    public String Socttd
		{
			get {return socttd;}
			set
			{
        if (socttd != value)
          isChanged = true;
				socttd= value;
			}
		}	
    public String Noigt
		{
			get {return noigt;}
			set
			{
        if (noigt != value)
          isChanged = true;
				noigt= value;
			}
		}	
    public String Bacluong
		{
			get {return bacluong;}
			set
			{
        if (bacluong != value)
          isChanged = true;
				bacluong= value;
			}
		}	
    public int Hangbv
		{
			get {return hangbv;}
			set
			{
        if (hangbv != value)
          isChanged = true;
				hangbv= value;
			}
		}	
    public decimal Ptthu
		{
			get {return ptthu;}
			set
			{
        if (ptthu != value)
          isChanged = true;
				ptthu= value;
			}
		}	
    public int Vanchuyen
		{
			get {return vanchuyen;}
			set
			{
        if (vanchuyen != value)
          isChanged = true;
				vanchuyen= value;
			}
		}	
    public int Namsinh
		{
			get {return namsinh;}
			set
			{
        // Plain int tracked on its own; nothing here derives it from or checks it against
        // Ngaysinh.
        if (namsinh != value)
          isChanged = true;
				namsinh= value;
			}
		}
        public int Tuyenbv
		{
			get {return tuyenbv;}
			set
			{
        if (tuyenbv != value)
          isChanged = true;
				tuyenbv= value;
			}
		}
        public String Dtss
		{
			get {return dtss;}
			set
			{
        if (dtss != value)
          isChanged = true;
				dtss= value;
			}
		}
        public String Mahongheo
		{
			get {return mahongheo;}
			set
			{
        if (mahongheo != value)
          isChanged = true;
				mahongheo= value;
			}
		}
        public String Cdoantd
		{
			get {return cdoantd;}
			set
			{
        if (cdoantd != value)
          isChanged = true;
				cdoantd= value;
			}
		}
        public float? Chieucao
        {
            get { return chieucao; }
            set
            {
                // Nullable float comparison is lifted: if both sides hold NaN, != is true, so
                // assigning NaN sets the flag every time, even when NaN is already stored. Null vs
                // null is equal.
                if (chieucao != value)
                    isChanged = true;
                chieucao = value;
            }
        }
        public float? Vongdau
        {
            get { return vongdau; }
            set
            {
                if (vongdau != value)
                    isChanged = true;
                vongdau = value;
            }
        }
        public float? Vongnguc
        {
            get { return vongnguc; }
            set
            {
                if (vongnguc != value)
                    isChanged = true;
                vongnguc = value;
            }
        }
        public float? Cannang
        {
            get { return cannang; }
            set
            {
                // Same nullable-float rules as Chieucao; a null assignment on a new instance is
                // not a change.
                if (cannang != value)
                    isChanged = true;
                cannang = value;
            }
        }
        public float? Nhietdo
        {
            get { return nhietdo; }
            set
            {
                if (nhietdo != value)
                    isChanged = true;
                nhietdo = value;
            }
        }

        public String Huyetap
        {
            get { return huyetap; }
            set
            {
                if (huyetap != value)
                    isChanged = true;
                huyetap = value;
            }
        }
        public String Hb
        {
            get { return hb; }
            set
            {
                if (hb != value)
                    isChanged = true;
                hb = value;
            }
        }
        public String Fio2
        {
            get { return fio2; }
            set
            {
                if (fio2 != value)
                    isChanged = true;
                fio2 = value;
            }
        }
        public float? Mach
        {
            get { return mach; }
            set
            {
                // Lifted float comparison; 0f and -0f compare equal, so switching between them
                // does not set the flag.
                if (mach != value)
                    isChanged = true;
                mach = value;
            }
        }
        public float? Nhiptho
        {
            get { return nhiptho; }
            set
            {
                if (nhiptho != value)
                    isChanged = true;
                nhiptho = value;
            }
        }
        public decimal Ptngansach
        {
            get { return ptngansach; }
            set
            {
                // Decimal comparison, so a value that differs only in trailing zeros is not a
                // change, yet the new scale is still stored.
                if (ptngansach != value)
                    isChanged = true;
                ptngansach = value;
            }
        }
        public double Tienthu_ktc
        {
            get { return tienthu_ktc; }
            set
            {
                // Double comparison: NaN never equals itself, so assigning double.NaN always sets
                // the flag. 0.0 and -0.0 compare equal.
                if (tienthu_ktc != value)
                    isChanged = true;
                tienthu_ktc = value;
            }
        }
        public double Tienthu
        {
            get { return tienthu; }
            set
            {
                if (tienthu != value)
                    isChanged = true;
                tienthu = value;
            }
        }
        public double Luongtt
        {
            get { return luongtt; }
            set
            {
                // Same double rules as Tienthu_ktc; no rounding is applied before the comparison,
                // so values that differ only in the last bit count as a change.
                if (luongtt != value)
                    isChanged = true;
                luongtt = value;
            }
        }
        public double Ptramthu
        {
            get { return ptramthu; }
            set
            {
                if (ptramthu != value)
                    isChanged = true;
                ptramthu = value;
            }
        }
        public int Sdnguonkhac
        {
            get { return sdnguonkhac; }
            set
            {
                if (sdnguonkhac != value)
                    isChanged = true;
                sdnguonkhac = value;
            }
        }
        public int Thetam
        {
            get { return thetam; }
            set
            {
                if (thetam != value)
                    isChanged = true;
                thetam = value;
            }
        }
        public int Tuyenxml
        {
            get { return tuyenxml; }
            set
            {
                if (tuyenxml != value)
                    isChanged = true;
                tuyenxml = value;
            }
        }
        public String Mathe
        {
            get { return mathe; }
            set
            {
                // Tracked string; starts null like every string field declared after bhyt.
                if (mathe != value)
                    isChanged = true;
                mathe = value;
            }
        }
        public DateTime? Ngaybd
        {
            get { return ngaybd; }
            set
            {
                // Tracked independently of Ngaykt; nothing here requires one date to come before
                // the other.
                if (ngaybd != value)
                    isChanged = true;
                ngaybd = value;
            }
        }
        public DateTime? Ngaykt
        {
            get { return ngaykt; }
            set
            {
                if (ngaykt != value)
                    isChanged = true;
                ngaykt = value;
            }
        }
        public String Mabvdk
        {
            get { return mabvdk; }
            set
            {
                if (mabvdk != value)
                    isChanged = true;
                mabvdk = value;
            }
        }
        public String Mabvkb
        {
            get { return mabvkb; }
            set
            {
                if (mabvkb != value)
                    isChanged = true;
                mabvkb = value;
            }
        }
        public String Manoicap
        {
            get { return manoicap; }
            set
            {
                if (manoicap != value)
                    isChanged = true;
                manoicap = value;
            }
        }
        public String Id
        {
            get { return id; }
            set
            {
                // Tracked string; the class gives Id no special role in equality or change
                // detection.
                if (id != value)
                    isChanged = true;
                id = value;
            }
        }

        public Hashtable Nhatky
        {
            get { return nhatky; }
            set
            {
                // Assigns with no comparison and no flag, so replacing the table or editing its
                // entries leaves IsChanged untouched.
                nhatky = value;
            }
        }

        public int Tinhtrang
        {
            get { return tinhtrang; }
            set
            {
                // Tracked int; the setter accepts any value.
                if (tinhtrang != value)
                    isChanged = true;
                tinhtrang = value;
            }
        }
        public int Mienchitra
        {
            get { return mienchitra; }
            set
            {
                if (mienchitra != value)
                    isChanged = true;
                mienchitra = value;
            }
        }
        public DateTime? Ngaymienct
        {
            get { return ngaymienct; }
            set
            {
                // Nullable date tracked with the same lifted comparison as the other dates.
                if (ngaymienct != value)
                    isChanged = true;
                ngaymienct = value;
            }
        }
        public DateTime? Ngay5nam
        {
            get { return ngay5nam; }
            set
            {
                if (ngay5nam != value)
                    isChanged = true;
                ngay5nam = value;
            }
        }
        public Hashtable Chidinhcls
        {
            get { return chidinhcls; }
            set
            {
                // Untracked like Nhatky; a caller that needs IsChanged to reflect table edits must
                // set a tracked property as well.
                chidinhcls = value;
            }
        }

        public Boolean Thaydoidt
        {
            get { return thaydoidt; }
            set
            {
                // Plain assignment with no comparison, so toggling this flag never changes
                // IsChanged.
                thaydoidt = value;
            }
        }
        public String Madtuongcu
        {
            get { return madtuongcu; }
            set
            {
                // Untracked, unlike Madtuong, which sets the flag on change; writing both keeps
                // only Madtuong's write visible through IsChanged.
                madtuongcu = value;
            }
        }
        public Boolean Thaydoitienck
        {
            get { return thaydoitienck; }
            set
            {
                // Untracked boolean, while Tienck below is tracked, so a change to the amount is
                // reported but a change to this flag is not.
                thaydoitienck = value;
            }
        }
        public double Tienck
        {
            get { return tienck; }
            set
            {
                // Double comparison with the same NaN and signed-zero rules as the other double
                // properties.
                if (tienck != value)
                    isChanged = true;
                tienck = value;
            }
        }
        public Object[] Dmthebhyt
        {
            get { return dmthebhyt; }
            set
            {
                // Stores the caller's array reference, so later edits to that array through the
                // caller's variable show up here, and none of them set the flag.
                dmthebhyt = value;
            }
        }
		
		 public int Benhnhan_lao
		{
			get {return benhnhan_lao;}
			set
			{
        // Tracked int following the shared compare-then-assign pattern.
        if (benhnhan_lao != value)
          isChanged = true;
				benhnhan_lao= value;
			}
		}
		
		public string Mabv_dieutri_lao
		{
			get {return mabv_dieutri_lao;}
			set
			{
        // Tracked string that starts null, so an initial String.Empty assignment counts as a
        // change.
        if (mabv_dieutri_lao != value)
          isChanged = true;
				mabv_dieutri_lao= value;
			}
		}
		public DateTime? Ngaychungnhan_lao
		{
			get {return ngaychungnhan_lao;}
			set
			{
        // Lifted nullable date comparison; null to null is not a change.
        if (ngaychungnhan_lao != value)
          isChanged = true;
				ngaychungnhan_lao= value;
			}
		}
        public int Bant
        {
            get { return bant; }
            set
            {
                // Last tracked int; like every tracked setter here, it assigns even when the value
                // is unchanged, which is harmless because the value is identical.
                if (bant != value)
                    isChanged = true;
                bant = value;
            }
        }
	}
}
