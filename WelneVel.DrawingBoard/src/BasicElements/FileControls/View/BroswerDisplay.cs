using System;
using System.Windows.Controls;
using WelneVel.DrawingBoard.Interface;

namespace WelneVel.DrawingBoard.BasicElements.FileControls.View
{
    /// <summary>
    /// Shows a page (an .html file, or a Flash file through the browser's plug-in) in a WebBrowser
    /// opened when the viewer loads; deleting the item disposes the browser.
    /// </summary>
    public class BroswerDisplay : FileDisplayer, IDeleteRelease
    {
        private WebBrowser _browser = new WebBrowser();

        public BroswerDisplay(string path)
        {
            Content = _browser;
            Loaded += (s, e) =>
            {
                if (_browser != null && !string.IsNullOrEmpty(Address)) _browser.Navigate(new Uri(Address, UriKind.RelativeOrAbsolute));
            };
            Address = path;
        }

        protected string Address { get; set; }

        public void ReleaseObject()
        {
            _browser?.Dispose();
            _browser = null;
            Content = null;
        }
    }
}
