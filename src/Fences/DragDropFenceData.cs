/*
 * Holds a dragged FenceForm and its source; the drop target calls NotifyDragDropCompleted to
 * record the destination and raise DragDropCompleted.
 */
using System;

namespace Fences
{
    public class DragDropFenceData
    {
        public event EventHandler DragDropCompleted;

        public object DropedTo { get; set; }

        public object DraggedFrom { get; private set; }

        public FenceForm Fence { get; private set; }

        public DragDropFenceData(object draggedFrom, FenceForm fd)
        {
            this.DraggedFrom = draggedFrom;
            this.Fence = fd;
        }

        public void NotifyDragDropCompleted(object dropedTo)
        {
            // Set before raising the event so handlers can read the destination from the sender.
            this.DropedTo = dropedTo;
            if (this.DragDropCompleted != null)
            {
                this.DragDropCompleted(this, EventArgs.Empty);
            }
        }

    }
}
