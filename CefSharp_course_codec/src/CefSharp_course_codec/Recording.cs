namespace CefSharp_course_codec
{
    using System;
    using System.IO;
    using NAudio.Wave;

    // Microphone capture for one recording. inited is 1 when a microphone is there, else 0. StartRec writes the
    // microphone to <workdir><uuid>_rec.wav (m_savePath) and notes the start in m_starttm, in milliseconds since
    // 1970 like the times in the page's record data. StopRec(1) keeps the file and, once it is closed, posts 0x40A
    // to form_main, which cuts <uuid>.mp3 out of it; StopRec(0) deletes it.
    public class Recording
    {
        public int inited;
        public long m_starttm;
        public string m_savePath = "";
        private WaveInEvent wavein;
        private WaveFileWriter writer;
        private int keep;

        public Recording()
        {
            try
            {
                inited = WaveInEvent.DeviceCount > 0 ? 1 : 0;
            }
            catch (Exception) // no winmm.dll: no microphone
            {
                inited = 0;
            }
        }

        public void StartRec(string uuid, string workdir)
        {
            m_savePath = workdir + uuid + "_rec.wav";
            wavein = new WaveInEvent { WaveFormat = new WaveFormat(44100, 1) };
            writer = new WaveFileWriter(m_savePath, wavein.WaveFormat);
            wavein.DataAvailable += (s, e) => writer.Write(e.Buffer, 0, e.BytesRecorded);
            wavein.RecordingStopped += RecordingStopped;
            wavein.StartRecording();
            m_starttm = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public void StopRec(int save)
        {
            keep = save;
            wavein?.StopRecording();
        }

        private void RecordingStopped(object sender, StoppedEventArgs e)
        {
            writer.Dispose();
            wavein.Dispose();
            wavein = null;
            if (keep == 1)
            {
                form_main.instance.SendUserMessage(0x40A);
            }
            else
            {
                File.Delete(m_savePath);
            }
        }
    }
}
