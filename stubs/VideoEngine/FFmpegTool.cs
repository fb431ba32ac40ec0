// Stand-in for the native recording/encoding engine behind FFmpegTool. The engine is not here: the
// recorder calls keep the engine's state (init, start, pause, resume, stop, in that order, as the
// native recorder accepts them) but capture nothing and write no file; no sound card or microphone is
// found; media analysis and interrupt calls report failure or do nothing.
using System;
using System.IO;
using System.Linq;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.CommonUtils
{
    public static class FFmpegTool
    {
        private enum EngineState { None, Initialized, Running, Paused }

        private static readonly object _lock = new object();
        private static EngineState _state;

        public static string TEMPVIDEOPATH { get; } = Path.Combine(Path.GetTempPath(), "temp.mp4");

        public static void Init()
        {
            Log.Warning("FFmpegTool.Init(): no video engine here");
        }

        public static void Vike_Exit()
        {
            lock (_lock)
            {
                _state = EngineState.None;
            }
        }

        public static int Record_init(string path, int voiceType, int hwnd, int fps, int bitrate, int left, int top, int width, int height, int mode)
        {
            lock (_lock)
            {
                if (_state == EngineState.Running || _state == EngineState.Paused || width <= 0 || height <= 0 || fps <= 0)
                {
                    return -1;
                }
                _state = EngineState.Initialized;
                return 0;
            }
        }

        public static int Record_start() => Move(EngineState.Initialized, EngineState.Running);

        public static int Record_pause() => Move(EngineState.Running, EngineState.Paused);

        public static int Record_resume() => Move(EngineState.Paused, EngineState.Running);

        public static int Record_stop()
        {
            lock (_lock)
            {
                if (_state != EngineState.Running && _state != EngineState.Paused)
                {
                    return -1;
                }
                _state = EngineState.None;
                return 0;
            }
        }

        /// <summary>
        /// 1 while a recording is running or paused, else 0.
        /// </summary>
        public static int Record_checkIfRun()
        {
            lock (_lock)
            {
                return _state == EngineState.Running || _state == EngineState.Paused ? 1 : 0;
            }
        }

        public static int Record_setHwnd(int hwnd) => 0;

        public static int Record_IsSoundCardOk() => -1;

        public static int Record_IsVoiceOk() => -1;

        public static int Vike_GetVideoInfo(string path, ref int width, ref int height, ref int duration, ref int rotate)
        {
            Log.Warning($"Vike_GetVideoInfo({path}): no video engine here");
            return -1;
        }

        public static int Vike_getWavesPic(string path, string picPath, int width, int height, uint color, ref int duration)
        {
            Log.Warning($"Vike_getWavesPic({path}): no video engine here");
            return -1;
        }

        public static int Vike_CheckContainAudio(string path) => 0;

        public static void Vike_InterruptDispatch()
        {
        }

        /// <summary>
        /// Root of the fixed drive with the most free space.
        /// </summary>
        public static string ChooseMaxSpaceDisk()
        {
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Fixed && d.IsReady)
                .OrderByDescending(d => d.AvailableFreeSpace).First().Name;
        }

        /// <summary>
        /// Roots of the removable drives.
        /// </summary>
        public static string[] GetRemoveableDisk()
        {
            return DriveInfo.GetDrives().Where(d => d.DriveType == DriveType.Removable).Select(d => d.Name).ToArray();
        }

        private static int Move(EngineState from, EngineState to)
        {
            lock (_lock)
            {
                if (_state != from)
                {
                    return -1;
                }
                _state = to;
                return 0;
            }
        }
    }
}
