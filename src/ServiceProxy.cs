/*
 * Wraps an entity service, built lazily from the given connection info, and passes each call
 * straight through, routing any exception to a standard exception handler that uses the caption.
 * Each public call first clears the handled-exception state, so HandledException and Exception
 * describe only the most recent call. An exception the handler accepts is swallowed, and
 * ExecuteAndReturn then returns null. Any other exception is rethrown as a new Exception with the
 * same message and the original as its inner exception.
 */
using System;
using System.Collections;
using Sage.Business.AOF;
using Sage.Data.AOF;
using Sage.AOF;

namespace Sage.Windows.Forms.CRE.Shared
{
    public class ServiceProxy : IService
    {
        private IConnectionInfo _connectionInfo;
        private EntityService _entityService;
        private StandardExceptionHandler _exceptionHandler;
        private bool _bHandledException;
        private Exception _handledException;
        private string _strCaption;

        /// <summary>
        /// The caption defaults to "Error" and becomes the title of any message box the exception
        /// handler shows.
        /// </summary>
        public ServiceProxy(IConnectionInfo connectionInfo)
        {
            _connectionInfo = connectionInfo;
            _strCaption = "Error";
        }

        public ServiceProxy(IConnectionInfo connectionInfo, string caption)
        {
            _connectionInfo = connectionInfo;
            _strCaption = caption;
        }

        #region IService Members

        public void Execute(string command, System.Collections.Hashtable inputParameters)
        {
            PrepareForServiceCall();
            try
            {
                EntityService.Execute(command, inputParameters);
            }
            catch (Exception ex)
            {
                // False covers an OutOfMemoryException and any exception, including its inner
                // chain, that the handler does not accept.
                if (!(HandleException(ex)))
                {
                    throw new Exception(ex.Message, ex);
                }
            }

        }

        public void Execute(string command)
        {
            PrepareForServiceCall();
            try
            {
                EntityService.Execute(command);
            }
            catch (Exception ex)
            {
                if (!(HandleException(ex)))
                {
                    throw new Exception(ex.Message, ex);
                }
            }
        }

        public Hashtable ExecuteAndReturn(string command, Hashtable inputParameters, string[] outputParameters)
        {
            PrepareForServiceCall();
            Hashtable hash = null;
            try
            {
                hash = EntityService.ExecuteAndReturn(command, inputParameters, outputParameters);

            }
            catch (Exception ex)
            {
                if (!(HandleException(ex)))
                {
                    throw new Exception(ex.Message, ex);
                }
            }
            // Hash stays null after a handled exception, so a null result with HandledException
            // true marks a failure the user has already seen.
            return hash;
        }

        public Hashtable ExecuteAndReturn(string command, string[] outputParameters)
        {
            PrepareForServiceCall();
            Hashtable hash = null;
            try
            {
                hash = EntityService.ExecuteAndReturn(command, outputParameters);

            }
            catch (Exception ex)
            {
                if (!(HandleException(ex)))
                    throw new Exception(ex.Message, ex);
            }
            return hash;
        }

        #endregion 

        #region Private Members

        private void PrepareForServiceCall()
        {
            // Reset before every call so an exception handled by an earlier call is not reported
            // again.
            _bHandledException = false;
            _handledException = null;
        }

        private bool HandleException(Exception ex)
        {
            // The handler may show a message box, and Exception can be an inner exception of ex
            // rather than ex itself.
            _bHandledException = this.StandardExceptionHandler.HandleException(ex);
            if (_bHandledException)
            {
                _handledException = this.StandardExceptionHandler.Exception;
            }

            return _bHandledException;
        }

        #endregion Private Members

        #region Private Properties

        private EntityService EntityService
        {
            get
            {
                if (_entityService == null)
                {
                    // Created on first use and reused for every later call, all with the same
                    // connection info.
                    _entityService = new EntityService(_connectionInfo);
                }

                return _entityService;
            }
        }

        private StandardExceptionHandler StandardExceptionHandler
        {
            get
            {
                if (_exceptionHandler == null)
                {
                    _exceptionHandler = new StandardExceptionHandler(_strCaption);
                }
                return _exceptionHandler;
            }
        }

        #endregion

		/// <summary>
		/// Meaningful only after a call, and reflects just the most recent Execute or
		/// ExecuteAndReturn.
		/// </summary>
		public bool HandledException
		{
            get { return _bHandledException; }
		}

		public Exception Exception
		{
            get { return _handledException; }
		}
	}
}
