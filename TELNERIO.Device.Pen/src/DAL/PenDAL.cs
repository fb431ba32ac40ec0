/*
 * Stores ink strokes on disk with one file per pen and page, at RootFolder/penId/pageId, each file
 * holding a whole StrokeCollection in StrokeCollectionConverter's string form. Add loads a page
 * file, appends strokes and rewrites it. Get reads a page file back. DeleteByCurrentConfig removes
 * the files of the current pen whose page ids fall in the current configuration's range.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Ink;

namespace TELNERIO.Device.Pen.DAL
{
    public class PenDAL
    {
        /// <summary>
        /// Base directory for every pen folder, built from the application's base directory. It is
        /// a public static field, so reassigning it redirects all later Add, Get and delete calls.
        /// </summary>
        public static string RootFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PenData");

        /// <summary>
        /// Merges strokes into a page by read-modify-write: the existing collection is loaded
        /// whole, the new strokes are appended in list order, and the file is overwritten, so
        /// earlier strokes on that page are kept. An empty strokeList still creates or rewrites the
        /// file.
        /// </summary>
        public static void Add(string penId, ulong pageId, List<Stroke> strokeList)
        {
            StrokeCollection strokeCollection = null;
            var converter = new StrokeCollectionConverter();

            var penFolder = Path.Combine(RootFolder, penId);
            if (!Directory.Exists(penFolder))
            {
                Directory.CreateDirectory(penFolder);
            }
            // The file name is the page id in decimal with no extension; DeleteByCurrentConfig
            // parses it back the same way.
            var filePath = Path.Combine(penFolder, pageId.ToString());
            if (!File.Exists(filePath))
            {
                strokeCollection = new StrokeCollection();
            }
            else
            {
                var content = File.ReadAllText(filePath);
                strokeCollection = converter.ConvertFromString(content) as StrokeCollection;
            }

            foreach (var stroke in strokeList)
            {
                strokeCollection.Add(stroke);
            }

            var strokeData = converter.ConvertToString(strokeCollection);
            File.WriteAllText(filePath, strokeData);
        }

        /// <summary>
        /// Returns null when no file exists for that pen and page, so callers must handle a page
        /// with no saved strokes.
        /// </summary>
        public static StrokeCollection Get(string penId, ulong pageId)
        {
            StrokeCollection strokeCollection = null;
            var filePath = Path.Combine(RootFolder, penId, pageId.ToString());
            if (File.Exists(filePath))
            {
                var converter = new StrokeCollectionConverter();
                var content = File.ReadAllText(filePath);
                strokeCollection = converter.ConvertFromString(content) as StrokeCollection;
            }

            return strokeCollection;
        }

        /// <summary>
        /// Bounds are inclusive. With StartPageId 841032960 and EndPageId 841032990, a file named
        /// 841032975 is deleted and one named 841032991 is kept.
        /// </summary>
        public static void DeleteByCurrentConfig()
        {
            var penId = PenManager.Instance.CurrentPenId;
            var currentConfig = PenManager.Instance.CurrentPen.CurrentConfig;
            var penFolder = Path.Combine(RootFolder, penId);
            if (!Directory.Exists(penFolder))
            {
                return;
            }
            var files = Directory.GetFiles(penFolder, "*");
            foreach (var file in files)
            {
                // If a file name is not a decimal number, Convert.ToUInt64 throws, and files not
                // yet visited are left in place.
                var pageId = Convert.ToUInt64(Path.GetFileNameWithoutExtension(file));
                if (pageId >= currentConfig.StartPageId && pageId <= currentConfig.EndPageId)
                {
                    File.Delete(file);
                }
            }
        }
    }
}
