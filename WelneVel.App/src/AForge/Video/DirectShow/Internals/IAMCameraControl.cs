using System;
using System.Runtime.InteropServices;

namespace AForge.Video.DirectShow.Internals
{
	/// <summary>
	/// IAMCameraControl interface.
	/// </summary>
	[ComImport, Guid("C6E13370-30AC-11d0-A18C-00A0C9118956")]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	internal interface IAMCameraControl
	{
		/// <summary>
		/// Get the range and default value of a specified property
		/// </summary>
		/// <param name="Property">Property to get range</param>
		/// <param name="pMin">Minimum value</param>
		/// <param name="pMax">Maximum value</param>
		/// <param name="pSteppingDelta">Step value</param>
		/// <param name="pDefault">Default value</param>
		/// <param name="pCapsFlags">Flags</param>
		/// <returns>Returns error code or 0 on success</returns>
		[PreserveSig]
		int GetRange(
			[In] CameraControlProperty Property,
			out int pMin,
			out int pMax,
			out int pSteppingDelta,
			out int pDefault,
			out CameraControlFlags pCapsFlags);

		/// <summary>
		/// Set the value of a specified property
		/// </summary>
		/// <param name="Property">Property to set</param>
		/// <param name="lValue">New value of the property</param>
		/// <param name="Flags">Flags</param>
		/// <returns>Returns error code or 0 on success</returns>
		[PreserveSig]
		int Set(
			[In] CameraControlProperty Property,
			[In] int lValue,
			[In] CameraControlFlags Flags);

		/// <summary>
		/// Get the current value of a specified property
		/// </summary>
		/// <param name="Property">Property to retrieve</param>
		/// <param name="lValue">Current value</param>
		/// <param name="Flags">Flags</param>
		/// <returns>Returns error code or 0 on success</returns>
		[PreserveSig]
		int Get(
			[In] CameraControlProperty Property,
			out int lValue,
			out CameraControlFlags Flags);
	}
}
