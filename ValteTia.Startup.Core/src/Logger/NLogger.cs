/*
 * Adapts NLog to the client's ILogger interface by building an NLog configuration in code when an
 * instance is constructed. The configuration has one file target in the application base directory
 * and a rule sending Info and above to it. Each interface method forwards to the single logger
 * named "client.core" that the constructor fetches last.
 */
using System;
using Lemon.Core.Client.Logger;
using NLog;
using NLog.Config;
using NLog.Targets;
using ILogger = Lemon.Core.Client.Logger.ILogger;

namespace ValteTia.Startup.Core.Logger
{
    public class NLogger : ILogger
    {
        NLog.Logger _logger;
        public NLogger()
        {
            var config = new LoggingConfiguration();
            var target = new FileTarget() ;
            config.AddTarget("main", target);
            // The hour is read once, when the constructor runs, so an instance created during hour
            // 14 writes to a name ending in 14.log for as long as it lives.
            target.FileName = "${basedir}" + DateTime.Now.ToString("yyyyMMddHH")+ ".log";
            target.Layout = "${date:format=yyyy-MM-dd HH\\:mm\\:ss} ${logger} ${message}";
            LogManager.Configuration = config;
            var rule = new LoggingRule("*", LogLevel.Info, target);
            config.LoggingRules.Add(rule);
            _logger = LogManager.GetLogger("client.core");
        }
        public void Debug(string message)
        {
            _logger.Error(message);
        }

        public void Error(Exception exception)
        {
            _logger.Error(exception);
        }

        public void Error(string message, Exception exception)
        {
            _logger.Error(exception, message);
        }

        public void Info(string message)
        {
            _logger.Info(message);
        }

        public void Warnning(string message)
        {
            _logger.Warn(message);
        }
    }
}
