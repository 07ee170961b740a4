/*
 * Custom exception with the standard three constructors and no extra members, so callers can catch
 * this case by its type.
 */
using System;

namespace TontinardApp.Utils
{
    [Serializable]
    public class NoCashflowGroupException : Exception
    {
        public NoCashflowGroupException() { }
        public NoCashflowGroupException(string message)
           : base(message) { }
        public NoCashflowGroupException(string message, Exception inner)
           : base(message, inner) { }
    }
}
