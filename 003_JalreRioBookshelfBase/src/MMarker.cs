/*
 * Wraps an engine marker held through a MarkerHandle and exposes its identity, label, sharing
 * state, visibility, rating and highlight count as properties. Every member reaches the native
 * marker through MarkerHandle.op_MemberSelection, so each read goes to the engine rather than to
 * cached state. The Label and Visible setters instead pass the handle's h field to Module1
 * functions. Dispose resets the handle without default release and then disposes it.
 */
using System;
using System.Runtime.InteropServices;
using ViewLib;

namespace JalreRio.Bookshelf.Base
{
	public partial class MMarker : IDisposable
	{
		/// <summary>
		/// Held for the life of this object; it is reset and disposed only in Dispose(true).
		/// </summary>
		private readonly MarkerHandle fMarker;
		/// <summary>
		/// Takes ownership of the marker handed over by the engine.
		/// </summary>
		internal unsafe MMarker(dorrezo.Marker* inMarker)
		{
			this.fMarker = new MarkerHandle(inMarker);
		}
		public unsafe string ID => MarkerHandle.op_MemberSelection(this.fMarker)->GetID();
		public unsafe string Label
		{
			get { return MarkerHandle.op_MemberSelection(this.fMarker)->GetLabel(); }
			set { Module1.SetMarkerLabel(MarkerHandle.op_MemberSelection(this.fMarker)->h, value); }
		}
		public unsafe string Owner => MarkerHandle.op_MemberSelection(this.fMarker)->GetOwner();

		private unsafe void ReleaseMarker()
		{
			this.fMarker.Reset(defaultRelease: false);
		}

		public unsafe void Share()
		{
			MarkerHandle.op_MemberSelection(this.fMarker)->Share();
		}

		public unsafe void Unshare()
		{
			MarkerHandle.op_MemberSelection(this.fMarker)->Unshare();
		}

		public unsafe void Unsubscribe()
		{
			MarkerHandle.op_MemberSelection(this.fMarker)->Unsubscribe();
		}

		public unsafe bool HasHighlights
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MarkerHandle.op_MemberSelection(this.fMarker)->GetHighlightCount() != 0;
			}
		}

		public unsafe int HighlightCount => (int)MarkerHandle.op_MemberSelection(this.fMarker)->GetHighlightCount();

		public unsafe bool Active
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MarkerHandle.op_MemberSelection(this.fMarker)->IsActive();
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Only true reaches the engine, through Activate; assigning false leaves the
				// marker unchanged.
				if (value) MarkerHandle.op_MemberSelection(this.fMarker)->Activate();
			}
		}

		public unsafe bool Visible
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MarkerHandle.op_MemberSelection(this.fMarker)->IsVisible();
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				// Goes through Module1 with the raw handle h instead of a marker method, as the
				// Label setter does.
				Module1.SetMarkerVisible(MarkerHandle.op_MemberSelection(this.fMarker)->h, value);
			}
		}

		public unsafe bool FriendsOnly
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MarkerHandle.op_MemberSelection(this.fMarker)->IsFriendsOnly();
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				MarkerHandle.op_MemberSelection(this.fMarker)->SetFriendsOnly(value);
			}
		}

		public unsafe int Rating
		{
			get
			{
				return MarkerHandle.op_MemberSelection(this.fMarker)->GetRating();
			}
			set
			{
				MarkerHandle.op_MemberSelection(this.fMarker)->SetRating(value);
			}
		}

		public unsafe bool IsMine
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				MarkerType val = MarkerHandle.op_MemberSelection(this.fMarker)->GetType();
				// NORMAL, SHARED and OLD_IMPORT give true; SUBSCRIBED and any other type give
				// false, so a subscribed marker is never IsMine.
				return val == MarkerType.NORMAL || val == MarkerType.SHARED || val == MarkerType.OLD_IMPORT;
			}
		}

		/// <summary>
		/// Each of these type checks matches exactly one MarkerType, so IsNormal, IsShared and
		/// IsOldImport together agree with IsMine.
		/// </summary>
		public unsafe bool IsNormal
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MarkerHandle.op_MemberSelection(this.fMarker)->GetType() == MarkerType.NORMAL;
			}
		}

		public unsafe bool IsSubscribed
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MarkerHandle.op_MemberSelection(this.fMarker)->GetType() == MarkerType.SUBSCRIBED;
			}
		}

		public unsafe bool IsShared
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MarkerHandle.op_MemberSelection(this.fMarker)->GetType() == MarkerType.SHARED;
			}
		}

		public unsafe bool IsOldImport
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return MarkerHandle.op_MemberSelection(this.fMarker)->GetType() == MarkerType.OLD_IMPORT;
			}
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if (disposing)
			{
				try
				{
					// The reset with defaultRelease false runs first, and the finally still
					// disposes the handle if the reset throws.
					ReleaseMarker();
				}
				finally
				{
					this.fMarker.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(disposing: true);
			GC.SuppressFinalize(this);
		}
	}
}
