/*
 * Entry point that builds the WPF App, loads its XAML, enforces a single instance and then starts
 * the message loop. EnableSingleton runs before Run, so a second instance exits before any window
 * opens.
 */
using System;
using System.Windows;

namespace WelneVel.App
{
    public sealed class Program
    {
        [LoaderOptimization(LoaderOptimization.MultiDomain)]
        [STAThread]
        static void Main()
        {
            var application = new WelneVel.App.App();
            application.InitializeComponent();
            application.EnableSingleton();
            application.Run();
        }
    }
}
