/*
 * Lets the user enter an IPv4 address in four numeric boxes separated by dot labels. Value returns
 * the dotted string only when all four boxes are valid, otherwise an empty string. Setting it
 * parses and range-checks each part against its box's limits, and clears every box if any part is
 * rejected. Text is mapped to Value, and typing '.' in a box moves focus to the next box.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

namespace AutoProxy
{
    public class IPAddressControl : UserControl
    {
        private IntTextBox txtA;
        private TableLayoutPanel tableLayoutPanel1;
        private Label label1;
        private IntTextBox txtB;
        private IntTextBox txtC;
        private IntTextBox txtD;
        private Label label2;
        private Label label3;
        private System.ComponentModel.IContainer components = null;

        public IPAddressControl()
        {
            InitializeComponent();
        }

        public string Value
        {
            get
            {
                if (txtA.IsValid() && txtB.IsValid() && txtC.IsValid() && txtD.IsValid())
                    return String.Format("{0}.{1}.{2}.{3}", txtA.Value, txtB.Value, txtC.Value, txtD.Value);
                else
                    return "";
            }
            set
            {
                bool valid = false;
                if (value != null && value.Length > 0)
                {
                    string[] vaules = value.Split(new string[] { "." }, StringSplitOptions.RemoveEmptyEntries);
                    if (vaules.Length == 4)
                    {
                        try
                        {
                            int octet = Convert.ToInt32(vaules[0]);
                            if (octet >= txtA.MinimumValue && octet <= txtA.MaximumValue)
                                txtA.Text = octet.ToString();
                            else
                                throw new ApplicationException();


                            octet = Convert.ToInt32(vaules[1]);
                            if (octet >= txtB.MinimumValue && octet <= txtB.MaximumValue)
                                txtB.Text = octet.ToString();
                            else
                                throw new ApplicationException();

                            octet = Convert.ToInt32(vaules[2]);
                            if (octet >= txtC.MinimumValue && octet <= txtC.MaximumValue)
                                txtC.Text = octet.ToString();
                            else
                                throw new ApplicationException();


                            octet = Convert.ToInt32(vaules[3]);
                            if (octet >= txtD.MinimumValue && octet <= txtD.MaximumValue)
                                txtD.Text = octet.ToString();
                            else
                                throw new ApplicationException();

                            valid = true;

                        }
                        catch (Exception) { }
                    }
                }

                // A failure after the first boxes were already written still clears all four, so
                // no partial address is left behind.
                if (!valid)
                    ResetValues();
            }
        }

        /// <summary>
        /// Routes Text through Value, so designer or data binding use of Text gets the same
        /// validation.
        /// </summary>
        public override string Text
        {
            get
            {
                return Value;
            }
            set
            {
                Value = value;
            }
        }

        private void ResetValues()
        {
            txtD.Text = txtC.Text = txtB.Text = txtA.Text = "";
        }

        public override string ToString()
        {
            return base.ToString();
        }

        /// <summary>
        /// Shared KeyPress handler for all four boxes. On '.', focus moves forward through tab
        /// stops, including nested controls, without wrapping, so from the last box it goes to the
        /// next control after this one.
        /// </summary>
        private void txtD_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (sender is IntTextBox)
            {
                IntTextBox txt = sender as IntTextBox;
                if (e.KeyChar == '.')
                {
                    SelectNextControl(txt, true, true, true, false);
                    Application.DoEvents();//Ya que no se por que pasa pero no posiciona el cursor bien
                }
            }
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.txtA = new System.Windows.Forms.IntTextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtB = new System.Windows.Forms.IntTextBox();
            this.txtC = new System.Windows.Forms.IntTextBox();
            this.txtD = new System.Windows.Forms.IntTextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.AutoSize = true;
            this.tableLayoutPanel1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.tableLayoutPanel1.ColumnCount = 7;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle());
            this.tableLayoutPanel1.Controls.Add(this.txtA, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtB, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtC, 4, 0);
            this.tableLayoutPanel1.Controls.Add(this.txtD, 6, 0);
            this.tableLayoutPanel1.Controls.Add(this.label2, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.label3, 5, 0);
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Margin = new System.Windows.Forms.Padding(0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel1.Size = new System.Drawing.Size(146, 20);
            this.tableLayoutPanel1.TabIndex = 1;
            // 
            // txtA
            // 
            this.txtA.AllowNegative = false;
            this.txtA.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.txtA.Location = new System.Drawing.Point(0, 0);
            this.txtA.Margin = new System.Windows.Forms.Padding(0);
            this.txtA.MaximumValue = 255;
            this.txtA.MaxLength = 3;
            this.txtA.MinimumValue = 1;
            this.txtA.Name = "txtA";
            this.txtA.Size = new System.Drawing.Size(29, 20);
            this.txtA.TabIndex = 0;
            this.txtA.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtD_KeyPress);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(29, 3);
            this.label1.Margin = new System.Windows.Forms.Padding(0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(10, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = ".";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // txtB
            // 
            this.txtB.AllowNegative = false;
            this.txtB.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.txtB.Location = new System.Drawing.Point(39, 0);
            this.txtB.Margin = new System.Windows.Forms.Padding(0);
            this.txtB.MaximumValue = 255;
            this.txtB.MaxLength = 3;
            this.txtB.MinimumValue = 0;
            this.txtB.Name = "txtB";
            this.txtB.Size = new System.Drawing.Size(29, 20);
            this.txtB.TabIndex = 0;
            this.txtB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtD_KeyPress);
            // 
            // txtC
            // 
            this.txtC.AllowNegative = false;
            this.txtC.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.txtC.Location = new System.Drawing.Point(78, 0);
            this.txtC.Margin = new System.Windows.Forms.Padding(0);
            this.txtC.MaximumValue = 255;
            this.txtC.MaxLength = 3;
            this.txtC.MinimumValue = 0;
            this.txtC.Name = "txtC";
            this.txtC.Size = new System.Drawing.Size(29, 20);
            this.txtC.TabIndex = 0;
            this.txtC.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtD_KeyPress);
            // 
            // txtD
            // 
            this.txtD.AllowNegative = false;
            this.txtD.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.txtD.Location = new System.Drawing.Point(117, 0);
            this.txtD.Margin = new System.Windows.Forms.Padding(0);
            this.txtD.MaximumValue = 255;
            this.txtD.MaxLength = 3;
            this.txtD.MinimumValue = 0;
            this.txtD.Name = "txtD";
            this.txtD.Size = new System.Drawing.Size(29, 20);
            this.txtD.TabIndex = 0;
            this.txtD.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtD_KeyPress);
            // 
            // label2
            // 
            this.label2.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(68, 3);
            this.label2.Margin = new System.Windows.Forms.Padding(0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(10, 13);
            this.label2.TabIndex = 1;
            this.label2.Text = ".";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // label3
            // 
            this.label3.Anchor = System.Windows.Forms.AnchorStyles.Left;
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(107, 3);
            this.label3.Margin = new System.Windows.Forms.Padding(0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(10, 13);
            this.label3.TabIndex = 1;
            this.label3.Text = ".";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // IPAddressControl
            // 
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "IPAddressControl";
            this.Size = new System.Drawing.Size(146, 20);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
