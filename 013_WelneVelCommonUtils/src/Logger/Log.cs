using System;
using System.Diagnostics;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace WelneVel.CommonUtils.Logger
{
    /// <summary>
    /// Shorthand for logging through the default channel.
    /// </summary>
    public sealed class Log : Log<Default> { }

    /// <summary>
    /// Static logger per channel type, each in its own log4net repository.
    /// </summary>
    public class Log<TChannel> where TChannel : Channel, new()
    {
        private static readonly ILog logger;

        public static string FileName { get; }

        static Log()
        {
            var channel = new TChannel();
            var repository = LoggerManager.CreateRepository(Guid.NewGuid().ToString());
            BasicConfigurator.Configure(repository);
            logger = LogManager.GetLogger(repository.Name, channel);
            if (repository is Hierarchy && ((Hierarchy)repository).GetLogger(channel) is log4net.Repository.Hierarchy.Logger l_Logger)
            {
                foreach (var appender in channel.Appenders)
                {
                    l_Logger.Level = channel.Level;
                    l_Logger.AddAppender(appender);
                    if (appender is IOptionHandler)
                    {
                        ((IOptionHandler)appender).ActivateOptions();
                    }
                    if (appender is FileAppender)
                    {
                        FileName = ((FileAppender)appender).File;
                    }
                }
            }
        }

        public static void Info(object message)
        {
            logger.Info(message);
        }

        public static void Warning(object message)
        {
            logger.Warn(message);
        }

        public static void Error(object message)
        {
            logger.Error(message);
        }

        public static void Error(string message, Exception exception)
        {
            logger.Error(message, exception);
        }

        public static void Error(string format, object arg0)
        {
            logger.Error(string.Format(format, arg0));
        }

        [Conditional("DEBUG")]
        public static void Debug(object message)
        {
            logger.Debug(message);
        }
    }
}
