/*
 * Turns window messages about volumes appearing and disappearing into six static events. A hidden
 * off-screen form is created once, when DeviceEvents is first initialised. Its WndProc decodes
 * each device-change message and calls the matching DeviceEvents.On* method with a drive string
 * such as "C:". Handlers run synchronously on the thread that processes this form's messages.
 */
using System;
using System.Drawing;
using System.Management;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace JalreRio.Bookshelf.Base
{
	public sealed class DeviceWatcher : Form
	{
		/// <summary>
		/// Sequential layout of a volume broadcast: a header followed by the unit mask and flags.
		/// Only the device type, mask and flags are read.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		private struct DevBroadcastVolume
		{
			public int dbch_size;
			public int dbch_devicetype;
			public int dbch_reserved;
			public uint dbcul_unitmask;
			public ushort dbcul_flags;
		}

		/// <summary>
		/// The form has no taskbar entry and is 10x10 at -500,-500, so it is off screen but still
		/// has a window that receives messages. If any step throws before Show finishes, the
		/// finally block disposes the half-built form.
		/// </summary>
		internal DeviceWatcher()
		{
			bool flag = false;
			try
			{
				ShowInTaskbar = false;
				Point point = new System.Drawing.Point(-500, -500);
				Size = new System.Drawing.Size(10, 10);
				Location = point;
				StartPosition = FormStartPosition.Manual;
				Show();
				flag = true;
			}
			finally
			{
				if (!flag)
				{
					Dispose(true);
				}
			}
		}

		protected unsafe sealed override void WndProc(ref Message msg)
		{
			base.WndProc(ref msg);
			// Only message 537 is handled. A wParam of 32768 leads to the added events and 32772
			// to the removed ones; any other value is ignored.
			if (msg.Msg == 537)
			{
				// lParam is dereferenced only after wParam matches one of those two values, and
				// only device type 2 goes further.
				DevBroadcastVolume* lParam = (DevBroadcastVolume*)msg.LParam.ToPointer();
				int num = msg.WParam.ToInt32();
				if (num != 32768)
				{
					if (num == 32772)
					{
						if (lParam->dbch_devicetype == 2)
						{
							DeviceEventArgs eventArgs = new DeviceEventArgs(FirstDriveFromMask(lParam->dbcul_unitmask) + ":");
							ushort dbcul_flags = lParam->dbcul_flags;
							// Bit 1 is tested before bit 2, so a broadcast with both set raises
							// only the media event. With neither set, it is reported as a
							// removable disk.
							if ((dbcul_flags & 1) > 0)
							{
								DeviceEvents.OnMediaRemoved(this, eventArgs);
							}
							else if ((dbcul_flags & 2) > 0)
							{
								DeviceEvents.OnNetworkRemoved(this, eventArgs);
							}
							else
							{
								DeviceEvents.OnRemovableDiskRemoved(this, eventArgs);
							}
						}
					}
				}
				else if (lParam->dbch_devicetype == 2)
				{
					DeviceEventArgs eventArgs2 = new DeviceEventArgs(FirstDriveFromMask(lParam->dbcul_unitmask) + ":");
					ushort dbcul_flags2 = lParam->dbcul_flags;
					if ((dbcul_flags2 & 1) > 0)
					{
						DeviceEvents.OnMediaInserted(this, eventArgs2);
					}
					else if ((dbcul_flags2 & 2) > 0)
					{
						DeviceEvents.OnNetworkAdded(this, eventArgs2);
					}
					else
					{
						DeviceEvents.OnRemovableDiskAdded(this, eventArgs2);
					}
				}
			}
		}

		/// <summary>
		/// Returns the letter for the lowest set bit, so only one drive is reported even if several
		/// bits are set. For example, mask 0b100 shifts twice, b becomes 2 and the result is "C".
		/// </summary>
		private string FirstDriveFromMask(uint unitmask)
		{
			sbyte b = 0;
			while ((unitmask & 1u) == 0u)
			{
				unitmask >>= 1;
				b += 1;
				// Caps the search at 26 shifts, so a mask of zero ends the loop and yields the
				// character after 'Z'.
				if (b >= 26)
				{
					break;
				}
			}
			return char.ToString((char)(b + 65));
		}
	}

	public sealed class DeviceEvents
	{
		private static EventHandler<DeviceEventArgs> _MediaInserted;

		private static EventHandler<DeviceEventArgs> _MediaRemoved;

		private static EventHandler<DeviceEventArgs> _NetworkAdded;

		private static EventHandler<DeviceEventArgs> _NetworkRemoved;

		private static EventHandler<DeviceEventArgs> _RemovableDiskAdded;

		private static EventHandler<DeviceEventArgs> _RemovableDiskRemoved;

		/// <summary>
		/// The static initialiser ties the watcher's window to whichever thread first touches
		/// DeviceEvents. That thread must pump messages for any event to fire.
		/// </summary>
		private static DeviceWatcher fDeviceWatcher = new DeviceWatcher();

		public static event EventHandler<DeviceEventArgs> MediaInserted
		{
			// Synchronized static accessors lock on the type, so concurrent subscribe and
			// unsubscribe calls cannot lose a handler.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_MediaInserted = (EventHandler<DeviceEventArgs>)Delegate.Combine(_MediaInserted, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_MediaInserted = (EventHandler<DeviceEventArgs>)Delegate.Remove(_MediaInserted, value);
			}
		}

		public static event EventHandler<DeviceEventArgs> MediaRemoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_MediaRemoved = (EventHandler<DeviceEventArgs>)Delegate.Combine(_MediaRemoved, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_MediaRemoved = (EventHandler<DeviceEventArgs>)Delegate.Remove(_MediaRemoved, value);
			}
		}

		public static event EventHandler<DeviceEventArgs> NetworkAdded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_NetworkAdded = (EventHandler<DeviceEventArgs>)Delegate.Combine(_NetworkAdded, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_NetworkAdded = (EventHandler<DeviceEventArgs>)Delegate.Remove(_NetworkAdded, value);
			}
		}

		public static event EventHandler<DeviceEventArgs> NetworkRemoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_NetworkRemoved = (EventHandler<DeviceEventArgs>)Delegate.Combine(_NetworkRemoved, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_NetworkRemoved = (EventHandler<DeviceEventArgs>)Delegate.Remove(_NetworkRemoved, value);
			}
		}

		public static event EventHandler<DeviceEventArgs> RemovableDiskAdded
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_RemovableDiskAdded = (EventHandler<DeviceEventArgs>)Delegate.Combine(_RemovableDiskAdded, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_RemovableDiskAdded = (EventHandler<DeviceEventArgs>)Delegate.Remove(_RemovableDiskAdded, value);
			}
		}

		public static event EventHandler<DeviceEventArgs> RemovableDiskRemoved
		{
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				_RemovableDiskRemoved = (EventHandler<DeviceEventArgs>)Delegate.Combine(_RemovableDiskRemoved, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				_RemovableDiskRemoved = (EventHandler<DeviceEventArgs>)Delegate.Remove(_RemovableDiskRemoved, value);
			}
		}

		internal static void OnMediaInserted(object sender, DeviceEventArgs ea)
		{
			// The delegate is copied first, so a handler removed on another thread between the
			// null check and the call cannot cause a null invocation. Every On* method uses this
			// pattern.
			EventHandler<DeviceEventArgs> handler = _MediaInserted;
			if (handler != null)
			{
				handler(sender, ea);
			}
		}

		internal static void OnMediaRemoved(object sender, DeviceEventArgs ea)
		{
			EventHandler<DeviceEventArgs> handler = _MediaRemoved;
			if (handler != null)
			{
				handler(sender, ea);
			}
		}

		internal static void OnNetworkAdded(object sender, DeviceEventArgs ea)
		{
			EventHandler<DeviceEventArgs> handler = _NetworkAdded;
			if (handler != null)
			{
				handler(sender, ea);
			}
		}

		internal static void OnNetworkRemoved(object sender, DeviceEventArgs ea)
		{
			EventHandler<DeviceEventArgs> handler = _NetworkRemoved;
			if (handler != null)
			{
				handler(sender, ea);
			}
		}

		internal static void OnRemovableDiskAdded(object sender, DeviceEventArgs ea)
		{
			EventHandler<DeviceEventArgs> handler = _RemovableDiskAdded;
			if (handler != null)
			{
				handler(sender, ea);
			}
		}

		internal static void OnRemovableDiskRemoved(object sender, DeviceEventArgs ea)
		{
			EventHandler<DeviceEventArgs> handler = _RemovableDiskRemoved;
			if (handler != null)
			{
				handler(sender, ea);
			}
		}
	}
}
