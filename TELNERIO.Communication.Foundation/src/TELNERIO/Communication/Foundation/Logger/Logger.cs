/*
 * Appends one timestamped line per call to a text file beside the running assembly, opening and
 * closing the file each time.
 */
using System;
using System.IO;
using System.Threading;
using System.Reflection;



namespace TELNERIO.Communication.Foundation.Logger
{
    /// <summary>
    /// 系统日志
    /// </summary>
    public

        class Logger
    {




        /// <summary>
        /// Worked out once from the executing assembly's folder; every Write appends to this same
        /// file.
        /// </summary>
        private static

            string
            logFileName = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "networkLog.txt");
        /// <summary>
        /// 记录日志
        /// </summary>
        /// <param name="logContent"></param>
        public static

            void

            Write(string

                 logContent)
        {


            StreamWriter

                sw = null;
            // Any failure to open or write is swallowed, so logging never throws to the caller.
            try
            {

                sw = new

                    StreamWriter(logFileName, true);
                // Gives lines such as "[2000-01-01 12:00:00.000],[7]:message", with the managed
                // thread id in the second bracket.
                sw.WriteLine(string.Format("[{0}],[{1}]:{2}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), Thread.CurrentThread.ManagedThreadId, logContent));

            }
            catch { }
            finally
            {
                if (sw != null)
                {
                    // Closing on every call releases the file at once, so the next Write can
                    // reopen it.
                    sw.Close();
                }
            }


        }

    }
}
