/*
 * Orders fence items by their Text using the current culture's string comparison, and treats a
 * null item or a null Text as an empty string.
 */
namespace Fences
{
    using System.Collections.Generic;

    internal class ItemNameComparer : IComparer<FenceItemData>
    {
        #region IComparer<FenceItemData> Members

        /// <summary>
        /// Compares the items by their text.
        /// </summary>
        /// <param name="obj1">The first item.</param>
        /// <param name="obj2">The second item.</param>
        public int Compare(FenceItemData obj1, FenceItemData obj2)
        {
            // For example, a null item against an item with Text "a" compares "" with "a", which
            // gives a negative result, so the null item sorts first; two null items compare equal.
            string s1 = (obj1 != null && obj1.Text != null) ? obj1.Text : string.Empty;
            string s2 = (obj2 != null && obj2.Text != null) ? obj2.Text : string.Empty;

            int result = 1;

            if (s1 != null && s2 == null)
            {
                result = 0;
            }
            else if (s1 == null && s2 != null)
            {
                result = 0;
            }
            else if (s1 != null && s2 != null)
            {
                result = s1.CompareTo(s2);
            }

            return result;
        }

        #endregion
    }
}
