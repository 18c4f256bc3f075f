using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Windows.Forms;
using Fences.Objects;

namespace Fences
{
    /// <summary>
    /// The window of one fence: its title and its items, three to a row under the header. Items
    /// are selected, renamed, opened, deleted and dragged to other fences here, and the fence
    /// itself is nested in another by dropping it there by its title.
    /// </summary>
    public class FenceForm : TransparentForm
    {
        /// <summary>
        /// Three items and their margins fit the 284 px form with room for the scroll bar.
        /// </summary>
        public const int ItemWidth = 70;
        public const int ItemHeight = 70;
        public const int ItemsLeftMargin = 10;
        public const int ItemsTopMargin = 10;
        public const int ItemsPerRow = 3;

        /// <summary>
        /// Raised with the selected item as sender when Delete is pressed; the item leaves the
        /// fence only if a handler sets Allow.
        /// </summary>
        public event EventHandler<DeleteItemEventArgs> DeleteItem;

        private Fence fence = null;
        private List<FenceItemData> items = new List<FenceItemData>();
        private FenceItemData dragItem = null;
        private Point dragStartPoint = Point.Empty;
        private DragDropFenceData fenceDragData = null;
        private FenceForm dropTarget = null;

        public FenceForm(Fence fence)
        {
            this.fence = fence;
            this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
            this.StartPosition = FormStartPosition.Manual;
            this.AllowDrop = true;
            this.Text = fence.Title;
            this.BackColor = Common.Fence.FenceDefaultBackColor;
            this.ForeColor = Common.Fence.FenceDefaultForeColor;
            if (Common.Fence.FenceCornerRadius.HasValue)
            {
                this.CornerRadius = Common.Fence.FenceCornerRadius.Value;
            }
            this.FadeSpeed = Common.Fence.FadeSpeed;
            this.AutoHideWhenNotActive = Common.Fence.AutoHide;
            this.ShowCloseButton = fence.ParentFence != null;
            ApplyFenceBounds();

            this.LocationChangedCompleted += new LocationChangeEventHandler(FenceForm_LocationChangedCompleted);
            this.SizeChangedCompleted += new SizeChangeEventHandler(FenceForm_SizeChangedCompleted);
            Common.Fence.ArrangeTypeChanged += new EventHandler(Fences_ArrangeTypeChanged);
            LoadItems();
        }

        public Fence Fence
        {
            get { return fence; }
        }

        /// <summary>
        /// Fences are kept where they stand with page 0 shown; the selected page shifts them left
        /// by whole screen widths.
        /// </summary>
        internal static int PageOffset
        {
            get { return Common.Fence.SelectedPage * Screen.PrimaryScreen.Bounds.Width; }
        }

        internal void ApplyFenceBounds()
        {
            Point location = fence.Location;
            this.Location = new Point(location.X - PageOffset, location.Y);
            if (fence.Size != Size.Empty)
            {
                this.Size = fence.Size;
            }
        }

        #region Items

        /// <summary>
        /// Builds the shown items from the fence again: hidden items only when the fence shows
        /// them, in the order of the arrange type.
        /// </summary>
        internal void LoadItems()
        {
            items.Clear();
            foreach (FenceItem item in fence.Items)
            {
                if (item.Visible || fence.ShowHidden)
                {
                    FenceItemData data = new FenceItemData(item);
                    data.TextChanged += new EventHandler(item_TextChanged);
                    items.Add(data);
                }
            }
            SortItems();
        }

        private void SortItems()
        {
            switch (Common.Fence.DefaultArrangeType)
            {
                case ArrangeType.Name:
                    items.Sort(new ItemNameComparer());
                    break;
                case ArrangeType.Usage:
                    items.Sort(new ItemUsageComparer());
                    break;
                default:
                    items.Sort(new ItemTypeComparer());
                    break;
            }
            ArrangeItems();
            PaintWindow();
        }

