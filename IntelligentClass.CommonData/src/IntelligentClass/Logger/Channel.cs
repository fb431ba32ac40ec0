/*
 * Base for a log channel: each subclass supplies a level and a set of log4net appenders, and its
 * string form is the logger name that Log<TChannel> uses. Helpers build the standard rolling file
 * appender and layout.
 */
using log4net.Appender;
using log4net.Core;
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;

namespace IntelligentClass.Logger
{
    public abstract class Channel
    {
        protected abstract Level GetLevel();

        protected abstract IEnumerable<IAppender> GetAppenders();

        internal Level Level { get; }

        internal IEnumerable<IAppender> Appenders { get; }

        /// <summary>
        /// The abstract getters run here, before any derived constructor body, so overrides must
        /// not depend on state a derived constructor sets.
        /// </summary>
        protected Channel()
        {
            Level = GetLevel();
            Appenders = GetAppenders();
        }

        protected string GetFileName(string infix = null)
        {
            var currentdomain = AppDomain.CurrentDomain;
            // For example, friendly name App.exe with infix .IPC gives Logs\App.exe.IPC.log, or
            // App.exe.IPC.svc.log when not user-interactive; any |vstolocal text is removed.
            return Path.Combine(currentdomain.BaseDirectory, "Logs", currentdomain.FriendlyName.Replace("|vstolocal", null) + infix + (Environment.UserInteractive ? null : ".svc") + ".log");
        }

        protected IAppender GetDefaultAppender(string infix = null)
        {
            // Rolls by size at 4MB, keeping one backup; not activated here, since Log<TChannel>
            // calls ActivateOptions after adding it.
            return new RollingFileAppender
            {
                MaximumFileSize = "4MB",
                MaxSizeRollBackups = 1,
                Encoding = Encoding.UTF8,
                RollingStyle = RollingFileAppender.RollingMode.Size,
                AppendToFile = true,
                StaticLogFileName = true,
                PreserveLogFileNameExtension = true,
                LockingModel = new FileAppender.ExclusiveLock(),
                Layout = GetDefaultLayout(),
                File = GetFileName(infix),
            };
        }

        protected log4net.Layout.ILayout GetDefaultLayout() => new log4net.Layout.PatternLayout("[%date][%2thread][%5level]%message%newline");

        public static implicit operator string(Channel channel) => $"log4net.{channel.GetType().FullName}.logger";
    }
}
