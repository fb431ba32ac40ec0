// Stand-in for the native video engine's editing and transcoding entry (VikeInterface and the
// structures the export fills). The engine is not here: every job is refused with a non-zero code,
// which callers report as a failed start; no file is written.
using System.Collections.Generic;
using WelneVel.CommonUtils.Logger;

namespace WelneVel.CommonUtils
{
    public struct EditSegment
    {
        public int x;
        public int y;
        public int startPosition;
        public int endPosition;
        public string picPath;
    }

    public struct MosaicSegment
    {
        public int startPosition;
        public int endPosition;
        public string masaics;
    }

    public struct VideoInfo
    {
        public string filepath;
        public int startTime;
        public int endTime;
        public float multiple;
        public int type;
        public int volume;
        public int segmentCnt;
        public EditSegment[] editsegments;
        public int mosaicCnt;
        public MosaicSegment[] mosaicSegments;
    }

    public struct AudioInfo
    {
        public string filepath;
        public int startTime;
        public int endTime;
        public int startPosition;
        public int endPosition;
        public int volume;
    }

    public struct WaterMark
    {
        public int x;
        public int y;
        public string filepath;
    }

    public struct VideoOutInfo
    {
        public string headerFilepath;
        public int headerduration;
        public int outBitrate;
        public int outWidth;
        public int outHeight;
        public int outDuration;
        public string outPath;
    }

    public class VikeInterface
    {
        /// <summary>
        /// Progress report: ntype 2 finished, 3 failed; progress in percent.
        /// </summary>
        public delegate void OnProgress(int ntype, int progress);

        public List<VideoInfo> VideoList { get; } = new List<VideoInfo>();
        public List<AudioInfo> AudioList { get; } = new List<AudioInfo>();
        public List<AudioInfo> MusicList { get; } = new List<AudioInfo>();
        public WaterMark WaterMark { get; set; }
        public VideoOutInfo VideoOutInfo { get; set; }

        public int StartGenerate(OnProgress callback)
        {
            Log.Warning($"StartGenerate({VideoOutInfo.outPath}): no video engine here");
            return -1;
        }

        public override string ToString()
        {
            return $"{VideoList.Count} video, {AudioList.Count} audio, {MusicList.Count} music -> {VideoOutInfo.outPath} {VideoOutInfo.outWidth}x{VideoOutInfo.outHeight}";
        }

        public static int Vike_VideoTranscode(string sourcePath, string targetPath, int fps, int soundType, int volume, OnProgress callback)
        {
            Log.Warning($"Vike_VideoTranscode({sourcePath}, {targetPath}): no video engine here");
            return -1;
        }
    }
}
