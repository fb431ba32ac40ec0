/*
 * Holds one capture device: its name, moniker string and the frame sizes it supports.
 */
using System.Collections.Generic;

namespace WelneVel.App.Modules.Camera.Model
{
    public class CameraDevice
    {
        public string DeviceName { get; set; }

        public string MonikerString { get; set; }

        public List<CameraSize> SizeList { get; set; }
    }
}
