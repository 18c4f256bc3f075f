using System.Windows.Forms;

namespace Fences.Forms
{
    /// <summary>
    /// The label editor. A layered window shows no child controls, so the text box lives in a
    /// borderless window of its own laid over the label. Only one is open at a time: Enter sets
    /// the text, Escape or Close drops the edit.
    /// </summary>
    public static class EditTextBox
    {
        private static Form host = null;
        private static TextBox textBox = null;
        private static TextEditbleData editData = null;

        public static void Show(TextEditbleData data)
        {
            Close();
            editData = data;

            textBox = new TextBox();
            textBox.Dock = DockStyle.Fill;
            textBox.TextAlign = HorizontalAlignment.Center;
            textBox.Text = data.Editble.Text;
            textBox.KeyDown += new KeyEventHandler(textBox_KeyDown);

            host = new Form();
            host.FormBorderStyle = FormBorderStyle.None;
            host.ShowInTaskbar = false;
            host.StartPosition = FormStartPosition.Manual;
            host.TopMost = true;
            host.Bounds = data.Rectangle;
            host.Controls.Add(textBox);
            host.Show();
            host.Activate();
            textBox.SelectAll();
            textBox.Focus();
        }

        /// <summary>
        /// Drops the edit in progress, if any; the text stays as it was.
        /// </summary>
        public static void Close()
        {
            if (host != null)
            {
                Form closing = host;
                host = null;
                textBox = null;
                editData = null;
                closing.Close();
                closing.Dispose();
            }
        }

        private static void textBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                e.SuppressKeyPress = true;
                TextEditbleData data = editData;
                string text = textBox.Text;
                Close();
                data.Editble.Text = text;
            }
            else if (e.KeyCode == Keys.Escape)
            {
                e.SuppressKeyPress = true;
                Close();
            }
        }
    }
}
