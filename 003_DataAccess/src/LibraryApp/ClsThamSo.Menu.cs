// Right-click menu of a list grid: the four flags pick its items (select all rows, copy the
// selected rows, collapse groups, expand groups).
using System;
using System.Linq;
using System.Windows.Forms;
using Janus.Windows.GridEX;

namespace LibraryApp
{
    public static partial class ClsThamSo
    {
        /// <summary>
        /// X and Y go to ContextMenuStrip.Show(int, int), which takes screen coordinates; with all
        /// four flags false the menu opens with no items.
        /// </summary>
        public static void showMenu(int X, int Y, bool pChonHet, bool pSaoChep, bool pTongHop, bool pChiTiet, GridEX pdg)
        {
            ContextMenuStrip mnuStrip = new ContextMenuStrip();
            if (pChonHet) mnuStrip.Items.Add("Chọn tất cả", null, delegate { pdg.SelectAll(); });
            if (pSaoChep) mnuStrip.Items.Add("Sao chép", null, delegate
            {
                // The first line holds the visible columns' captions, tab-separated; each selected
                // row then adds its cells in the same column order, a null cell turning into ""
                // through + "", so the text pastes into a spreadsheet as a table.
                string s = string.Join("\t", pdg.RootTable.Columns.Where(c => c.Visible).Select(c => c.Caption)) + Environment.NewLine;
                foreach (GridEXSelectedItem i in pdg.SelectedItems)
                    s += string.Join("\t", pdg.RootTable.Columns.Where(c => c.Visible).Select(c => i.GetRow().Cells[c.Key].Value + "")) + Environment.NewLine;
                Clipboard.SetText(s);
            });
            if (pTongHop) mnuStrip.Items.Add("Tổng hợp", null, delegate { pdg.CollapseGroups(); });
            if (pChiTiet) mnuStrip.Items.Add("Chi tiết", null, delegate { pdg.ExpandGroups(); });
            mnuStrip.Show(X, Y);
        }
    }
}
