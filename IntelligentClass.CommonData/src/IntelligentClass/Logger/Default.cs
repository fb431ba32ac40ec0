/*
 * Default logging channel: records every level to the standard rolling log file and to the
 * console, with a colour per level.
 */
using log4net.Appender;
using log4net.Core;
using System;
using System.Collections.Generic;

namespace IntelligentClass.Logger
{
    public sealed class Default : Channel
    {
        protected override Level GetLevel() => Level.All;

        protected override IEnumerable<IAppender> GetAppenders()
        {
            var coloredConsoleAppender = new ManagedColoredConsoleAppender
            {
                Layout = GetDefaultLayout()
            };
            coloredConsoleAppender.AddMapping(new ManagedColoredConsoleAppender.LevelColors { Level = Level.Info, ForeColor = ConsoleColor.Green });
            coloredConsoleAppender.AddMapping(new ManagedColoredConsoleAppender.LevelColors { Level = Level.Warn, ForeColor = ConsoleColor.Yellow });
            coloredConsoleAppender.AddMapping(new ManagedColoredConsoleAppender.LevelColors { Level = Level.Error, ForeColor = ConsoleColor.DarkRed });
            coloredConsoleAppender.AddMapping(new ManagedColoredConsoleAppender.LevelColors { Level = Level.Fatal, ForeColor = ConsoleColor.Magenta });
            coloredConsoleAppender.AddMapping(new ManagedColoredConsoleAppender.LevelColors { Level = Level.Debug, ForeColor = ConsoleColor.Cyan });

            // Only the first entry is a FileAppender, so it supplies Log<Default>.FileName.
            return new IAppender[]
            {
                GetDefaultAppender(),
                coloredConsoleAppender
            };
        }
    }
}
