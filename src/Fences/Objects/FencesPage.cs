/*
 * Holds one Point for a page, stored in a private field and exposed through the Loaction property
 * with a plain get and set.
 */
using System.Drawing;

namespace Fences.Objects
{
    public class FencesPage
    {
        #region Properties

        private Point location;
        public Point Loaction
        {
            set
            {
                this.location = value;
            }
            get
            {
                return (this.location);
            }
        }

        #endregion
    }
}
