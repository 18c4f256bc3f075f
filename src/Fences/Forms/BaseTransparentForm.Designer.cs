using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Fences.Forms
{
 public partial class BaseTransparentForm : Form
 {
  private IContainer components = null;

  #region Windows Form Designer generated code

  private void InitializeComponent()
  {
   this.SuspendLayout();
   // 
   // BaseTransparentForm
   // 
   this.AutoScaleDimensions = new SizeF(6F, 13F);
   this.AutoScaleMode = AutoScaleMode.Font;
   this.ClientSize = new Size(284, 261);
   this.FormBorderStyle = FormBorderStyle.None;
   this.Name = "BaseTransparentForm";
   this.ShowIcon = false;
   this.ShowInTaskbar = false;
   this.StartPosition = FormStartPosition.CenterScreen;
   this.Text = "BaseTransparentForm";
   this.Load += new EventHandler(this.BaseTransparentForm_Load);
   this.ResumeLayout(false);
  }

  #endregion
 }
}
