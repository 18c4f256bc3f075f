/*
 * Built entirely by InitializeComponent: a read-only scrolling text box above two buttons whose
 * DialogResult values close the form when it is shown modally.
 */
using System.Drawing;
using System.Windows.Forms;

namespace PELNEVAN
{
    /// <summary>
    /// The licence agreement: Accept closes it with OK, Decline or closing it with anything else.
    /// The licence text is missing, so it shows one placeholder line.
    /// </summary>
    public class EULAForm : Form
    {
        public EULAForm()
        {
            InitializeComponent();
        }

        #region Windows Form Designer generated code

        private TextBox textLicense;
        private Button buttonAccept;
        private Button buttonDecline;

        private void InitializeComponent()
        {
            this.textLicense = new TextBox();
            this.buttonAccept = new Button();
            this.buttonDecline = new Button();
            this.SuspendLayout();
            // 
            // textLicense
            // 
            this.textLicense.Location = new Point(12, 12);
            this.textLicense.Multiline = true;
            this.textLicense.Name = "textLicense";
            this.textLicense.ReadOnly = true;
            this.textLicense.ScrollBars = ScrollBars.Vertical;
            this.textLicense.Size = new Size(460, 300);
            this.textLicense.TabStop = false;
            this.textLicense.Text = "[End User License Agreement text]";
            // 
            // buttonAccept
            // 
            this.buttonAccept.DialogResult = DialogResult.OK;
            this.buttonAccept.Location = new Point(316, 326);
            this.buttonAccept.Name = "buttonAccept";
            this.buttonAccept.Size = new Size(75, 23);
            this.buttonAccept.TabIndex = 0;
            this.buttonAccept.Text = "Accept";
            // 
            // buttonDecline
            // 
            this.buttonDecline.DialogResult = DialogResult.Cancel;
            this.buttonDecline.Location = new Point(397, 326);
            this.buttonDecline.Name = "buttonDecline";
            this.buttonDecline.Size = new Size(75, 23);
            this.buttonDecline.TabIndex = 1;
            this.buttonDecline.Text = "Decline";
            // 
            // EULAForm
            // 
            this.CancelButton = this.buttonDecline;
            this.ClientSize = new Size(484, 361);
            this.Controls.Add(this.textLicense);
            this.Controls.Add(this.buttonAccept);
            this.Controls.Add(this.buttonDecline);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "EULAForm";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "PELNEVAN-fences - License Agreement";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
