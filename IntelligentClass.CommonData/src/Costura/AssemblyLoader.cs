/*
 * Loads dependency assemblies that are stored as deflate-compressed manifest resources of the
 * executing assembly. Attach subscribes ResolveAssembly to the current AppDomain's AssemblyResolve
 * event. Each request first checks a cache of names already known to fail. It then reuses an
 * already loaded assembly with the same name and culture. Only after that does it map the
 * lowercased name to a resource, inflate it and load it from bytes. The static constructor fills
 * the name-to-resource map before any resolve can run, and the failure cache is shared across
 * threads under a lock.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Globalization;
using System.Threading;

namespace Costura
{
    static class AssemblyLoader
    {

        /// <summary>
        /// Guards every access to nullCache, since AssemblyResolve can be raised on several threads
        /// at once.
        /// </summary>
        static object nullCacheLock = new object();
        /// <summary>
        /// Requested full names that failed to resolve; a hit makes ResolveAssembly return null
        /// without searching again.
        /// </summary>
        static Dictionary<string, bool> nullCache = new Dictionary<string, bool>();
        /// <summary>
        /// Maps a lowercased simple name, prefixed with the culture name for satellite assemblies,
        /// to its resource name.
        /// </summary>
        static Dictionary<string, string> assemblyNames = new Dictionary<string, string>();
        /// <summary>
        /// Same keys as assemblyNames but for symbol resources; no entries are added in this class,
        /// so assemblies load without symbols here.
        /// </summary>
        static Dictionary<string, string> symbolNames = new Dictionary<string, string>();

        static AssemblyLoader()
        {
            assemblyNames.Add("costura", "costura.costura.dll.compressed");
            assemblyNames.Add("log4net", "costura.log4net.dll.compressed");
            assemblyNames.Add("newtonsoft.json", "costura.newtonsoft.json.dll.compressed");
            assemblyNames.Add("system.valuetuple", "costura.system.valuetuple.dll.compressed");
        }

        /// <summary>
        /// Maps null to the invariant culture's name, so a missing culture and the invariant
        /// culture compare equal.
        /// </summary>
        static string CultureToString(CultureInfo culture)
        {
            if (culture == null)
            {
                return "";
            }
            return culture.Name;
        }

        /// <summary>
        /// Returns the first loaded assembly whose simple name and culture match
        /// case-insensitively; version and public key are not compared, so any loaded version
        /// satisfies the request.
        /// </summary>
        static Assembly ReadExistingAssembly(AssemblyName name)
        {
            var currentDomain = AppDomain.CurrentDomain;
            var assemblies = currentDomain.GetAssemblies();

            foreach (var assembly in assemblies)
            {
                var assemblyName = assembly.GetName();

                if (string.Equals(assemblyName.Name, name.Name, StringComparison.OrdinalIgnoreCase) && string.Equals(CultureToString(assemblyName.CultureInfo), CultureToString(name.CultureInfo), StringComparison.OrdinalIgnoreCase))
                {
                    return assembly;
                }
            }

            return null;
        }

        static void CopyTo(Stream source, Stream destination)
        {
            var buffer = new byte[81920];
            int read;
            while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
            {
                destination.Write(buffer, 0, read);
            }
        }

        /// <summary>
        /// Resource names ending in .compressed are inflated completely into a MemoryStream, which
        /// stays open when the usings close the resource and deflate streams; other names return
        /// the raw resource stream, or null when no such resource exists.
        /// </summary>
        static Stream LoadStream(string fullName)
        {
            var executingAssembly = Assembly.GetExecutingAssembly();
            if (fullName.EndsWith(".compressed"))
            {
                using (var stream = executingAssembly.GetManifestResourceStream(fullName))
                using (var deflateStream = new DeflateStream(stream, CompressionMode.Decompress))
                {
                    var memStream = new MemoryStream();
                    CopyTo(deflateStream, memStream);
                    // Rewinds so ReadStream starts at the first inflated byte rather than at the
                    // end.
                    memStream.Position = 0;
                    return memStream;
                }
            }
            return executingAssembly.GetManifestResourceStream(fullName);
        }

        /// <summary>
        /// Returns null when the name has no mapping, which callers treat as not embedded.
        /// </summary>
        static Stream LoadStream(Dictionary<string, string> resourceNames, string name)
        {
            if (resourceNames.TryGetValue(name, out string resourceName))
            {
                return LoadStream(resourceName);
            }
            return null;
        }

        /// <summary>
        /// Sizes the buffer from Length, so it needs a stream that reports its length, such as the
        /// MemoryStream returned for compressed resources.
        /// </summary>
        static byte[] ReadStream(Stream stream)
        {
            var buffer = new byte[stream.Length];
            stream.Read(buffer, 0, buffer.Length);
            return buffer;
        }

        static Assembly ReadFromEmbeddedResources(Dictionary<string, string> assemblyNames, Dictionary<string, string> symbolNames, AssemblyName requestedAssemblyName)
        {
            // Builds the lookup key: the lowercased simple name, prefixed by the culture name for
            // a specific culture. For example Newtonsoft.Json with no culture becomes
            // newtonsoft.json, which maps to costura.newtonsoft.json.dll.compressed.
            var assemblyName = requestedAssemblyName.Name.ToLowerInvariant();
            if (requestedAssemblyName.CultureInfo != null && !string.IsNullOrEmpty(requestedAssemblyName.CultureInfo.Name))
            {
                assemblyName = requestedAssemblyName.CultureInfo.Name + "." + assemblyName;
            }
            byte[] assemblyData;
            using (var stream = LoadStream(assemblyNames, assemblyName))
            {
                if (stream == null)
                {
                    return null;
                }
                assemblyData = ReadStream(stream);
            }

            // Symbols are optional; when a symbol resource exists, both images are loaded
            // together.
            using (var stream = LoadStream(symbolNames, assemblyName))
            {
                if (stream != null)
                {
                    var symbolData = ReadStream(stream);
                    return Assembly.Load(assemblyData, symbolData);
                }
            }
            return Assembly.Load(assemblyData);

        }

        /// <summary>
        /// Returns null when the assembly is neither loaded nor embedded (and not retargetable),
        /// leaving the runtime to report the failure.
        /// </summary>
        public static Assembly ResolveAssembly(object sender, ResolveEventArgs e)
        {
            
            lock (nullCacheLock)
            {
                if (nullCache.ContainsKey(e.Name))
                {
                    return null;
                }
            }
            var requestedAssemblyName = new AssemblyName(e.Name);
            var existing = ReadExistingAssembly(requestedAssemblyName);
            if (existing != null)
            {
                return existing;
            }
            var assembly = ReadFromEmbeddedResources(assemblyNames, symbolNames, requestedAssemblyName);
            if (assembly == null)
            {
                lock (nullCacheLock)
                {
                    // Records the failure before the retargetable fallback, so if Assembly.Load
                    // re-enters this handler with the same name it returns null at the top instead
                    // of recursing.
                    nullCache[e.Name] = true;
                }
                // Only names flagged retargetable get a normal load attempt; others resolve to
                // null.
                if ((requestedAssemblyName.Flags & AssemblyNameFlags.Retargetable) != 0)
                {
                    assembly = Assembly.Load(requestedAssemblyName);
                }
            }

            return assembly;
        }

        /// <summary>
        /// 0 until Attach first runs, then 1.
        /// </summary>
        static int isAttached;

        public static void Attach()
        {
            // Exchange returns the previous value, so only the first caller, even among concurrent
            // ones, sees 0 and subscribes; the handler is never added twice.
            if (Interlocked.Exchange(ref isAttached, 1) == 1)
            {
                return;
            }
            AppDomain.CurrentDomain.AssemblyResolve += ResolveAssembly;
        }
    }
}