        /// <summary>
        /// Lays the items out in content coordinates, row by row under the header; painting and
        /// hit tests shift them by the scroll value. What lies below the form is the scroll bar's
        /// InvisibleHeight.
        /// </summary>
        private void ArrangeItems()
        {
            for (int i = 0; i < items.Count; i++)
            {
                items[i].Rectangle = new Rectangle(
                    ItemsLeftMargin + (i % ItemsPerRow) * (ItemWidth + ItemsLeftMargin),
                    HeaderHeight + ItemsTopMargin + (i / ItemsPerRow) * (ItemHeight + ItemsTopMargin),
                    ItemWidth, ItemHeight);
            }
            int rows = (items.Count + ItemsPerRow - 1) / ItemsPerRow;
            int contentBottom = HeaderHeight + ItemsTopMargin + rows * (ItemHeight + ItemsTopMargin);
            vScroll.InvisibleHeight = Math.Max(0, contentBottom - ClientSize.Height);
            vScroll.Value = Math.Min(vScroll.Value, vScroll.InvisibleHeight);
        }

        /// <summary>
        /// The item under a point of the body, in client coordinates, or null.
        /// </summary>
        private FenceItemData GetItemAt(Point location)
        {
            if (!GraphicsUtils.IsPointIn(location, bodyRect)) return null;
            Point p = new Point(location.X, location.Y + vScroll.Value);
            return items.Find(delegate (FenceItemData item) { return item.IsPointIn(p); });
        }

        /// <summary>
        /// The item joins the fence, is followed by the file sync and is saved.
        /// </summary>
        internal void AddItem(FenceItem item)
        {
            fence.AddItem(item);
            FileSystsemSync.Instance.AddFenceItem(item);
            LoadItems();
            Common.SaveSettings();
        }

        internal void RemoveItem(FenceItem item)
        {
            fence.RemoveItem(item);
            FileSystsemSync.Instance.RemoveFenceItem(item);
            LoadItems();
            Common.SaveSettings();
        }

        /// <summary>
        /// A click on an item selects it. A click on the label of an item that was already
        /// selected asks for the label editor, which opens unless a double-click follows.
        /// </summary>
        private void ClickItem(FenceItemData clicked, Point location)
        {
            foreach (FenceItemData item in items)
            {
                if (item != clicked && item.Selected) item.Selected = false;
            }
            dragItem = clicked;
            dragStartPoint = location;
            if (clicked != null)
            {
                clicked.Selected = true;
                Rectangle textRect = clicked.TextRectangle;
                textRect.Offset(0, -vScroll.Value);
                if (clicked.CanEditText && GraphicsUtils.IsPointIn(location, textRect))
                {
                    ShowTextRequest(new TextEditbleData(clicked, RectangleToScreen(textRect)));
                }
            }
            PaintWindow();
        }

        /// <summary>
        /// Opens the item's file, folder or URL, or shows its nested fence, and counts the use.
        /// A failure is logged.
        /// </summary>
        internal void OpenItem(FenceItemData data)
        {
            FenceItem item = data.FenceItem;
            try
            {
                if (item.Type == FenceItemType.Fence)
                {
                    if (item.FenceRef == null) return;
                    if (!item.FenceRef.Visible)
                    {
                        item.FenceRef.Visible = true;
                        Point location = DesktopOrganizer.GetFenceFreeLocation(item.FenceRef, false);
                        item.FenceRef.SetLocation(new Point(location.X + PageOffset, location.Y), Screen.PrimaryScreen.WorkingArea);
                    }
                    Program.ShowFence(item.FenceRef);
                }
                else
                {
                    Process.Start(item.Path);
                }
                item.ActivationCount++;
                Common.SaveSettings();
            }
            catch (Exception ex)
            {
                Common.AddToErrorLog(ex);
            }
        }

        private void DeleteSelectedItem()
        {
            FenceItemData selected = items.Find(delegate (FenceItemData item) { return item.Selected; });
            if (selected == null) return;
            DeleteItemEventArgs args = new DeleteItemEventArgs();
            if (DeleteItem != null)
            {
                DeleteItem(selected, args);
            }
            if (args.Allow)
            {
                RemoveItem(selected.FenceItem);
            }
        }

        private void item_TextChanged(object sender, EventArgs e)
        {
            Common.SaveSettings();
            SortItems();
        }

