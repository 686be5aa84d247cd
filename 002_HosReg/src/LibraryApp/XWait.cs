// "Please wait" indicator: the wait cursor while a long job runs; calls may nest.
using System.Windows.Forms;

namespace LibraryApp
{
    public static class XWait
    {
        public static void wait()
        {
            Cursor.Current = Cursors.WaitCursor;
        }

        public static void wait(Form pForm)
        {
            wait();
        }

        public static void nowait()
        {
            Cursor.Current = Cursors.Default;
        }
    }
}
