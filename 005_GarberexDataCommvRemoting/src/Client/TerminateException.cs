/*
 * Defines an exception subclass whose only constructor passes its message to the base Exception.
 */
using System;

namespace Garberex.DataComm.vRemoting.Client
{
    public class TerminateException : Exception
    {
        public TerminateException(string message) : base(message) { }
    }
}