        private void Fences_ArrangeTypeChanged(object sender, EventArgs e)
        {
            SortItems();
        }

        #endregion

        #region Drag and drop

        private void StartItemDrag(FenceItemData data)
        {
            DragDropFileData dragData = new DragDropFileData(this, data);
            dragData.DragDropCompleted += new EventHandler(fileData_DragDropCompleted);
            DataObject dataObject = new DataObject();
            dataObject.SetData(typeof(DragDropFileData), dragData);
            if (data.IsFileOrDirectory())
            {
                dataObject.SetData(DataFormats.FileDrop, new string[] { data.FenceItem.Path });
            }
            DoDragDrop(dataObject, DragDropEffects.Move | DragDropEffects.Copy);
        }

        /// <summary>
        /// An item dropped on another fence leaves this one.
        /// </summary>
        private void fileData_DragDropCompleted(object sender, EventArgs e)
        {
            DragDropFileData data = (DragDropFileData)sender;
            if (data.DropedTo != this)
            {
                RemoveItem(data.FileData.FenceItem);
            }
        }

        /// <summary>
        /// An item of another fence moves here; files dropped from elsewhere become items.
        /// </summary>
        internal void DropData(IDataObject data)
        {
            DragDropFileData fileData = data.GetData(typeof(DragDropFileData)) as DragDropFileData;
            if (fileData != null)
            {
                if (fileData.DraggedFrom != this)
                {
                    // The source lets go of the item first, so the file sync keeps following it.
                    fileData.NotifyDragDropCompleted(this);
                    AddItem(fileData.FileData.FenceItem);
                }
                return;
            }
            string[] paths = data.GetData(DataFormats.FileDrop) as string[];
            if (paths != null)
            {
                foreach (string path in paths)
                {
                    AddItem(new FenceItem()
                    {
                        Path = path,
                        Type = Directory.Exists(path) ? FenceItemType.Directory : FenceItemType.File
                    });
                }
            }
        }

        /// <summary>
        /// The first fence window, other than this one, shown at a screen point.
        /// </summary>
        private FenceForm FindDropTarget(Point screenPoint)
        {
            foreach (FenceForm form in Program.FenceForms)
            {
                if (form != this && form.Visible && form.GetActualRectangle().Contains(screenPoint))
                {
                    return form;
                }
            }
            return null;
        }

        /// <summary>
        /// Nests the dragged fence here: this fence gets an item keyed by its Guid.
        /// </summary>
        internal void DropFence(DragDropFenceData data)
        {
            AddItem(new FenceItem() { Type = FenceItemType.Fence, Path = data.Fence.Fence.Guid.ToString() });
            data.NotifyDragDropCompleted(this);
        }

        private void fenceData_DragDropCompleted(object sender, EventArgs e)
        {
            FenceForm target = (FenceForm)((DragDropFenceData)sender).DropedTo;
            fence.ParentFence = target.Fence.Guid;
            fence.Visible = false;
            this.ShowCloseButton = true;
            Hide();
            Common.SaveSettings();
        }

        #endregion

        #region Overrides

        protected override void OnPaintContect(Graphics g)
        {
            GraphicsState state = g.Save();
            g.TranslateTransform(0, -vScroll.Value);
            foreach (FenceItemData item in items)
            {
                item.Paint(g, Font, ForeColor, Focused, ShouldFade, currentFadeLevel);
            }
            g.Restore(state);
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            // The base constructor resizes the form before this one has its fence.
            if (fence != null) ArrangeItems();
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            CancelShowTextRequest();
            base.OnMouseDown(e);
            if (e.Button == MouseButtons.Left && mouseOverType == MouseOverType.None
                && !GraphicsUtils.IsPointIn(e.Location, vScroll.Rectangle))
            {
                ClickItem(GetItemAt(e.Location), e.Location);
            }
        }

