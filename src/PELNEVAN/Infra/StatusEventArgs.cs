/*
 * Event data holding one status text, set once at construction.
 */
using System;

namespace PELNEVAN.Infra
{
    public class StatusEventArgs : EventArgs
    {
        public string Text { get; private set; }

        public StatusEventArgs(string text)
        {
            this.Text = text;
        }
    }
}
