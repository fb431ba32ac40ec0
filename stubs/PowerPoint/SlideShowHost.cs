// Stand-in for the presentation application (PowerPoint or WPS, driven over COM) behind PPTMonitor:
// it opens a presentation as a full-screen slide show and pages and pen-controls it. No such
// application is here: no running slide show is found, and opening one fails.
using System;

namespace PowerPoint
{
    public enum SlidePointer
    {
        Arrow,
        Pen,
        Eraser,
    }

    /// <summary>
    /// A running slide show window.
    /// </summary>
    public abstract class SlideShow
    {
        public abstract int Hwnd { get; }
        public abstract bool IsRunning { get; }

        public abstract void Next();
        public abstract void Previous();
        public abstract void SetPointer(SlidePointer pointer);
        public abstract void Exit();
    }

    public static class SlideShowHost
    {
        /// <summary>
        /// The slide show the user started outside this program, or null.
        /// </summary>
        public static SlideShow FindRunning() => null;

        public static SlideShow OpenAndPlay(string path)
        {
            throw new InvalidOperationException("no PowerPoint or WPS here to show " + path);
        }
    }
}
