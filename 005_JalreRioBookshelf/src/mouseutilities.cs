using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace JalreRio.Bookshelf
{
	public class  MouseUtilities
	{
		/// <summary>
		/// Sequential layout with two 32-bit fields matches the native POINT that GetCursorPos
		/// fills.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct Win32Point
		{
			public Int32 X;
			public Int32 Y;
		};
		[DllImport("user32.dll")]
		static extern bool GetCursorPos(ref Win32Point pt);
 
		[DllImport("user32.dll")]
		static extern bool ScreenToClient(System.IntPtr hwnd, ref Win32Point pt);
 
		/// <summary>
		/// This method gets the position of the Mouse in an visual element from another Visual
		/// </summary>
		/// <param name="relativeTo"> The visual element probably the parent or any visual element that maked the mouse position relative to it</param>
		/// <returns> THe position of the mouse relative to the visual passed as parameters</returns>
		public static Point GetMousePosition(Visual relativeTo)
		{
			var mouse = new Win32Point();
			// The return value is ignored; on failure the zeroed point is used.
			GetCursorPos(ref mouse);            
			// PointFromScreen throws if relativeTo is not connected to a presentation source.
			return relativeTo.PointFromScreen(new Point(mouse.X, mouse.Y));
		}
	}
}
