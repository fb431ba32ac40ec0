namespace CefSharp_course_codec
{
    // Bound to the course pages as the script object "cefsharp" (form_main.InitBrowser). The course site's page
    // scripts call these members to move the form on; each posts the user message that form_main.DefWndProc
    // handles (user32 PostMessage, Windows only).
    public class BoundObject
    {
        public void StartRecord()
        {
            form_main.instance.SendUserMessage(0x402);
        }

        public void EndRecord()
        {
            form_main.instance.SendUserMessage(0x403);
        }

        public void PauseAudio()
        {
            form_main.instance.SendUserMessage(0x404);
        }

        public void StartMux()
        {
            form_main.instance.SendUserMessage(0x405);
        }

        public void LoadCefJs()
        {
            form_main.instance.SendUserMessage(0x407);
        }

        // dir 1 moves the audio offset on by half a second, anything else back.
        public void StepOffset(int dir)
        {
            form_main.instance.playOffset_dir = dir;
            form_main.instance.SendUserMessage(0x408);
        }

        public void StopAudio()
        {
            form_main.instance.SendUserMessage(0x40B);
        }

        // pg: 0-based page of the lecture script shown below the buttons.
        public void ShowMemo(int pg)
        {
            form_main.instance.m_pg = pg;
            form_main.instance.SendUserMessage(0x40C);
        }

        public void PlayAudio()
        {
            form_main.instance.SendUserMessage(0x40D);
        }

        public void HidePicture()
        {
            form_main.instance.SendUserMessage(0x40E);
        }

        public void ShowPicture()
        {
            form_main.instance.SendUserMessage(0x40F);
        }

        public void LastPageReached()
        {
            form_main.instance.SendUserMessage(0x410);
        }

        public void DeleteConfig()
        {
            form_main.instance.SendUserMessage(0x600);
        }

        // 0 when the audio being muxed is the course's own recording (<work folder><id>.mp3), 1 for an imported file.
        public int IsPortAudio()
        {
            return form_main.instance.is_portAudio();
        }
    }
}
