/*
 * Wraps another exception instead of chaining to the base, so the wrapped error is read through
 * `exception` and not through `InnerException`.
 */
using System;

namespace MELVITIA.Neton
{
    public class NetonException : Exception
    {
        private Exception _ex;

        public NetonException(string info)
        {
            _ex = new Exception(info);
        }

        public NetonException(Exception ex)
        {
            _ex = ex;
        }

        public NetonException(string msg, Exception ex)
        {
            _ex = new Exception(msg, ex);
        }

        public Exception exception
        {
            get { return _ex; }
        }
    }
}
