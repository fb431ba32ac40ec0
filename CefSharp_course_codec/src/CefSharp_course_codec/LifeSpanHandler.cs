namespace CefSharp_course_codec
{
    using CefSharp;

    // Handed to the browser by form_main.InitBrowser; the browser calls none of its members here.
    public class LifeSpanHandler : ILifeSpanHandler
    {
    }
}
