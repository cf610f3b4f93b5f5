/*
 * Exception type that carries only a message, through ApplicationException.
 */
using System;

namespace ObriRa.DALNOLOR.Simpati.Driver.C3K
{
    class CommandException : ApplicationException
    {
        public CommandException(string message)
            : base(message)
        {
        }
    }
}
