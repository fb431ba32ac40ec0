/*
 * Starts WelneVel.App.exe from this executable's base directory, not the working directory, and
 * returns without waiting for it.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace WelneVel
{
    class Program
    {
        static void Main(string[] args)
        {
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "WelneVel.App.exe");
            Process.Start(new ProcessStartInfo { FileName = exe });
        }
    }
}
