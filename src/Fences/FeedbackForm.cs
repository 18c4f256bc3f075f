using System.Drawing;
using System.Windows.Forms;

namespace Fences
{
    /// <summary>
    /// Asks the user for a rank from 1 to 5, a comment and an e-mail address. OK sends them,
    /// Cancel puts the question off.
    /// </summary>
    public class FeedbackForm : InputForm
    {
        public FeedbackForm()
        {
            InitializeComponent();
        }

        public float Rank
        {
            get { return (float)numericRank.Value; }
        }

        public string Comment
        {
            get { return textComment.Text; }
        }

        public string EmailAddress
        {
            get { return textEmail.Text; }
        }

        #region Windows Form Designer generated code

        private Label labelRank;
        private NumericUpDown numericRank;
        private Label labelComment;
        private TextBox textComment;
        private Label labelEmail;
        private TextBox textEmail;

        private void InitializeComponent()
        {
            this.labelRank = new Label();
            this.numericRank = new NumericUpDown();
            this.labelComment = new Label();
            this.textComment = new TextBox();
            this.labelEmail = new Label();
            this.textEmail = new TextBox();
            ((System.ComponentModel.ISupportInitialize)(this.numericRank)).BeginInit();
            this.SuspendLayout();
            // 
            // labelRank
            // 
            this.labelRank.AutoSize = true;
            this.labelRank.Location = new Point(24, 70);
            this.labelRank.Text = "Rank (1-5):";
            // 
            // numericRank
            // 
            this.numericRank.Location = new Point(110, 68);
            this.numericRank.Maximum = 5;
            this.numericRank.Minimum = 1;
            this.numericRank.Size = new Size(50, 20);
            this.numericRank.TabIndex = 3;
            this.numericRank.Value = 5;
            // 
            // labelComment
            // 
            this.labelComment.AutoSize = true;
            this.labelComment.Location = new Point(24, 98);
            this.labelComment.Text = "Comment:";
            // 
            // textComment
            // 
            this.textComment.Location = new Point(110, 95);
            this.textComment.Multiline = true;
            this.textComment.Size = new Size(200, 50);
            this.textComment.TabIndex = 4;
            // 
            // labelEmail
            // 
            this.labelEmail.AutoSize = true;
            this.labelEmail.Location = new Point(24, 158);
            this.labelEmail.Text = "E-mail:";
            // 
            // textEmail
            // 
            this.textEmail.Location = new Point(110, 155);
            this.textEmail.Size = new Size(200, 20);
            this.textEmail.TabIndex = 5;
            // 
            // FeedbackForm
            // 
            this.Controls.Add(this.labelRank);
            this.Controls.Add(this.numericRank);
            this.Controls.Add(this.labelComment);
            this.Controls.Add(this.textComment);
            this.Controls.Add(this.labelEmail);
            this.Controls.Add(this.textEmail);
            this.Header = "How do you like PELNEVAN-fences?";
            this.Name = "FeedbackForm";
            ((System.ComponentModel.ISupportInitialize)(this.numericRank)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
