using System;
using System.Drawing;
using System.Windows.Forms;
using AutoProxy;
using PELNEVAN.Infra.Controls;

namespace RibbonExample
{
    /// <summary>
    /// A RibbonTabControl with two tabs; the second holds an IPAddressControl, and its button
    /// shows the address typed there.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();

            RibbonTabItem general = new RibbonTabItem() { Text = "General" };
            general.Controls.Add(new Label() { Text = "The first tab's page.", AutoSize = true, Location = new Point(10, 10) });

            RibbonTabItem network = new RibbonTabItem() { Text = "Network" };
            IPAddressControl address = new IPAddressControl() { Location = new Point(10, 10) };
            Label value = new Label() { AutoSize = true, Location = new Point(10, 45), Text = "Value:" };
            Button show = new Button() { Text = "Show value", Location = new Point(180, 8), AutoSize = true };
            show.Click += delegate { value.Text = "Value: " + address.Value; };
            network.Controls.AddRange(new Control[] { address, show, value });

            RibbonTabControl tabs = new RibbonTabControl() { Dock = DockStyle.Fill };
            tabs.Items.Add(general);
            tabs.Items.Add(network);
            tabs.SelectedTab = general;

            Form form = new Form() { Text = "RibbonTabControl example", ClientSize = new Size(400, 200) };
            form.Controls.Add(tabs);
            Application.Run(form);
        }
    }
}
