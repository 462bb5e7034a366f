/*
 * Exception raised with or without a message; it adds no fields of its own.
 */
using System;

namespace Intel.Cst.Ipc
{
    internal class NoConnectionException : System.Exception
    {
        public NoConnectionException() { }

        public NoConnectionException(string message)
            : base(message)
        {
        }
    }
}
