/*
 * Event payload holding a single host output text, fixed at construction.
 */
using System;

namespace LorreTro.PSAdapter.PsHost
{
    public class WriteHostEventArgs : EventArgs
    {
        public string Text { get; }

        public WriteHostEventArgs(string text)
        {
            Text = text;
        }
    }
}
