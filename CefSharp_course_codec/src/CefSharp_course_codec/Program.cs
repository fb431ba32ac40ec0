/*
 * Runs the message loop of the main form, built from the command-line arguments.
 */
namespace CefSharp_course_codec
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(new form_main(args));
        }
    }
}
