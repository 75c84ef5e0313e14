/*
 * Event data carrying one text message, fixed at construction.
 */
using System;

namespace JallaNix
{
    public class CustomEventArgs : EventArgs
    {
        public CustomEventArgs(string message)
        {
            Message = message;
        }

        public string Message { get; private set; }
    }
}
