// Stand-ins for the transactional data layer's error type and for the system event log (which this
// machine does not have: an entry goes to the trace output as an error).
using System;
using System.Diagnostics;

namespace Sage.Data.CRE.Transactional
{
    public enum tsErrorCodes
    {
        tsGeneralError,
        tsCannotLock,
        tsTransactionDeadlock
    }

    public class TSMarshalDataException : Exception
    {
        private readonly string _operation;
        private readonly string _context;
        private readonly tsErrorCodes _errorCode;

        public TSMarshalDataException(string message, string operation, string context, tsErrorCodes errorCode)
            : base(message)
        {
            _operation = operation;
            _context = context;
            _errorCode = errorCode;
        }

        public string GetOperation()
        {
            return _operation;
        }

        public string GetContext()
        {
            return _context;
        }

        public tsErrorCodes GetErrorCode()
        {
            return _errorCode;
        }
    }
}

namespace Sage.Diagnostics
{
    public class EventLogger
    {
        public static void LogException(Exception ex)
        {
            Trace.TraceError(ex.ToString());
        }
    }
}
