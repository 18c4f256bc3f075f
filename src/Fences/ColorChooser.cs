using System;
using System.Drawing;
using System.Windows.Forms;

namespace Fences
{
    /// <summary>
    /// Colour dialog with one slider per channel, alpha included. ColorChanged is raised while the
    /// user moves a slider, so the caller can preview the colour live; on Cancel the caller puts
    /// its own colour back.
    /// </summary>
    public class ColorChooser : Form
    {
        #region Events

        public event ColorChangeEventHandler ColorChanged;

        #endregion

        #region Constructors

        public ColorChooser()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Setting the colour moves the sliders but raises no ColorChanged.
        /// </summary>
        public Color Color
        {
            get { return color; }
            set
            {
                color = value;
                trackAlpha.Value = value.A;
                trackRed.Value = value.R;
                trackGreen.Value = value.G;
                trackBlue.Value = value.B;
                panelPreview.Invalidate();
            }
        }
        private Color color = Color.Empty;

        #endregion

        #region Methods

        /// <summary>
        /// The user's choice: the colour is taken and reported through ColorChanged.
        /// </summary>
        internal void PickColor(Color c)
        {
            Color = c;
            if (ColorChanged != null)
            {
                ColorChanged(this, c);
            }
        }

        private void track_Scroll(object sender, EventArgs e)
        {
            PickColor(Color.FromArgb(trackAlpha.Value, trackRed.Value, trackGreen.Value, trackBlue.Value));
        }

        /// <summary>
        /// The texture shows through a partly transparent colour, as in HeaderSettingsForm.
        /// </summary>
        private void panelPreview_Paint(object sender, PaintEventArgs e)
        {
            using (Bitmap background = Properties.Resources.Transparent_Background)
            using (TextureBrush brush = new TextureBrush(background))
            {
                e.Graphics.FillRectangle(brush, panelPreview.ClientRectangle);
            }
            using (SolidBrush brush = new SolidBrush(color))
            {
                e.Graphics.FillRectangle(brush, panelPreview.ClientRectangle);
            }
        }

        #endregion

        #region Windows Form Designer generated code

        private Label labelAlpha;
        private Label labelRed;
        private Label labelGreen;
        private Label labelBlue;
        private TrackBar trackAlpha;
        private TrackBar trackRed;
        private TrackBar trackGreen;
        private TrackBar trackBlue;
        private Panel panelPreview;
        private Button buttonOK;
        private Button buttonCancel;

        private void InitializeComponent()
        {
            this.labelAlpha = new Label();
            this.labelRed = new Label();
            this.labelGreen = new Label();
            this.labelBlue = new Label();
            this.trackAlpha = new TrackBar();
            this.trackRed = new TrackBar();
            this.trackGreen = new TrackBar();
            this.trackBlue = new TrackBar();
            this.panelPreview = new Panel();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();
            // 
            // labels and sliders, one row per channel
            // 
            Label[] labels = new Label[] { this.labelAlpha, this.labelRed, this.labelGreen, this.labelBlue };
            TrackBar[] tracks = new TrackBar[] { this.trackAlpha, this.trackRed, this.trackGreen, this.trackBlue };
            string[] names = new string[] { "Alpha:", "Red:", "Green:", "Blue:" };
            for (int i = 0; i < tracks.Length; i++)
            {
                labels[i].AutoSize = true;
                labels[i].Location = new Point(12, 20 + i * 45);
                labels[i].Text = names[i];
                tracks[i].Location = new Point(60, 12 + i * 45);
                tracks[i].Maximum = 255;
                tracks[i].Size = new Size(200, 45);
                tracks[i].TickFrequency = 16;
                tracks[i].TabIndex = i;
                tracks[i].Scroll += new EventHandler(this.track_Scroll);
                this.Controls.Add(labels[i]);
                this.Controls.Add(tracks[i]);
            }
            // 
            // panelPreview
            // 
            this.panelPreview.BorderStyle = BorderStyle.FixedSingle;
            this.panelPreview.Location = new Point(272, 12);
            this.panelPreview.Size = new Size(70, 170);
            this.panelPreview.Paint += new PaintEventHandler(this.panelPreview_Paint);
            // 
            // buttonOK
            // 
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new Point(186, 196);
            this.buttonOK.Size = new Size(75, 23);
            this.buttonOK.TabIndex = 4;
            this.buttonOK.Text = "OK";
            // 
            // buttonCancel
            // 
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new Point(267, 196);
            this.buttonCancel.Size = new Size(75, 23);
            this.buttonCancel.TabIndex = 5;
            this.buttonCancel.Text = "Cancel";
            // 
            // ColorChooser
            // 
            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new Size(354, 231);
            this.Controls.Add(this.panelPreview);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.buttonCancel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ColorChooser";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Choose a color";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion
    }
}
