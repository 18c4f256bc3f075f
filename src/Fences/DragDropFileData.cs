/*
 * Holds a dragged FenceItemData and its source; the drop target calls NotifyDragDropCompleted to
 * record where it landed and raise DragDropCompleted.
 */
using System;

namespace Fences
{
    public class DragDropFileData
    {
        public event EventHandler DragDropCompleted;

        public object DropedTo { get; set; }

        public object DraggedFrom { get; private set; }

        public FenceItemData FileData { get; private set; }

        public DragDropFileData(object draggedFrom, FenceItemData fd)
        {
            this.DraggedFrom = draggedFrom;
            this.FileData = fd;
        }

        public void NotifyDragDropCompleted(object dropedTo)
        {
            this.DropedTo = dropedTo;
            // With no subscribers the call only records DropedTo and raises nothing.
            if (this.DragDropCompleted != null)
            {
                this.DragDropCompleted(this, EventArgs.Empty);
            }
        }

    }
}
