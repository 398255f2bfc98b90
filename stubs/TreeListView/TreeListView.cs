// Stand-in for the Lyquidity TreeListView control (Lyquidity.Controls.ExtendedListViews), a
// third-party Windows Forms control that no registry serves. Written from what UploadFiles calls:
// a tree of nodes drawn as rows under column headers, each node indented by its level, its sub
// items in the columns after the name. Every change to a node, a sub item or a node list repaints
// the control by itself.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;

namespace Lyquidity.Controls.ExtendedListViews
{
    public enum ColumnScaleStyle { Normal }

    public class ToggleColumnHeader
    {
        public bool Hovered { get; set; }
        public Image Image { get; set; }
        public int Index { get; set; }
        public bool Pressed { get; set; }
        public ColumnScaleStyle ScaleStyle { get; set; }
        public bool Selected { get; set; }
        public string Text { get; set; }
        public HorizontalAlignment TextAlign { get; set; }
        public bool Visible { get; set; } = true;
        public int Width { get; set; } = 90;
    }

    public class TreeListSubItem
    {
        private string text;
        internal TreeListNode Owner;

        public string Text
        {
            get { return text; }
            set { text = value; if (Owner != null) Owner.Changed(); }
        }
    }

    public class TreeListSubItemCollection : Collection<TreeListSubItem>
    {
        private readonly TreeListNode owner;

        internal TreeListSubItemCollection(TreeListNode owner) { this.owner = owner; }

        public void Add(string text)
        {
            Add(new TreeListSubItem { Text = text });
        }

        protected override void InsertItem(int index, TreeListSubItem item)
        {
            item.Owner = owner;
            base.InsertItem(index, item);
            owner.Changed();
        }
    }

    public class TreeListNodeCollection : Collection<TreeListNode>
    {
        internal TreeListNode OwnerNode;
        internal TreeListView OwnerView;

        protected override void InsertItem(int index, TreeListNode item)
        {
            item.Parent = this;
            base.InsertItem(index, item);
            Changed();
        }

        protected override void SetItem(int index, TreeListNode item)
        {
            item.Parent = this;
            base.SetItem(index, item);
            Changed();
        }

        protected override void RemoveItem(int index)
        {
            this[index].Parent = null;
            base.RemoveItem(index);
            Changed();
        }

        protected override void ClearItems()
        {
            foreach (TreeListNode node in this)
                node.Parent = null;
            base.ClearItems();
            Changed();
        }

        internal TreeListView View
        {
            get { return OwnerView ?? (OwnerNode == null ? null : OwnerNode.View); }
        }

        internal void Changed()
        {
            TreeListView view = View;
            if (view != null)
                view.Invalidate();
        }
    }

    public class TreeListNode
    {
        private string text;
        internal TreeListNodeCollection Parent;

        public TreeListNode()
        {
            SubItems = new TreeListSubItemCollection(this);
            Nodes = new TreeListNodeCollection { OwnerNode = this };
        }

        public string Text
        {
            get { return text; }
            set { text = value; Changed(); }
        }

        public object Tag { get; set; }
        public TreeListSubItemCollection SubItems { get; private set; }
        public TreeListNodeCollection Nodes { get; private set; }

        public int Index
        {
            get { return Parent == null ? -1 : Parent.IndexOf(this); }
        }

        public TreeListNode FirstChild()
        {
            return Nodes.Count > 0 ? Nodes[0] : null;
        }

        public TreeListNode NextSibling()
        {
            int index = Index;
            return index >= 0 && index + 1 < Parent.Count ? Parent[index + 1] : null;
        }

        internal TreeListView View
        {
            get { return Parent == null ? null : Parent.View; }
        }

        internal void Changed()
        {
            TreeListView view = View;
            if (view != null)
                view.Invalidate();
        }
    }

    public class TreeListView : Control
    {
        private const int Indent = 16;

        public TreeListView()
        {
            Columns = new List<ToggleColumnHeader>();
            Nodes = new TreeListNodeCollection { OwnerView = this };
            ItemHeight = 20;
            GridLineColor = Color.WhiteSmoke;
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
        }

        public List<ToggleColumnHeader> Columns { get; private set; }
        public TreeListNodeCollection Nodes { get; private set; }
        public Color ColumnSortColor { get; set; }
        public Color ColumnTrackColor { get; set; }
        public Color GridLineColor { get; set; }
        public bool GridLines { get; set; }
        public ContextMenuStrip HeaderMenu { get; set; }
        public int ItemHeight { get; set; }
        public ContextMenuStrip ItemMenu { get; set; }
        public bool LabelEdit { get; set; }
        public Color RowSelectColor { get; set; }
        public Color RowTrackColor { get; set; }
        public bool ShowLines { get; set; }
        public bool ShowRootLines { get; set; }
        public ImageList SmallImageList { get; set; }
        public ImageList StateImageList { get; set; }

        protected override void OnPaint(PaintEventArgs e)
        {
            Graphics g = e.Graphics;
            g.Clear(BackColor);
            int x = 0;
            foreach (ToggleColumnHeader column in Columns)
            {
                Rectangle cell = new Rectangle(x, 0, column.Width, ItemHeight);
                g.FillRectangle(SystemBrushes.Control, cell);
                g.DrawRectangle(SystemPens.ControlDark, cell);
                TextRenderer.DrawText(g, column.Text, Font, cell, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                x += column.Width;
            }
            int y = ItemHeight;
            DrawNodes(g, Nodes, 0, ref y);
        }

        private void DrawNodes(Graphics g, TreeListNodeCollection nodes, int level, ref int y)
        {
            foreach (TreeListNode node in nodes)
            {
                int x = 0;
                for (int i = 0; i < Columns.Count; i++)
                {
                    int offset = i == 0 ? level * Indent : 0;
                    string text = i == 0 ? node.Text : (i - 1 < node.SubItems.Count ? node.SubItems[i - 1].Text : "");
                    Rectangle cell = new Rectangle(x + offset, y, Columns[i].Width - offset, ItemHeight);
                    TextRenderer.DrawText(g, text, Font, cell, ForeColor, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis);
                    if (GridLines)
                        using (Pen pen = new Pen(GridLineColor))
                            g.DrawRectangle(pen, x, y, Columns[i].Width, ItemHeight);
                    x += Columns[i].Width;
                }
                y += ItemHeight;
                DrawNodes(g, node.Nodes, level + 1, ref y);
            }
        }
    }
}
