/*
 * Builds a fixed set of editing cursors for rotate, resize, move and drawing from PNG images
 * compiled into the application's resources, and exposes each through a static property. The
 * static constructor loads every image once, passing each resource path to CreateCursor, which
 * reads the resource into a byte array and hands it to CursorHelper.CreateCursorEx.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using TY.WPF.ToolKit.Input;

namespace WelneVel.App.Modules.Edit.Controls
{
    public static class CustomCursors
    {
        /// <summary>
        /// Eight rotate cursors, one per edge and corner. The private setters mean these are
        /// assigned only inside this class.
        /// </summary>
        public static Cursor RotateTopLeftCursor { get; private set; }
        public static Cursor RotateTopCursor { get; private set; }
        public static Cursor RotateTopRightCursor { get; private set; }
        public static Cursor RotateLeftCursor { get; private set; }
        public static Cursor RotateRightCursor { get; private set; }
        public static Cursor RotateBottomLeftCursor { get; private set; }
        public static Cursor RotateBottomCursor { get; private set; }
        public static Cursor RotateBottomRightCursor { get; private set; }

        public static Cursor ResizeTopLeftCursor { get; private set; }
        public static Cursor ResizeTopCursor { get; private set; }
        public static Cursor ResizeTopRightCursor { get; private set; }
        public static Cursor ResizeLeftCursor { get; private set; }
        public static Cursor DragCursor { get; private set; }

        public static Cursor DrawingCursor { get; private set; }

        /// <summary>
        /// Runs once, before the first access to any property. If any CreateCursor call throws, the
        /// runtime raises TypeInitializationException, and every later access to this class fails
        /// the same way.
        /// </summary>
        static CustomCursors()
        {
            // The "/AssemblyName;Component/..." form is a relative pack URI, which resolves to a
            // resource inside the WelneVel.App assembly.
            RotateTopLeftCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.旋转.左上.png");
            RotateTopCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.旋转.上.png");
            RotateTopRightCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.旋转.右上.png");
            RotateLeftCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.旋转.左.png");
            RotateRightCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.旋转.右.png");
            RotateBottomLeftCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.旋转.左下.png");
            RotateBottomCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.旋转.下.png");
            RotateBottomRightCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.旋转.右下.png");

            ResizeTopLeftCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.拉伸.左斜.png");
            ResizeTopCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.拉伸.上下.png");
            ResizeTopRightCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.拉伸.右斜.png");
            ResizeLeftCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.拉伸.左右.png");

            DragCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/ResizeAndRotate/编辑.元素.移动.png");

            DrawingCursor = CreateCursor("/WelneVel.App;Component/Images/Edit/Clip/视频编辑.片段.插入标记.png");
        }

        /// <summary>
        /// Returns whatever CreateCursorEx produces for the image bytes. The stream is disposed by
        /// the using block only after the cursor has been built.
        /// </summary>
        private static Cursor CreateCursor(string imageResourceUri)
        {
            Cursor cursor = null;
            using (var stream = Application.GetResourceStream(new Uri(imageResourceUri, UriKind.RelativeOrAbsolute)).Stream)
            {
                // Rewinds to the start, so the buffer sized from stream.Length is filled from the
                // first byte of the image.
                stream.Seek(0, SeekOrigin.Begin);
                var bytes = new byte[stream.Length];
                stream.Read(bytes, 0, (int)stream.Length);

                cursor = CursorHelper.CreateCursorEx(bytes);
            }
            return cursor;
        }
    }
}
