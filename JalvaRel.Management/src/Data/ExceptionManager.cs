using System;
using System.Diagnostics;

namespace JalvaRel.Data
{
    public static class ExceptionManager
    {
        /// <summary>
        /// Reports an error that was caught and not handed on to the caller.
        /// </summary>
        public static void ProcessMessage(Exception exception)
        {
            Trace.TraceError(exception.ToString());
        }
    }
}
