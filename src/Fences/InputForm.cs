using System.ComponentModel;
using System.Windows.Forms;

namespace Fences
{
    /// <summary>
    /// Base of the program's small dialogs: a header line on top, the dialog's own controls below
    /// it, and OK and Cancel.
    /// </summary>
    public partial class InputForm : Form
    {
        public InputForm()
        {
            InitializeComponent();
        }

        [DefaultValue("")]
        public string Header
        {
            get { return labelHeader.Text; }
            set { labelHeader.Text = value; }
        }
    }
}
