/*
 * Base class that forwards log messages to a delegate given at construction. A null delegate makes
 * logging do nothing, and any exception the delegate throws is swallowed, so logging never fails
 * its caller.
 */
using System;

namespace WalkMateNumber
{
    public class LoggedClass
    {
        #region Поля

        private LogDelegate _log;

        #endregion
        
        
        #region Методы

        public void Log(string message, Exception e = null)
        {
            try
            {
                if (_log != null) _log(message, e);
            }
            catch { }
        }

        
        #endregion

        
        #region Конструкторы

        public LoggedClass(LogDelegate l) { _log = l; }

        #endregion
    }
}
