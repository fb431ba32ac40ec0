namespace CefSharp_course_codec
{
    // Bound to the course pages as the script object "cefsharp" (form_main.InitBrowser). The pages are served by
    // the course site; form_main itself calls no member of it.
    public class BoundObject
    {
    }
}
