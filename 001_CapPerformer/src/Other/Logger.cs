/*
 * Wraps an NLog logger named after a given type and exposes Debug, Info, Error and Fatal calls.
 * Each call has an optional exception. Every method forwards straight to NLog, which decides where
 * and whether the message is written.
 */
using System;
using NLog;

namespace CapPerformer.Other
{
    public class Logger
    {
        private readonly NLog.Logger _logger;

        public Logger(Type type)
        {
            // Type.ToString yields the namespace-qualified name, such as
            // CapPerformer.Other.Logger, so NLog rules can match by namespace.
            _logger = LogManager.GetLogger(type.ToString());
        }

        public void Debug(string message)
        {
            _logger.Debug(message);
        }

        public void Debug(string message, Exception exception)
        {
            // NLog takes the exception before the message, so the argument order is swapped here.
            _logger.Debug(exception, message);
        }

        public void Error(string message)
        {
            _logger.Error(message);
        }

        public void Error(string message, Exception exception)
        {
            _logger.Error(exception, message);
        }

        public void Fatal(string message)
        {
            _logger.Fatal(message);
        }

        public void Fatal(string message, Exception exception)
        {
            _logger.Fatal(exception, message);
        }

        public void Info(string message)
        {
            _logger.Info(message);
        }

        public void Info(string message, Exception exception)
        {
            _logger.Info(exception, message);
        }
    }
}
