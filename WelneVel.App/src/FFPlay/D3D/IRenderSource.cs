/*
 * Contract for a surface that accepts frames in a FrameFormat and exposes them to WPF as an
 * ImageSource. ImageSourceChanged lets consumers know when that source must be re-read.
 */
using System;
using System.Windows;
using System.Windows.Media;
using FFPlay.D3D;
using System.Windows.Interop;

namespace FFPlay.D3D
{
    /// <summary>
    /// YUV formats take the values 0 to 3, and RGB formats take 10 to 14.
    /// </summary>
    public enum FrameFormat
    {
        YV12 = 0,
        NV12 = 1,
        YUY2 = 2,
        UYVY = 3,
        RGB15 = 10,
        RGB16 = 11,
        RGB24 = 12,
        RGB32 = 13,
        ARGB32 = 14,
    }

    public interface IRenderSource : IDisposable
    {
        bool CheckFormat(FrameFormat format);
        bool SetupSurface(int videoWidth, int videoHeight, FrameFormat format);

        void Render(IntPtr buffer);//将整帧数据写入缓存
        /// <summary>
        /// This overload takes the three planes from separate buffers.
        /// </summary>
        void Render(IntPtr yBuffer, IntPtr uBuffer, IntPtr vBuffer);//将YUV分量分别写入缓存
        ImageSource ImageSource { get; }

        event EventHandler ImageSourceChanged;
    }
}
