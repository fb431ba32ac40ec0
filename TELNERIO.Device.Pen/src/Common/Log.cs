/*
 * Appends timestamped info and error entries to pen.log under LogDir. Every overload ends in
 * WriteLog, which opens the file in append mode for that one entry, lets the caller's delegate
 * write the lines, and closes it again. The params overloads format the message first and forward
 * it, and Error(string, Exception) only swaps its arguments.
 */
using System;
using System.IO;
using System.Text;

namespace TELNERIO.Device.Pen.Common
{
    public class Log
    {
        /// <summary>
        /// Public and writable, so callers can move the log; the file path is joined with a
        /// backslash, Windows style.
        /// </summary>
        public static string LogDir = AppDomain.CurrentDomain.BaseDirectory;//程序执行路径
        static string LogName = "pen.log";//日志文件名称
        static object symObj = new object();
        /// <summary>
        /// 写入一条讯息型日志
        /// </summary>
        public static void Info(string message)
        {
            WriteLog(sw =>
            {
                sw.WriteLine("{0} - {1}", DateTime.Now.ToString(), message);

            });
        }

        //带多个参数的日志方法
        public static void Info(string message, params string[] args)
        {
            // string.Format runs before WriteLog, so a format string that refers to more arguments
            // than were given throws FormatException to the caller instead of being swallowed.
            string msg = message;
            Info(string.Format(msg, args));
        }
        //错误日志
        public static void Error(string message)
        {
            WriteLog(sw =>
            {
                sw.WriteLine("异常日志");
                sw.WriteLine("发生时间：{0}", DateTime.Now.ToString());
                sw.WriteLine("异常消息：{0}", message);
                sw.WriteLine();
            });
        }

        //带多个参数的日志方法
        public static void Error(string message, params string[] args)
        {
            string msg = message;
            Error(string.Format(msg, args));
        }

        /// <summary>
        /// 写入错误日志
        /// </summary>
        public static void Error(Exception exception)
        {
            WriteLog(sw =>
            {
                sw.WriteLine("异常日志");
                sw.WriteLine("异常名称：{0}", exception.GetType().Name);
                sw.WriteLine("发生时间：{0}", DateTime.Now.ToString());
                sw.WriteLine("异常消息：{0}", exception.Message);
                sw.WriteLine("堆栈信息：{0}", exception.StackTrace);
                sw.WriteLine("对象名称：{0}", exception.Source);
                sw.WriteLine();
            });
        }

        /// <summary>
        /// 写入错误日志
        /// </summary>
        public static void Error(Exception exception, string Message)
        {
            WriteLog(sw =>
            {
                sw.WriteLine("异常日志");
                sw.WriteLine("异常名称：{0}", exception.GetType().Name);
                sw.WriteLine("发生时间：{0}", DateTime.Now.ToString());
                sw.WriteLine("异常消息：{0}", exception.Message);
                sw.WriteLine("堆栈信息：{0}", exception.StackTrace);
                sw.WriteLine("对象名称：{0}", exception.Source);
                sw.WriteLine("自定义内容：{0}", Message);
                sw.WriteLine();
            });
        }

        public static void Error(string Message, Exception exception)
        {
            Error(exception, Message);
        }

        //带多个参数的日志方法
        public static void Error(Exception exception, string message, params string[] args)
        {
            Exception e = exception;
            string msg = message;
            Error(e, string.Format(msg, args));
        }

        /// <summary>
        /// A new stream is opened and disposed per entry, so no handle stays open between calls;
        /// FileMode.Append creates a missing file, and FileShare.Write lets other writers open it
        /// at the same time.
        /// </summary>
        private static void WriteLog(Action<StreamWriter> action)
        {
            try
            {
                using (var sw = new StreamWriter(new FileStream(LogDir + "\\" + LogName, FileMode.Append, FileAccess.Write, FileShare.Write), Encoding.UTF8))
                {

                    // Any failure to open or write, such as a missing directory or a locked file,
                    // lands in the empty catch below, so WriteLog never throws.
                    action(sw);
                }
            }
            catch
            {

               
            }
           
        }
    }
}
