using log4net.Appender;
using log4net.Core;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WelneVel.CommonUtils.Logger
{
    /// <summary>
    /// Base for log channels (the same layout as IntelligentClass.Logger): level and appenders.
    /// </summary>
    public abstract class Channel
    {
        protected abstract Level GetLevel();

        protected abstract IEnumerable<IAppender> GetAppenders();

        internal Level Level { get; }

        internal IEnumerable<IAppender> Appenders { get; }

        protected Channel()
        {
            Level = GetLevel();
            Appenders = GetAppenders();
        }

        /// <summary>
        /// "Logs\&lt;domain name&gt;.log" under the base directory.
        /// </summary>
        protected string GetFileName()
        {
            var currentdomain = AppDomain.CurrentDomain;
            return Path.Combine(currentdomain.BaseDirectory, "Logs", currentdomain.FriendlyName.Replace("|vstolocal", null) + ".log");
        }

        protected IAppender GetDefaultAppender()
        {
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
                File = GetFileName(),
            };
        }

        protected log4net.Layout.ILayout GetDefaultLayout() => new log4net.Layout.PatternLayout("[%date][%2thread][%5level]%message%newline");

        public static implicit operator string(Channel channel) => $"log4net.{channel.GetType().FullName}.logger";
    }

    /// <summary>
    /// Default channel: all levels to the rolling log file (the console gets them from the
    /// repository's basic configuration).
    /// </summary>
    public sealed class Default : Channel
    {
        protected override Level GetLevel() => Level.All;

        protected override IEnumerable<IAppender> GetAppenders()
        {
            return new IAppender[]
            {
                GetDefaultAppender()
            };
        }
    }
}
