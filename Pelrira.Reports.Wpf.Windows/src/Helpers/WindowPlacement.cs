/*
 * Keeps a normal-state WPF window inside its monitor's work area through Win32 calls. It reads the
 * window's outer rectangle and the work area in screen pixels, shrinks and shifts the rectangle
 * with ClampRect, and moves the window only when that changed it.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Helpers
{
	internal static class WindowPlacement
	{
		private struct NativeRect
		{
			public int Left;
			public int Top;
			public int Right;
			public int Bottom;
		}

		private struct NativeMonitorInfo
		{
			public int Size;
			public NativeRect Monitor;
			public NativeRect Work;
			public uint Flags;
		}

		[DllImport("user32.dll", EntryPoint = "GetWindowRect")]
		private static extern bool GetWindowRect(nint window, out NativeRect rect);

		[DllImport("user32.dll", EntryPoint = "MonitorFromWindow")]
		private static extern nint MonitorFromWindow(nint window, uint flags);

		[DllImport("user32.dll", EntryPoint = "GetMonitorInfo")]
		private static extern bool GetMonitorInfo(nint monitor, ref NativeMonitorInfo info);

		[DllImport("user32.dll", EntryPoint = "SetWindowPos")]
		private static extern bool SetWindowPos(nint window, nint after, int x, int y, int width, int height, uint flags);

		/// <summary>
		/// A rect larger than the area is cut to the area's size, then its corner is bounded so it
		/// ends inside; an 800-wide rect in a 1920-wide area from 0 gets X bounds 0 to 1120. Empty
		/// inputs or a zero-sized area return the rect unchanged.
		/// </summary>
		internal static Rect ClampRect(Rect rect, Rect area)
		{
			if (area.IsEmpty || area.Width <= 0 || area.Height <= 0 || rect.IsEmpty)
			{
				return rect;
			}
			double width = System.Math.Min(rect.Width, area.Width), height = System.Math.Min(rect.Height, area.Height);
			return new Rect(CoreHelpers.Clamp(rect.X, area.Left, area.Right - width), CoreHelpers.Clamp(rect.Y, area.Top, area.Bottom - height), width, height);
		}

		internal static void PlaceInWorkArea(Window window)
		{
			if (window.WindowState != WindowState.Normal)
			{
				return;
			}
			var handle = new WindowInteropHelper(window).Handle;
			// Size is set first because GetMonitorInfo reads it as the structure size.
			var monitorInfo = new NativeMonitorInfo { Size = Marshal.SizeOf<NativeMonitorInfo>() };
			// A zero handle means no native window exists yet; any failed call leaves the window
			// where it is.
			if (handle == System.IntPtr.Zero ||
				!GetWindowRect(handle, out var bounds) ||
				!GetMonitorInfo(MonitorFromWindow(handle, 2), ref monitorInfo))
			{
				return;
			}
			var current = new Rect(bounds.Left, bounds.Top, bounds.Right - bounds.Left, bounds.Bottom - bounds.Top);
			var work = new Rect(monitorInfo.Work.Left, monitorInfo.Work.Top, monitorInfo.Work.Right - monitorInfo.Work.Left, monitorInfo.Work.Bottom - monitorInfo.Work.Top);
			var target = ClampRect(current, work);
			if (target == current)
			{
				return;
			}
			SetWindowPos(handle, System.IntPtr.Zero, (int)target.X, (int)target.Y, (int)target.Width, (int)target.Height, 0x0010 // SWP_NOACTIVATE.
				| 0x0004); // SWP_NOZORDER.
		}
	}
}
