/*
 * Wraps native bookshelf objects for managed callers: value holders for activity records and RGB
 * colours, handles that each own one raw native pointer, and a cursor over a native list of
 * note-sharing conflicts. On each handle, Release hands the pointer out and clears the field, and
 * both Dispose and the finalizer go through FreePointer. The conflict cursor stores only a
 * position and asks native code for the count and the current element on every call, so the native
 * list must stay alive while the event args are used.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Windows.Forms;
using Microsoft.VisualC;
using std;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Immutable record of one activity entry; all four strings are kept exactly as passed, null
	/// included.
	/// </summary>
	public class MActivityInfo
	{
		private string fTimestamp;
		private string fDesc;
		private string fStatus;
		private string fMessage;

		public MActivityInfo(string inTimestamp, string inDesc, string inStatus, string inMessage)
		{
			fTimestamp = inTimestamp;
			fDesc = inDesc;
			fStatus = inStatus;
			fMessage = inMessage;
		}

		public string Timestamp
		{
			get
			{
				return fTimestamp;
			}
		}

		public string Desc
		{
			get
			{
				return fDesc;
			}
		}

		public string Status
		{
			get
			{
				return fStatus;
			}
		}

		public string Message
		{
			get
			{
				return fMessage;
			}
		}
	}

	public sealed partial class MColor
	{
		private byte fR;

		private byte fG;

		private byte fB;

		public byte R
		{
			get
			{
				return fR;
			}
		}

		public byte G
		{
			get
			{
				return fG;
			}
		}

		public byte B
		{
			get
			{
				return fB;
			}
		}

		public MColor(byte R, byte G, byte B)
		{
			fR = R;
			fG = G;
			fB = B;
		}

		/// <summary>
		/// Fills the caller-supplied native colour through MakeOColor and returns that same
		/// pointer, so the call can be nested inside another native call.
		/// </summary>
		internal unsafe OColor* ToOColor(OColor* s)
		{
			NativeMethods.MakeOColor(s, fR, fG, fB);
			return s;
		}

		public static void SetInvertedColorMode([MarshalAs(UnmanagedType.U1)] bool isInverted)
		{
			NativeMethods.SetInvertedColorMode(isInverted);
		}
	}


	internal partial class EventObserverHandle : IDisposable
	{
		private unsafe EventObserver* fPtr;

		public unsafe EventObserverHandle()
		{
			fPtr = null;
		}

		~EventObserverHandle()
		{
			this.Dispose(false);
		}

		public unsafe EventObserver* Get()
		{
			return fPtr;
		}

		/// <summary>
		/// Gives up the pointer: after this Get returns null, and a later Dispose calls FreePointer
		/// with the field already cleared.
		/// </summary>
		public unsafe EventObserver* Release()
		{
			EventObserver* result = fPtr;
			fPtr = null;
			return result;
		}

		/// <summary>
		/// Both the public Dispose and the finalizer land here, and FreePointer runs whatever the
		/// disposing flag is.
		/// </summary>
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			FreePointer();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}

	public partial class MarkerColor
	{
		public string ColorName;

		public MColor ColorValue;

		public MarkerColor(string name, MColor value)
		{
			ColorName = name;
			ColorValue = value;
		}

		/// <summary>
		/// Draws with this marker's own colour and passes false as the last flag of the fuller
		/// overload.
		/// </summary>
		public Image GetColorBox(int width, int height, int left_margin, int top_margin)
		{
			return GetColorBox(width, height, left_margin, top_margin, ColorValue, false);
		}
	}

	internal partial class MarkerHandle : IDisposable
	{
		private unsafe dorrezo.Marker* fPtr;
		~MarkerHandle()
		{
			this.Dispose(false);
		}

		/// <summary>
		/// Every accessor except Release throws ObjectDisposedException while the pointer is null,
		/// for example after Release.
		/// </summary>
		[SpecialName]
		public unsafe static dorrezo.Marker* op_PointerDereference(MarkerHandle inst)
		{
			dorrezo.Marker* result = inst.fPtr;
			if (!(null != result))
			{
				throw new ObjectDisposedException(string.Empty);
			}
			return result;
		}

		public unsafe dorrezo.Marker* GetRef()
		{
			dorrezo.Marker* result = fPtr;
			if (!(null != result))
			{
				throw new ObjectDisposedException(string.Empty);
			}
			return result;
		}

		public unsafe dorrezo.Marker* Release()
		{
			dorrezo.Marker* result = fPtr;
			fPtr = null;
			return result;
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			FreePointer();
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		public unsafe MarkerHandle(dorrezo.Marker* ptr)
		{
			fPtr = ptr;
		}

		[SpecialName]
		public unsafe static dorrezo.Marker* op_MemberSelection(MarkerHandle inst)
		{
			dorrezo.Marker* result = inst.fPtr;
			if (!(null != result))
			{
				throw new ObjectDisposedException(string.Empty);
			}
			return result;
		}

		public unsafe void Reset()
		{
			Reset(null);
		}
	}

	public sealed class MNoteSharingConflicts : EventArgs
	{
		private unsafe std.ConflictList* fConflicts;

		/// <summary>
		/// Zero-based index of the current conflict; Next and Previous undo their step when it
		/// would leave the list.
		/// </summary>
		private int fPos;

		public unsafe int Count
		{
			get
			{
				return (int)NativeMethods.ConflictCount(fConflicts);
			}
		}

		/// <summary>
		/// Counts the current conflict too: with 3 conflicts, fPos 0 gives 3 and the last position
		/// gives 1.
		/// </summary>
		public unsafe int Remaining
		{
			get
			{
				return (int)NativeMethods.ConflictCount(fConflicts) - fPos;
			}
		}

		public unsafe MNoteSharingConflicts(std.ConflictList* conflicts)
		{
			fConflicts = conflicts;
			fPos = 0;
		}

		/// <summary>
		/// Example with 3 conflicts: at fPos 2 the increment gives 3, which is not below the count,
		/// so fPos goes back to 2 and false is returned.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool Next()
		{
			fPos = fPos + 1;
			int num = fPos;
			if (num >= (int)NativeMethods.ConflictCount(fConflicts))
			{
				fPos = num - 1;
				return false;
			}
			return true;
		}

		/// <summary>
		/// At fPos 0 the step gives -1, which is undone, leaving 0 and returning false.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		public bool Previous()
		{
			int num = fPos - 1;
			fPos = num;
			if (num < 0)
			{
				fPos = num + 1;
				return false;
			}
			return true;
		}

		/// <summary>
		/// Reads the int stored at the current position of the native list and asks native code for
		/// that conflict's local highlight.
		/// </summary>
		public unsafe MAnnotation LocalHighlight()
		{
			return new MAnnotation(NativeMethods.GetLocalHighlight(*((int*)NativeMethods.ConflictAt(fConflicts, (uint)fPos))));
		}

		public unsafe MAnnotation ServerHighlight()
		{
			return new MAnnotation(NativeMethods.GetServerHighlight(*((int*)NativeMethods.ConflictAt(fConflicts, (uint)fPos))));
		}

		/// <summary>
		/// Picks the local highlight as the winner for the conflict at the current position;
		/// SetWinnerServer does the same with the server copy.
		/// </summary>
		public unsafe void SetWinnerLocal()
		{
			int num = *((int*)NativeMethods.ConflictAt(fConflicts, (uint)fPos));
			NativeMethods.SetConflictWinner(num, NativeMethods.GetLocalHighlight(num));
		}

		public unsafe void SetWinnerServer()
		{
			int num = *((int*)NativeMethods.ConflictAt(fConflicts, (uint)fPos));
			NativeMethods.SetConflictWinner(num, NativeMethods.GetServerHighlight(num));
		}
	}

	public sealed class WebServiceFailedEventArgs : EventArgs
	{
		private string fMessage;
		public string Message
		{
			get { return fMessage; }
		}
		internal WebServiceFailedEventArgs(string message)
		{
			fMessage = message;
		}
	}
}
