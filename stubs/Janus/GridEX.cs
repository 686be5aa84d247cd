// Stands in for Janus.Windows.GridEX (the GridEX data grid of the Janus WinForms control suite):
// GridEX is a DataGridView whose columns live in RootTable.Columns, keyed by the data column's name.
//
// Layout string (GridEXLayout.LayoutString, kept in the forms' .resx files): one line per column,
//     key|caption|width|visible[|type]
// key = name of the data column, caption = header text, width in pixels, visible = true/false,
// type (optional) = text (default), link (a clickable link; clicking it raises LinkClicked; when the
// data has no such column every cell shows the caption as its link text).
// Example:  mabn|Mã BN|80|true
// Blank lines are skipped. Columns the layout names but the data lacks are hidden; with no layout the
// grid takes one column per data column when it is first bound.
// A DataGridView has no groups: GroupByBoxVisible is only kept, no group rows are ever shown, every
// row is a RowType.Record, so CollapseGroups/ExpandGroups have nothing to do.
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Janus.Windows.GridEX
{
    public enum InheritableBoolean { Default, True, False }
    public enum FilterMode { None, Automatic, Manual }
    public enum TextAlignment { Near, Center, Far }
    public enum HideSelection { Highlight, HighlightInactive }
    public enum SelectionMode { SingleSelection, MultipleSelection }
    public enum VisualStyle { Standard, Office2003, Office2007, Office2010 }
    public enum ButtonAppearance { Regular }
    public enum ComboStyle { DropDownList }
    public enum RowType { Record }
    public enum EditType { TextBox, NoEdit }
    public enum ColumnType { Text, Link, ImageComboBox }
    public enum CellToolTip { NoToolTip, UseCellToolTipText }

    public class GridEXLayout
    {
        public string LayoutString { get; set; }
    }

    public class GridEXEditorsControlStyle
    {
        public ButtonAppearance ButtonAppearance { get; set; }
    }

    public class GridEXFormatStyle
    {
        private readonly DataGridViewCellStyle style;
        private readonly bool selection;

        internal GridEXFormatStyle(DataGridViewCellStyle pStyle, bool pSelection)
        {
            style = pStyle;
            selection = pSelection;
        }

        public Color BackColor
        {
            get { return selection ? style.SelectionBackColor : style.BackColor; }
            set { if (selection) style.SelectionBackColor = value; else style.BackColor = value; }
        }

        public Color ForeColor
        {
            get { return selection ? style.SelectionForeColor : style.ForeColor; }
            set { if (selection) style.SelectionForeColor = value; else style.ForeColor = value; }
        }

        public TextAlignment TextAlignment
        {
            set { style.Alignment = GridEXColumn.Align(value); }
        }
    }

    public class GridEXColumn
    {
        internal readonly DataGridViewColumn col;
        internal bool fromLayout;
        private EditType editType;
        private ColumnType columnType;

        internal GridEXColumn(string pKey, bool pLink)
        {
            col = pLink ? (DataGridViewColumn)new DataGridViewLinkColumn() : new DataGridViewTextBoxColumn();
            col.Name = pKey;
            col.DataPropertyName = pKey;
            col.HeaderText = pKey;
            col.Tag = this;
            if (pLink) columnType = ColumnType.Link;
        }

        internal static DataGridViewContentAlignment Align(TextAlignment p)
        {
            return p == TextAlignment.Center ? DataGridViewContentAlignment.MiddleCenter
                : p == TextAlignment.Far ? DataGridViewContentAlignment.MiddleRight : DataGridViewContentAlignment.MiddleLeft;
        }

        public string Key { get { return col.Name; } }
        public string Caption { get { return col.HeaderText; } set { col.HeaderText = value; } }
        public bool Visible { get { return col.Visible; } set { col.Visible = value; } }
        public int Width { get { return col.Width; } set { col.Width = Math.Max(value, col.MinimumWidth); col.FillWeight = Math.Max(value, 1); } }
        public bool AllowSize { get { return col.Resizable != DataGridViewTriState.False; } set { col.Resizable = value ? DataGridViewTriState.True : DataGridViewTriState.False; } }
        public bool AllowSort { get { return col.SortMode != DataGridViewColumnSortMode.NotSortable; } set { col.SortMode = value ? DataGridViewColumnSortMode.Automatic : DataGridViewColumnSortMode.NotSortable; } }
        /// <summary>
        /// CellToolTip is only stored, and CellToolTipText goes to the DataGridView column's
        /// ToolTipText, which shows over the header cell, whereas Janus shows that text over the
        /// column's cells.
        /// </summary>
        public CellToolTip CellToolTip { get; set; }
        public string CellToolTipText { get { return col.ToolTipText; } set { col.ToolTipText = value; } }
        public string FormatString { get { return col.DefaultCellStyle.Format; } set { col.DefaultCellStyle.Format = value; } }
        public TextAlignment TextAlignment { set { col.DefaultCellStyle.Alignment = Align(value); } }
        // ImageComboBox columns draw ImageList[ImageIndex] in every cell (see GridEX.OnCellPainting).
        public ColumnType ColumnType { get { return columnType; } set { columnType = value; } }
        public int ImageIndex { get; set; } = -1;
        public EditType EditType
        {
            get { return editType; }
            set { editType = value; col.ReadOnly = value == EditType.NoEdit; }
        }
    }

    public class GridEXColumnCollection : Collection<GridEXColumn>
    {
        private readonly GridEX grid;

        internal GridEXColumnCollection(GridEX pGrid)
        {
            grid = pGrid;
        }

        public GridEXColumn this[string key]
        {
            get { return this.FirstOrDefault(c => c.Key == key); }
        }

        public GridEXColumn Add(string key)
        {
            return Add(key, false);
        }

        internal GridEXColumn Add(string key, bool pLink)
        {
            GridEXColumn c = new GridEXColumn(key, pLink);
            Add(c);
            return c;
        }

        protected override void InsertItem(int index, GridEXColumn item)
        {
            base.InsertItem(index, item);
            grid.Columns.Add(item.col);
        }

        protected override void ClearItems()
        {
            foreach (GridEXColumn c in this) grid.Columns.Remove(c.col);
            base.ClearItems();
        }
    }

    public class GridEXTable
    {
        internal GridEXTable(GridEX pGrid)
        {
            Columns = new GridEXColumnCollection(pGrid);
        }

        public GridEXColumnCollection Columns { get; private set; }
        // Delete() removes rows only while this is True.
        public InheritableBoolean AllowDelete { get; set; }
    }

    public class GridEXCell
    {
        private readonly DataGridViewCell cell;

        internal GridEXCell(DataGridViewCell pCell)
        {
            cell = pCell;
        }

        public object Value { get { return cell.Value; } }
    }

    public class GridEXCellCollection
    {
        private readonly DataGridViewRow row;

        internal GridEXCellCollection(DataGridViewRow pRow)
        {
            row = pRow;
        }

        public GridEXCell this[string key] { get { return new GridEXCell(row.Cells[key]); } }
    }

    public class GridEXRow
    {
        private readonly DataGridViewRow row;

        internal GridEXRow(DataGridViewRow pRow)
        {
            row = pRow;
        }

        public GridEXCellCollection Cells { get { return new GridEXCellCollection(row); } }
        // The bound item: a DataRowView when the grid shows a DataTable.
        public object DataRow { get { return row.DataBoundItem; } }
        public RowType RowType { get { return RowType.Record; } }
    }

    public class GridEXSelectedItem
    {
        private readonly DataGridViewRow row;

        internal GridEXSelectedItem(DataGridViewRow pRow)
        {
            row = pRow;
        }

        public GridEXRow GetRow()
        {
            return new GridEXRow(row);
        }
    }

    public class GridEXSelectedItemCollection : Collection<GridEXSelectedItem>
    {
    }

    public class ColumnActionEventArgs : EventArgs
    {
        public ColumnActionEventArgs(GridEXColumn pColumn)
        {
            Column = pColumn;
        }

        public GridEXColumn Column { get; private set; }
    }

    public delegate void ColumnActionEventHandler(object sender, ColumnActionEventArgs e);

    public class GridEX : DataGridView
    {
        private readonly GridEXTable rootTable;
        private readonly GridEXEditorsControlStyle editorsControlStyle = new GridEXEditorsControlStyle();
        private GridEXLayout designTimeLayout;
        private object dataSource;
        private string dataMember = "";
        private int lastRowCount;
        private IBindingList boundList;

        public GridEX()
        {
            AutoGenerateColumns = false;
            AllowUserToAddRows = false;
            AllowUserToDeleteRows = false;
            RowHeadersVisible = false;
            MultiSelect = false;
            base.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            rootTable = new GridEXTable(this);
        }

        public event ColumnActionEventHandler LinkClicked;
        public event EventHandler RowCountChanged;

        public GridEXTable RootTable { get { return rootTable; } }
        public GridEXEditorsControlStyle EditorsControlStyle { get { return editorsControlStyle; } }
        public GridEXFormatStyle HeaderFormatStyle { get { return new GridEXFormatStyle(ColumnHeadersDefaultCellStyle, false); } }
        public GridEXFormatStyle SelectedFormatStyle { get { return new GridEXFormatStyle(DefaultCellStyle, true); } }
        // A DataGridView marks the current cell with the selection colours too.
        public GridEXFormatStyle FocusCellFormatStyle { get { return new GridEXFormatStyle(DefaultCellStyle, true); } }
        public ImageList ImageList { get; set; }
        public string BuiltInTextsData { get; set; }
        /// <summary>
        /// FilterMode, RecordNavigator, HideSelection, BuiltInTextsData and VisualStyle are only
        /// stored: this stub shows no filter row and no record navigator, both of which the Janus
        /// grid draws when these ask for them.
        /// </summary>
        public FilterMode FilterMode { get; set; }
        public bool GroupByBoxVisible { get; set; }
        public HideSelection HideSelection { get; set; }
        public bool RecordNavigator { get; set; }
        public VisualStyle VisualStyle { get; set; }

        public InheritableBoolean AllowEdit
        {
            get { return ReadOnly ? InheritableBoolean.False : InheritableBoolean.True; }
            set { ReadOnly = value == InheritableBoolean.False; }
        }

        public InheritableBoolean RowHeaders
        {
            get { return RowHeadersVisible ? InheritableBoolean.True : InheritableBoolean.False; }
            set { RowHeadersVisible = value == InheritableBoolean.True; }
        }

        public bool ColumnAutoResize
        {
            get { return AutoSizeColumnsMode == DataGridViewAutoSizeColumnsMode.Fill; }
            set { AutoSizeColumnsMode = value ? DataGridViewAutoSizeColumnsMode.Fill : DataGridViewAutoSizeColumnsMode.None; }
        }

        public new SelectionMode SelectionMode
        {
            get { return MultiSelect ? SelectionMode.MultipleSelection : SelectionMode.SingleSelection; }
            set { MultiSelect = value == SelectionMode.MultipleSelection; }
        }

        public GridEXLayout DesignTimeLayout
        {
            get { return designTimeLayout; }
            set
            {
                designTimeLayout = value;
                rootTable.Columns.Clear();
                // Setting a layout clears the columns and rebuilds them from the pipe format only.
                // A Janus XML layout string yields no line with four fields here, and so no
                // columns; a width that is not an integer makes int.Parse throw.
                foreach (string line in (value.LayoutString ?? "").Split('\n'))
                {
                    string[] f = line.Trim().Split('|');
                    if (f.Length < 4) continue;
                    GridEXColumn c = rootTable.Columns.Add(f[0], f.Length > 4 && f[4] == "link");
                    c.fromLayout = true;
                    c.Caption = f[1];
                    c.Width = int.Parse(f[2]);
                    c.Visible = f[3] == "true";
                }
            }
        }

        public new object DataSource
        {
            get { return dataSource; }
            set { dataSource = value; Bind(); }
        }

        // A data member names a table of a DataSet; with any other source the grid shows the source itself.
        public new string DataMember
        {
            get { return dataMember; }
            set { dataMember = value ?? ""; Bind(); }
        }

        private void Bind()
        {
            string member = dataSource is DataSet && ((DataSet)dataSource).Tables.Contains(dataMember) ? dataMember : "";
            base.DataMember = "";
            base.DataSource = dataSource;
            base.DataMember = member;
            // Mono's grid raises no RowsAdded for bound rows, so the row count is also checked on the list's changes.
            CurrencyManager cm = dataSource == null ? null : (CurrencyManager)new BindingContext()[dataSource, member];
            if (boundList != null) boundList.ListChanged -= OnListChanged;
            boundList = cm == null ? null : cm.List as IBindingList;
            if (boundList != null) boundList.ListChanged += OnListChanged;
            if (cm == null || dataSource is DataSet && member == "") return;
            PropertyDescriptorCollection props = cm.GetItemProperties();
            if (rootTable.Columns.Count == 0)
                foreach (PropertyDescriptor p in props) rootTable.Columns.Add(p.Name);
            else
                foreach (GridEXColumn c in rootTable.Columns)
                    if (c.fromLayout && c.ColumnType != ColumnType.Link && props.Find(c.Key, false) == null) c.Visible = false;
        }

        public int RecordCount { get { return Rows.Count; } }

        // Index of the current row, -1 when there is none.
        public int Row
        {
            get { return CurrentCell == null ? -1 : CurrentCell.RowIndex; }
            set
            {
                DataGridViewColumn c = Columns.Cast<DataGridViewColumn>().FirstOrDefault(k => k.Visible);
                if (value >= 0 && value < Rows.Count && c != null) CurrentCell = Rows[value].Cells[c.Index];
            }
        }

        public GridEXColumn CurrentColumn
        {
            get { return CurrentCell == null ? null : (GridEXColumn)CurrentCell.OwningColumn.Tag; }
        }

        public GridEXSelectedItemCollection SelectedItems
        {
            get
            {
                GridEXSelectedItemCollection items = new GridEXSelectedItemCollection();
                foreach (DataGridViewRow r in Rows)
                    if (r.Selected) items.Add(new GridEXSelectedItem(r));
                return items;
            }
        }

        public GridEXRow GetRow()
        {
            // Like the Janus grid, a grid with rows always has a current row: the first one
            // until another is chosen (the DataGridView sets CurrentRow only later on a rebind).
            DataGridViewRow r = CurrentRow ?? (Rows.Count > 0 ? Rows[0] : null);
            return r == null ? null : new GridEXRow(r);
        }

        public GridEXRow GetRow(int index)
        {
            return new GridEXRow(Rows[index]);
        }

        public GridEXRow[] GetDataRows()
        {
            return Rows.Cast<DataGridViewRow>().Select(r => new GridEXRow(r)).ToArray();
        }

        // Value of a column in the current row; null when there is no current row or no such column.
        public object GetValue(string key)
        {
            return CurrentRow == null || !Columns.Contains(key) ? null : CurrentRow.Cells[key].Value;
        }

        // Removes the selected rows from the bound table, if RootTable.AllowDelete is True.
        public void Delete()
        {
            if (rootTable.AllowDelete != InheritableBoolean.True) return;
            foreach (DataRow r in SelectedItems.Select(i => ((DataRowView)i.GetRow().DataRow).Row).ToList())
                r.Delete();
        }

        // Commits a pending edit to the bound data.
        public void UpdateData()
        {
            EndEdit();
            if (dataSource != null) BindingContext[dataSource, base.DataMember].EndCurrentEdit();
        }

        public void CollapseGroups()
        {
        }

        public void ExpandGroups()
        {
        }

        private void OnListChanged(object sender, ListChangedEventArgs e)
        {
            CheckRowCount();
        }

        private void CheckRowCount()
        {
            if (Rows.Count == lastRowCount) return;
            lastRowCount = Rows.Count;
            if (RowCountChanged != null) RowCountChanged(this, EventArgs.Empty);
        }

        protected override void OnRowsAdded(DataGridViewRowsAddedEventArgs e)
        {
            base.OnRowsAdded(e);
            CheckRowCount();
        }

        protected override void OnRowsRemoved(DataGridViewRowsRemovedEventArgs e)
        {
            base.OnRowsRemoved(e);
            CheckRowCount();
        }

        protected override void OnDataSourceChanged(EventArgs e)
        {
            base.OnDataSourceChanged(e);
            CheckRowCount();
        }

        protected override void OnDataBindingComplete(DataGridViewBindingCompleteEventArgs e)
        {
            base.OnDataBindingComplete(e);
            CheckRowCount();
        }

        // Link columns and image cells act as links.
        protected override void OnCellClick(DataGridViewCellEventArgs e)
        {
            base.OnCellClick(e);
            if (e.RowIndex < 0 || e.ColumnIndex < 0) return;
            GridEXColumn c = (GridEXColumn)Columns[e.ColumnIndex].Tag;
            if (c != null && c.ColumnType != ColumnType.Text && LinkClicked != null) LinkClicked(this, new ColumnActionEventArgs(c));
        }

        protected override void OnCellFormatting(DataGridViewCellFormattingEventArgs e)
        {
            base.OnCellFormatting(e);
            GridEXColumn c = e.ColumnIndex < 0 ? null : (GridEXColumn)Columns[e.ColumnIndex].Tag;
            if (c != null && c.ColumnType == ColumnType.Link && (e.Value == null || e.Value == DBNull.Value)) e.Value = c.Caption;
        }

        protected override void OnCellPainting(DataGridViewCellPaintingEventArgs e)
        {
            base.OnCellPainting(e);
            GridEXColumn c = e.RowIndex < 0 || e.ColumnIndex < 0 ? null : (GridEXColumn)Columns[e.ColumnIndex].Tag;
            // Janus picks each cell's image from the column's value list by the cell's value. Here
            // the cell's value plays no part, and nothing is drawn when ImageIndex falls outside
            // the ImageList.
            if (c == null || c.ColumnType != ColumnType.ImageComboBox || ImageList == null || c.ImageIndex < 0 || c.ImageIndex >= ImageList.Images.Count) return;
            Image img = ImageList.Images[c.ImageIndex];
            e.PaintBackground(e.CellBounds, (e.State & DataGridViewElementStates.Selected) != 0);
            e.Graphics.DrawImage(img, e.CellBounds.X + (e.CellBounds.Width - img.Width) / 2, e.CellBounds.Y + (e.CellBounds.Height - img.Height) / 2, img.Width, img.Height);
            e.Handled = true;
        }
    }
}
