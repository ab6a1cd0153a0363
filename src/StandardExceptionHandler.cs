using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Resources;
using System.Reflection;
using System.Security;

using Sage.Data.CRE;
using Sage.Data.CRE.Transactional;
using Sage.Windows.Forms.CRE.Shared;

namespace Sage.Windows.Forms.CRE.Shared
{
    /// <summary>
    /// Shows expected exceptions to the user in a message box. It writes every exception to the
    /// trace output and logs unhandled ones to the event log.
    /// </summary>
    public class StandardExceptionHandler
    {
        #region Private Variables

        private Exception _handledException;
        private string _caption;
        private ResourceManager _resources;

        #endregion // Private Variables

        #region Constructors and Destructor

        public StandardExceptionHandler()
        {
            _caption = StringTable.GetString("DefaultMessageCaption");
        }

        public StandardExceptionHandler(string caption)
        {
            _caption = caption;
        }

        #endregion // Constructors and Destructor

        #region Public Methods

        /// <summary>
        /// Handles exceptions.  Returns true on handled excpetion, false
        /// for unhandled or fatal errors.  Can be called within nested catch
        /// block to handle exception.
        /// </summary>
        public bool HandleException(Exception ex)
        {
            bool bHandled = false;

            // Any exception thrown while handling is swallowed. If it happens after the report,
            // the method still returns false.
            try
            {
                bHandled = InternalHandleException(ex);

                bHandled = DebugOut(ex, bHandled);
            }
                // Nothing can be done about an error that sneaks out of the 
                // exception handler.  So don't allow any exceptions out.
            catch
            {
            }
            return bHandled;
        }

        #endregion // Public Methods

        #region Private/Protected Methods

        /// <summary>
        /// Hanldes the exception, recursivley handling any inner exceptions
        /// if required.
        /// </summary>
        private bool InternalHandleException(Exception ex)
        {
            bool bHandled = false;

            // Out-of-memory errors are never reported, even when they wrap an inner exception.
            if (!ExceptionIsFatal(ex))
            {
                if (CanHandleException(ex))
                {
                    ReportException(ex);
                    bHandled = true;
                    _handledException = ex;
                }
                else if (ex.InnerException != null)
                {
                    // Walks the inner chain and reports only the first exception it can handle.
                    // _handledException therefore holds that inner exception, not the outer one.
                    bHandled = InternalHandleException(ex.InnerException);
                }
            }

            return bHandled;
        }

        private void ReportException(Exception ex)
        {
            string sMessage = ex.Message;

            if (ex is Sage.Data.CRE.Transactional.TSMarshalDataException)
            {
                Sage.Data.CRE.Transactional.TSMarshalDataException tsmex =
                    (Sage.Data.CRE.Transactional.TSMarshalDataException)ex;

                string sOperation = tsmex.GetOperation();

                // Only report EDC data marshalling if the operation is supplied.
                if (sOperation != null && sOperation.Length > 0)
                {
                    string sContext = tsmex.GetContext();

                    if (sContext != null && sContext.Length > 0)
                    {
                        sMessage = string.Format(
                            StringTable.GetString("TSMarshalDataExceptionWithContextMessage"),
                            sOperation, sContext, tsmex.Message);
                    }
                    else
                    {
                        sMessage = string.Format(
                            StringTable.GetString("TSMarshalDataExceptionWithoutContextMessage"),
                            sOperation, tsmex.Message);
                    }
                }
            }

            System.Windows.Forms.MessageBox.Show
                (sMessage, _caption, System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
        }

        private static bool CanHandleException(Exception ex)
        {
            bool bCanHandle = false;

            if (ex is Sage.Data.CRE.Transactional.TSMarshalDataException)
            {
                Sage.Data.CRE.Transactional.TSMarshalDataException datex =
                    (Sage.Data.CRE.Transactional.TSMarshalDataException)ex;

                if (datex != null)
                {
                    // There are many potential errors in retreiving transactional
                    // data.  Most of these are expected exceptional cases and are
                    // reported in a clean fashion.  Conditions that can be expected
                    // to be avoided as normal business activities are logged to the
                    // windows event log.
                    switch (datex.GetErrorCode())
                    {
                        // List of conditions that are expected normal business activity:
                        case tsErrorCodes.tsCannotLock:
                        case tsErrorCodes.tsTransactionDeadlock:
                            bCanHandle = true;
                            break;

                        // List of conditions that are avoidable errors.  These conditions
                        // indicate defensive programming (to be handled by the developer
                        // not checking for these conditions) or they are relatively impossible
                        // to hit and, are thus, unavoidable and require a maintenance update
                        // to remove.
                        default:
                            break;
                    }

                }

            }
            else if (ex is DataException ||
                ex is ConstraintException ||
                ex is SecurityException)
            {
                // Don't log Data, Constraint or Security exceptions to the
                // event log.  They are assumed to be normal business expectations.
                bCanHandle = true;
            }

            return bCanHandle;
        }

        private static bool ExceptionIsFatal(Exception ex)
        {
            return ex is OutOfMemoryException;
        }

        /// <summary>
        /// Helper method used to dump exception data to the debug console.
        /// </summary>
        private bool DebugOut(Exception ex, bool bHandled)
        {
            StringWriter sw = new StringWriter();

            // Write heading:
            if (!bHandled)
            {
                sw.WriteLine(string.Format(StringTable.GetString("DebugOutUnhandledException"),
                    this.GetType().Name));
            }
            else
            {
                sw.WriteLine(string.Format(StringTable.GetString("DebugOutHandledException"),
                    this.GetType().Name));
            }
            sw.WriteLine();

            // Write exception message details:
            Stack stackTrace = new Stack();
            Exception exTemp = ex;
            string sTabExpand = "";

            while (exTemp != null)
            {
                sw.WriteLine(string.Format(StringTable.GetString("DebugOutExceptionDetails"),
                    sTabExpand, exTemp.GetType().Name, exTemp.Message));

                if (exTemp.StackTrace != null && exTemp.StackTrace.Length > 0)
                {
                    stackTrace.Push(exTemp.StackTrace);
                }

                exTemp = exTemp.InnerException;
                // Only the first inner level gets the prefix. Deeper levels reuse the same indent.
                if (sTabExpand == string.Empty)
                    sTabExpand = StringTable.GetString("DebugOutInnerExceptionPrefix");
            }
            sw.WriteLine();

            // Write stack trace:
            sw.WriteLine("Stack Trace:");
            while (stackTrace.Count > 0)
            {
                sw.WriteLine(stackTrace.Pop().ToString());
            }

            // Display current stack trace details:
            StackTrace threadTrace = new StackTrace(true);
            sw.WriteLine();
            sw.WriteLine(StringTable.GetString("DebugOutExceptionStackDetailsHeader"));
            sw.WriteLine(threadTrace.ToString());

            // Push the debug output to the console:
            Trace.Write(sw.ToString());

            // Only log exceptions that cannot be handled...
            if (!bHandled)
            {
                Sage.Diagnostics.EventLogger.LogException(ex);
            }

            return bHandled;
        }

        #endregion // Private/Protected Methods

        #region Protected Properties

        private ResourceManager StringTable
        {
            get
            {
                if (_resources == null)
                {
                    // The resources are read from the executing assembly by their embedded base
                    // name.
                    _resources = new ResourceManager("Sage.Windows.Forms.CRE.Shared.StandardExceptionHandlerMessages",
                        Assembly.GetExecutingAssembly());
                }
                return _resources;
            }
        }


        public Exception Exception
        {
            get { return _handledException; }
        }

        #endregion // Protected Properties
    }
}
