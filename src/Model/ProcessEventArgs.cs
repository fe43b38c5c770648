/*
 * EventArgs subclass carrying one message string, set by the constructor and changeable afterwards
 * through the public setter.
 */
using System;

namespace MAMP.Model
{
    public class ProcessEventArgs : EventArgs
    {
        private string _message;
        public string message
        {
            get
            {
                return _message;
            }
        set
            {
                _message = value;
            }
        }

        public ProcessEventArgs(string msg)
        {
            this.message = msg;
        }
    }
}
