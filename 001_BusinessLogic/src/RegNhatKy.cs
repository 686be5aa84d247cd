/*
 * Records a log entry by handing the held entity to the adapter's insert, so callers fill that
 * entity through the property before calling Insert.
 */
using System;
using DataAccess.Adapters;
using DataAccess.Entities;
namespace BusinessLogic
{
    public class RegNhatKy
    {

        protected NhatKyAdapter objNhatKyAdapter = new NhatKyAdapter();
        protected NhatKy objNhatKy = new NhatKy();
        public NhatKy nhatky
        {
            get { return objNhatKy; }
            set { objNhatKy = value; }
        }

        //Nhat ky chi nhap vien
        public Boolean Insert()
        {
            return objNhatKyAdapter.insNKNhapVien(objNhatKy);
        }
    }
}
