/*
 * Sorts FenceItemData items by activation count, highest first, because the comparison is
 * reversed. A null item or FenceItem counts as zero, so counts 5, 0 and 2 sort as 5, 2, 0.
 */
using System;
using System.Collections.Generic;

namespace Fences
{
    class ItemUsageComparer: IComparer<FenceItemData>
    {
        #region IComparer<FenceItemData> Members

        public int Compare(FenceItemData obj1, FenceItemData obj2)
        {
            int value1 = 0;
            int value2 = 0;

            if (obj1 != null && obj1.FenceItem != null)
                value1 = obj1.FenceItem.ActivationCount;
            if (obj2 != null && obj2.FenceItem != null)
                value2 = obj2.FenceItem.ActivationCount;

            return value2.CompareTo(value1);            
        }
        #endregion
    }
}
