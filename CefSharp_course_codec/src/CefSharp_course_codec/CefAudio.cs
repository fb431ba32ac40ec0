namespace CefSharp_course_codec
{
    // Bound to the course pages as the script object "cefaudio" (form_main.InitBrowser); form_main resets its
    // play_offset, in seconds, when an audio file is imported.
    public class CefAudio
    {
        public double play_offset;
    }
}
