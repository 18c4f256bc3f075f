using System.Windows.Forms.Design;

namespace PELNEVAN.Infra.Controls
{
    /// <summary>
    /// Lets the designer drop controls onto the tab pages of a RibbonTabControl.
    /// </summary>
    internal class TabControlDesigner : ParentControlDesigner
    {
    }
}
