// Stand-in for the data-services host framework: its logging, handed on to NLog.
using System;
using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Milerel.Logging
{
    /// <summary>
    /// A class's logger; every call goes to the NLog logger of the same name.
    /// </summary>
    public class Logger
    {
        private readonly NLog.Logger _logger;

        internal Logger(NLog.Logger logger)
        {
            _logger = logger;
        }

        public void Trace(string message) { _logger.Trace(message); }
        public void Trace(string message, params object[] args) { _logger.Trace(message, args); }
        public void Debug(string message) { _logger.Debug(message); }
        public void Debug(string message, params object[] args) { _logger.Debug(message, args); }
        public void Info(string message) { _logger.Info(message); }
        public void Error(string message, Exception exception) { _logger.Error(exception, message); }
        public void ErrorException(string message, Exception exception) { _logger.Error(exception, message); }
        public void WarnException(string message, Exception exception) { _logger.Warn(exception, message); }
    }

    public static class LogManager
    {
        /// <summary>
        /// The logger named after the class whose code calls this.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Logger GetCurrentClassLogger()
        {
            return new Logger(NLog.LogManager.GetLogger(new StackFrame(1).GetMethod().DeclaringType.FullName));
        }
    }
}
