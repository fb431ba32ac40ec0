namespace CefSharp_course_codec
{
    using CefSharp;

    // The browser's context-menu handler, handed to it by form_main.InitBrowser; the browser calls none of its
    // members here.
    public class MenuHandler : IContextMenuHandler
    {
    }
}
