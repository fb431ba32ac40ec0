/*
 * Logging channel that records every level only to its own rolling file, named with an .IPC infix.
 */
using log4net.Appender;
using log4net.Core;
using System.Collections.Generic;

namespace IntelligentClass.Logger
{
    internal sealed class IPC : Channel
    {
        protected override Level GetLevel() => Level.All;

        protected override IEnumerable<IAppender> GetAppenders()
        {
            return new IAppender[]
            {
                GetDefaultAppender(".IPC"),
            };
        }
    }
}