        /// <summary>
        /// Hovering highlights the item under the mouse and shows its full label as a tip.
        /// </summary>
        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.Button == MouseButtons.None)
            {
                SetHighlight(GetItemAt(e.Location), e.Location);
            }
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            SetHighlight(null, Point.Empty);
        }

        private void SetHighlight(FenceItemData hovered, Point location)
        {
            bool changed = false;
            foreach (FenceItemData item in items)
            {
                if (item.Highlight != (item == hovered))
                {
                    item.Highlight = item == hovered;
                    changed = true;
                }
            }
            if (changed)
            {
                if (hovered != null) ShowToolTip(new Point(location.X, location.Y + 20), hovered.Text);
                PaintWindow();
            }
        }

        /// <summary>
        /// Dragging from an item, past the system's drag size, drags the item instead of scrolling.
        /// </summary>
        protected override void OnDragScroll(int yDelta)
        {
            if (dragItem == null)
            {
                base.OnDragScroll(yDelta);
                return;
            }
            Point p = PointToClient(Control.MousePosition);
            if (Math.Abs(p.X - dragStartPoint.X) > SystemInformation.DragSize.Width
                || Math.Abs(p.Y - dragStartPoint.Y) > SystemInformation.DragSize.Height)
            {
                FenceItemData data = dragItem;
                dragItem = null;
                StartItemDrag(data);
            }
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            FenceItemData item = GetItemAt(e.Location);
            if (e.Button == MouseButtons.Left && item != null)
            {
                CancelShowTextRequest();
                OpenItem(item);
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (e.KeyCode == Keys.Delete)
            {
                DeleteSelectedItem();
            }
        }

        protected override void OnShowText(TextEditbleData data)
        {
            base.OnShowText(data);
            Forms.EditTextBox.Show(data);
        }

        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            base.OnDragEnter(drgevent);
            DragDropFileData fileData = drgevent.Data.GetData(typeof(DragDropFileData)) as DragDropFileData;
            if (fileData != null)
            {
                drgevent.Effect = fileData.DraggedFrom != this ? DragDropEffects.Move : DragDropEffects.None;
            }
            else
            {
                drgevent.Effect = drgevent.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            }
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            base.OnDragDrop(drgevent);
            DropData(drgevent.Data);
        }

        protected override void OnTitleMouseDown(MouseEventArgs e)
        {
            base.OnTitleMouseDown(e);
            dragItem = null;
            fenceDragData = new DragDropFenceData(this, this);
            fenceDragData.DragDropCompleted += new EventHandler(fenceData_DragDropCompleted);
        }

        /// <summary>
        /// While the fence is dragged by its title, another fence under the mouse shows the drop
        /// icon.
        /// </summary>
        protected override void OnLocationChanging()
        {
            base.OnLocationChanging();
            dropTarget = FindDropTarget(Control.MousePosition);
            CanBeDropped = dropTarget != null;
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            if (CanBeDropped && dropTarget != null && fenceDragData != null)
            {
                dropTarget.DropFence(fenceDragData);
            }
            fenceDragData = null;
            dropTarget = null;
            dragItem = null;
            base.OnMouseUp(e);
        }

        /// <summary>
        /// A nested fence closed by its close button is hidden again until it is opened from
        /// its parent.
        /// </summary>
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            base.OnFormClosed(e);
            Common.Fence.ArrangeTypeChanged -= new EventHandler(Fences_ArrangeTypeChanged);
            Program.FenceForms.Remove(this);
            if (!Common.CLOSE_ALLOWED && fence.ParentFence != null)
            {
                fence.Visible = false;
                Common.SaveSettings();
            }
        }

        #endregion

        /// <summary>
        /// A resize reports the location too; one that left it in place saves nothing.
        /// </summary>
        private void FenceForm_LocationChangedCompleted(object sender, Point location, Rectangle screen)
        {
            Point pageLocation = new Point(location.X + PageOffset, location.Y);
            if (pageLocation == fence.Location) return;
            fence.SetLocation(pageLocation, screen);
            Common.SaveSettings();
        }

        /// <summary>
        /// The sizes a collapse passes through are not kept.
        /// </summary>
        private void FenceForm_SizeChangedCompleted(object sender, Size size, Rectangle screen)
        {
            if (Collapsed || size == fence.Size) return;
            fence.SetSize(size, screen);
            Common.SaveSettings();
        }
    }
}
