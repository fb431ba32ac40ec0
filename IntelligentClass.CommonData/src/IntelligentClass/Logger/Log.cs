/*
 * Static logging front end per channel type. Static state in a generic type is kept per type
 * argument, so each TChannel gets its own static constructor run. Each gets its own log4net
 * repository under a new GUID name and its own logger named by the channel, with the channel's
 * appenders attached and activated. The methods pass messages to that logger; Format variants
 * build the text first, and Debug variants exist only in DEBUG builds.
 */
using System;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;
using System.Diagnostics;

namespace IntelligentClass.Logger
{
    /// <summary>
    /// Shorthand so code can write Log.Info instead of Log&lt;Default&gt;.Info.
    /// </summary>
    internal sealed class Log : Log<Default> { }

    public class Log<TChannel> where TChannel : Channel, new()
    {
        private static readonly ILog logger;

        public static bool IsInfoEnabled => logger.IsInfoEnabled;

        public static bool IsWarnEnabled => logger.IsWarnEnabled;

        public static bool IsErrorEnabled => logger.IsErrorEnabled;

        public static bool IsFatalEnabled => logger.IsFatalEnabled;

        public static bool IsDebugEnabled => logger.IsDebugEnabled;

        public static string FileName { get; }

        static Log()
        {
            var channel = new TChannel();
            // A unique repository name keeps each channel's configuration apart from every other
            // channel.
            var repository = LoggerManager.CreateRepository(Guid.NewGuid().ToString());
            BasicConfigurator.Configure(repository);
            // The channel converts implicitly to its logger name, log4net.<type full name>.logger.
            logger = LogManager.GetLogger(repository.Name, channel);
            if (repository is Hierarchy && ((Hierarchy)repository).GetLogger(channel) is log4net.Repository.Hierarchy.Logger l_Logger)
            {
                foreach (var appender in channel.Appenders)
                {
                    l_Logger.Level = channel.Level;
                    l_Logger.AddAppender(appender);
                    // Appenders built in code only start writing after ActivateOptions, which
                    // opens the file for file appenders.
                    if (appender is IOptionHandler)
                    {
                        ((IOptionHandler)appender).ActivateOptions();
                    }
                    if (appender is FileAppender)
                    {
                        // Holds the path of the channel's file appender; stays null for a channel
                        // without one.
                        FileName = ((FileAppender)appender).File;
                    }
                }
            }
        }

        public static void Info(object message)
        {
            logger.Info(message);
        }

        public static void Info(object message, Exception exception)
        {
            logger.Info(message, exception);
        }

        /// <summary>
        /// Formatting happens before log4net checks the level, so it runs even when Info is
        /// disabled, and a malformed format string throws here.
        /// </summary>
        public static void InfoFormat(string format, params object[] args)
        {
            logger.Info(string.Format(format, args));
        }

        public static void InfoFormat(IFormatProvider provider, string format, params object[] args)
        {
            logger.Info(string.Format(provider, format, args));
        }

        public static void Warn(object message)
        {
            logger.Warn(message);
        }

        /// <summary>
        /// Alias of Warn.
        /// </summary>
        public static void Warning(object message)
        {
            logger.Warn(message);
        }

        public static void Warn(object message, Exception exception)
        {
            logger.Warn(message, exception);
        }

        public static void WarnFormat(string format, params object[] args)
        {
            logger.Warn(string.Format(format, args));
        }

        public static void WarnFormat(IFormatProvider provider, string format, params object[] args)
        {
            logger.Warn(string.Format(provider, format, args));
        }

        public static void Error(object message)
        {
            logger.Error(message);
        }

        /// <summary>
        /// An exception as second argument binds here rather than to the format overload below,
        /// e.g. Error("x {0}", ex) logs the text x {0} unformatted, together with ex.
        /// </summary>
        public static void Error(string message, Exception exception)
        {
            logger.Error(message, exception);
        }

        public static void Error(string format, object arg0)
        {
            logger.Error(string.Format(format, arg0));
        }

        public static void Error(object message, Exception exception)
        {
            logger.Error(message, exception);
        }

        public static void ErrorFormat(string format, params object[] args)
        {
            logger.Error(string.Format(format, args));
        }

        public static void ErrorFormat(IFormatProvider provider, string format, params object[] args)
        {
            logger.Error(string.Format(provider, format, args));
        }

        public static void Fatal(object message)
        {
            logger.Fatal(message);
        }

        public static void Fatal(object message, Exception exception)
        {
            logger.Fatal(message, exception);
        }

        public static void FatalFormat(string format, params object[] args)
        {
            logger.Fatal(string.Format(format, args));
        }

        public static void FatalFormat(IFormatProvider provider, string format, params object[] args)
        {
            logger.Fatal(string.Format(provider, format, args));
        }

        /// <summary>
        /// Calls compile away, arguments included, unless the calling code defines DEBUG.
        /// </summary>
        [Conditional("DEBUG")]
        public static void Debug(object message)
        {
            logger.Debug(message);
        }

        [Conditional("DEBUG")]
        public static void Debug(object message, Exception exception)
        {
            logger.Debug(message, exception);
        }

        [Conditional("DEBUG")]
        public static void DebugFormat(string format, params object[] args)
        {
            logger.Debug(string.Format(format, args));
        }

        [Conditional("DEBUG")]
        public static void DebugFormat(IFormatProvider provider, string format, params object[] args)
        {
            logger.Debug(string.Format(provider, format, args));
        }
    }
}
