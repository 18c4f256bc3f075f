/*
 * Orders FenceItemData items by their Type value when sorting. Two items whose Type is null
 * compare as equal. An item whose Type is null sorts before one whose Type is set. When both are
 * set, Type.CompareTo decides.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Fences
{
    class ItemTypeComparer : IComparer<FenceItemData>
    {
        #region IComparer<FenceItemData> Members

        public int Compare(FenceItemData obj1, FenceItemData obj2)
        {
            int ret = 1;

            if (obj1 != null && obj2 == null)
            {
                ret = 0;
            }
            else if (obj1 == null && obj2 != null)
            {
                ret = 0;
            }
            else if (obj1 != null && obj2 != null)
            {
                if (obj1.Type == null && obj2.Type == null)
                    return 0;
                else if (obj1.Type != null && obj2.Type == null)
                    return 1;
                else if (obj1.Type == null && obj2.Type != null)
                    return -1;

                // Both Types are non-null by the time this line runs, so CompareTo is never called
                // on a null.
                ret = obj1.Type.CompareTo(obj2.Type);
            }

            return ret;
        }
        #endregion
    }
}
