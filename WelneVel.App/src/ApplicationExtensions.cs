/*
 * Keeps a WPF application to one running instance by taking a named mutex whose name is the GUID
 * attribute of the application's assembly. The first instance owns the mutex and hooks Exit to
 * release it later. A later instance raises an IPC event, disposes its own mutex handle and ends
 * the process. The static mutex field is shared between EnableSingleton and the cleanup, so the
 * call has to happen before Run.
 */
using System;
using System.Runtime.InteropServices;
using System.Reflection;
using System.Windows;

namespace WelneVel.App
{
    using Ipc = IntelligentDesktop.Ipc;
    public static class ApplicationExtensions
    {
        public static void EnableSingleton(this Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException("application");
            }

            // Any exception in this block is swallowed, so the application then starts without the
            // single-instance check. That includes a missing GuidAttribute.
            try
            {
                // 注册单实例互斥体。
                bool singleton = true;
                string guid = application.GetAssemblyGuid();
                // The out flag is true only when this process created the mutex, and with
                // initiallyOwned true the calling thread owns it at once.
                mutex = new System.Threading.Mutex(true, guid, out singleton);
                // 如果没有注册单实例互斥体，则将应用程序启动单实例。
                if (singleton == true)
                {
                    application.Exit += Application_Exit;
                }
                else
                {
                    // Signals the already running instance by a named event with no payload before
                    // this process exits.
                    Ipc::IpcMemory.FireEvent("CommonLogin/Update/WelneVel", null);
                    application.DisposeSingletonResources();
                    Environment.Exit(0);
                }
            }
            catch (Exception)
            {
                // HACK: ignore exception...
            }
        }

        private static void Application_Exit(object sender, ExitEventArgs e)
        {
            (sender as Application).DisposeSingletonResources();
        }

        /// <summary>
        /// The GUID comes from the assembly of the concrete Application subclass; without a [Guid]
        /// attribute this throws ArgumentException.
        /// </summary>
        private static string GetAssemblyGuid(this Application application)
        {
            var assembly = application.GetType().Assembly;
            var guidAttribute = Attribute.GetCustomAttribute(assembly, typeof(GuidAttribute)) as GuidAttribute;
            if (guidAttribute == null)
            {
                throw new ArgumentException(string.Format("未能在程序集“{0}”上找到“{1}”特性。", assembly.FullName, typeof(GuidAttribute).FullName));
            }
            return guidAttribute.Value;
        }

        private static void DisposeSingletonResources(this Application application)
        {
            // Unhooking first means the Exit handler cannot run this cleanup a second time.
            application.Exit -= Application_Exit;
            if (mutex != null)
            {
                // HACK: release until free...
                if (mutex.WaitOne(8))
                {
                    mutex.ReleaseMutex();
                    mutex.ReleaseMutex();
                }

                mutex.Dispose();
            }
        }
        /// <summary>
        /// Null until EnableSingleton assigns it.
        /// </summary>
        private static System.Threading.Mutex mutex;
    }
}
