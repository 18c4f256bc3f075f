using System;
using System.Collections.ObjectModel;

namespace PELNEVAN.Infra.Controls
{
    /// <summary>
    /// The tab pages of one RibbonTabControl. Every change is reported to the control, which
    /// places, selects and removes the pages accordingly.
    /// </summary>
    public class RibbonTabItemCollection : Collection<RibbonTabItem>
    {
        private RibbonTabControl owner;

        internal event ItemEventHandler<RibbonTabItem> ItemAdded;
        internal event ItemEventHandler<RibbonTabItem> ItemRemoving;
        internal event ItemEventHandler<RibbonTabItem> ItemRemoved;
        internal event EventHandler ItemsCleared;

        internal RibbonTabItemCollection(RibbonTabControl owner)
        {
            this.owner = owner;
        }

        protected override void InsertItem(int index, RibbonTabItem item)
        {
            base.InsertItem(index, item);
            if (ItemAdded != null)
            {
                ItemAdded(owner, item);
            }
        }

        /// <summary>
        /// ItemRemoving runs while the page is still in the collection, ItemRemoved once it is
        /// gone.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            RibbonTabItem item = this[index];
            if (ItemRemoving != null)
            {
                ItemRemoving(owner, item);
            }
            base.RemoveItem(index);
            if (ItemRemoved != null)
            {
                ItemRemoved(owner, item);
            }
        }

        /// <summary>
        /// Each page is reported removed, so the control lets go of it, then the clearing itself.
        /// </summary>
        protected override void ClearItems()
        {
            RibbonTabItem[] removed = new RibbonTabItem[Count];
            CopyTo(removed, 0);
            base.ClearItems();
            foreach (RibbonTabItem item in removed)
            {
                if (ItemRemoved != null)
                {
                    ItemRemoved(owner, item);
                }
            }
            if (ItemsCleared != null)
            {
                ItemsCleared(owner, EventArgs.Empty);
            }
        }
    }
}
