using WelneVel.CommonUtils.Logger;

namespace WelneVel.CommonUtils
{
    /// <summary>
    /// Stand-in for the native video engine's transcoding entry. The engine is not here: every
    /// request is refused with a non-zero code, which callers report as a failed start.
    /// </summary>
    public static class VikeInterface
    {
        /// <summary>
        /// Progress report: ntype 2 finished, 3 failed; progress in percent.
        /// </summary>
        public delegate void OnProgress(int ntype, int progress);

        public static int Vike_VideoTranscode(string sourcePath, string targetPath, int fps, int soundType, int volume, OnProgress callback)
        {
            Log.Warning($"Vike_VideoTranscode({sourcePath}, {targetPath}): no video engine here");
            return -1;
        }
    }
}
