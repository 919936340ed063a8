/*
 * Turns engine notifications, each an integer note code plus an untyped payload pointer, into .NET
 * events on the wrapper classes. Notes holds the code ranges and two readers that pull a 28-byte
 * string block or an int from a byte offset in the payload. Each Notify method checks its own
 * range and returns without raising anything for other codes. MarkersObserver first passes a note
 * to the shared highlight dispatch and only tries its marker codes when that declines. The
 * constructors shown keep their native object and build an EventObserverHandle over the new
 * instance.
 */
using System;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// Engine notes for highlights, markers, downloads, note sharing, the log and preferences.
	/// String payloads are 28-byte string blocks; a download payload holds the asset URL @0, a
	/// message or file path @28, and the byte position @56 and total @60.
	/// </summary>
	internal static class Notes
	{
		internal const int HighlightChanged = 1020, HighlightAdded = 1021, HighlightRemoved = 1022;
		internal const int MarkerChanged = 1030, MarkerAdded = 1031, MarkerRemoved = 1032;
		/// <summary>
		/// An inclusive range of 15 codes, 1040 to 1054, which MAssetDownload.Notify turns into
		/// switch cases 0 to 14.
		/// </summary>
		internal const int DownloadFirst = 1040, DownloadLast = 1054;
		/// <summary>
		/// These seven codes, 1060 to 1066, are the ones MMarkerDatabase.Notify switches on.
		/// </summary>
		internal const int WebServiceStarted = 1060, WebServiceReady = 1061, WebServiceRunTasks = 1062, WebServiceFailed = 1063,
			SubscribeFailed = 1064, SubscribeSuccess = 1065, WebServiceConflict = 1066;
		internal const int LogMessage = 1070;
		internal const int PrefsFirst = 1080;

		/// <summary>
		/// Offsets are in bytes from the start of the payload, so 0 and 28 address the first and
		/// second string blocks. A null payload gives an empty string without reading memory.
		/// </summary>
		internal static unsafe string Text(void* ioParam, int inOffset)
		{
			return ioParam == null ? string.Empty : Module1.fmt((ManagedBlock28*)((byte*)ioParam + inOffset));
		}

		/// <summary>
		/// Used for the download byte counts at offsets 56 and 60; a null payload reads as 0.
		/// </summary>
		internal static unsafe int Int(void* ioParam, int inOffset)
		{
			return ioParam == null ? 0 : *(int*)((byte*)ioParam + inOffset);
		}

		/// <summary>
		/// Raises the highlight event of a highlight note; false for any other note.
		/// </summary>
		internal static unsafe bool Highlight(object sender, int inNote, void* ioParam, EventHandler<HighlightEventArgs> changed,
			EventHandler<HighlightEventArgs> added, EventHandler<HighlightEventArgs> removed)
		{
			// The handler is picked before the range check. For a code such as 1031 it comes out
			// null, but the check below returns false first, so MarkersObserver goes on to its
			// marker codes.
			EventHandler<HighlightEventArgs> handler = inNote == HighlightChanged ? changed : inNote == HighlightAdded ? added : inNote == HighlightRemoved ? removed : null;
			if (inNote < HighlightChanged || inNote > HighlightRemoved)
				return false;
			// Returns true even with no subscriber, so an in-range highlight note counts as
			// handled and callers stop dispatching it.
			if (handler != null)
				handler(sender, new HighlightEventArgs(Text(ioParam, 0)));
			return true;
		}
	}

	public partial class MSingleBookCollection
	{
		public unsafe void Notify(int inNote, void* ioParam)
		{
			// The result is ignored, so any note outside 1020 to 1022 is dropped here.
			Notes.Highlight(this, inNote, ioParam, highlightChangedHandler, highlightAddedHandler, highlightRemovedHandler);
		}
	}

	public sealed partial class MarkersObserver
	{
		private MarkersObserver()
		{
			fObserver = new EventObserverHandle(this);
		}

		/// <summary>
		/// A marker note carries the marker (null for a change to many markers at once).
		/// </summary>
		public unsafe void Notify(int inNote, void* ioParam)
		{
			// Highlight notes are consumed first; only codes the highlight dispatch declines reach
			// the marker range check.
			if (Notes.Highlight(this, inNote, ioParam, highlightChangedHandler, highlightAddedHandler, highlightRemovedHandler))
				return;
			if (inNote < Notes.MarkerChanged || inNote > Notes.MarkerRemoved)
				return;
			// The MMarker wraps the result of CopyMarker rather than the payload pointer itself. A
			// null payload gives a null marker and an empty ID.
			MMarker marker = ioParam == null ? null : new MMarker(Module1.CopyMarker((dorrezo.Marker*)ioParam));
			MarkerEventArgs e = new MarkerEventArgs(marker, marker == null ? string.Empty : marker.ID);
			// Anything in range that is neither 1030 nor 1031 must be 1032, so the last branch
			// raises MarkerRemoved.
			if (inNote == Notes.MarkerChanged)
				raise_MarkerChanged(this, e);
			else if (inNote == Notes.MarkerAdded)
				raise_MarkerAdded(this, e);
			else
				raise_MarkerRemoved(this, e);
		}
	}

	public partial class MMarkerDatabase
	{
		private unsafe MMarkerDatabase()
		{
			fMdb = Module1.MarkersDatabaseInstance();
			fObserver = new EventObserverHandle(this);
		}

		public unsafe void Notify(int inNote, void* ioParam)
		{
			// Codes outside 1060 to 1066 match no case and raise nothing.
			switch (inNote)
			{
				case Notes.WebServiceStarted: raise_WebServiceStarted(this, EventArgs.Empty); break;
				case Notes.WebServiceReady: raise_WebServiceReady(this, EventArgs.Empty); break;
				case Notes.WebServiceRunTasks: raise_WebServiceRunTasks(this, EventArgs.Empty); break;
				case Notes.WebServiceFailed: raise_WebServiceFailed(this, new WebServiceFailedEventArgs(Notes.Text(ioParam, 0))); break;
				case Notes.SubscribeFailed: raise_SubscribeFailed(this, new WebServiceFailedEventArgs(Notes.Text(ioParam, 0))); break;
				case Notes.SubscribeSuccess: raise_SubscribeSuccess(this, EventArgs.Empty); break;
				// A conflict note with a null payload raises no event, since there is no conflict
				// list to wrap.
				case Notes.WebServiceConflict:
					if (ioParam != null)
						raise_WebServiceConflict(this, new MNoteSharingConflicts((std.ConflictList*)ioParam));
					break;
			}
		}
	}

	public partial class MAssetDownload
	{
		private unsafe MAssetDownload()
		{
			fAD = Module1.AssetDownloadQueue();
			fObserver = new EventObserverHandle(this);
		}

		/// <summary>
		/// Notes 1040 to 1054 map, in order, onto BusyChanged, HistoryChanged, DownloadPause,
		/// DownloadResume, DownloadAdded, DownloadStarted, DownloadEnded, DownloadStatusChanged,
		/// DownloadSuccess, DownloadCanceled, DownloadFailed, AssetWillBeInstalled,
		/// FileWillBeInstalled, FileWasInstalled and AssetInstallFinished.
		/// </summary>
		public unsafe void Notify(int inNote, void* ioParam)
		{
			if (inNote < Notes.DownloadFirst || inNote > Notes.DownloadLast)
				return;
			// Both strings are read for every download note, even 1040 to 1043, whose events carry
			// no data. A null payload yields two empty strings.
			string url = Notes.Text(ioParam, 0), text = Notes.Text(ioParam, 28);
			DownloadEventArgs d = new DownloadEventArgs(url, text);
			// Built only for codes 1051 to 1054 (cases 11 to 14). An empty path at offset 28 gives
			// a null file reference; for example, 1053 with a path there wraps that path in an
			// MOFileRef for FileWasInstalled.
			AssetInstallEventArgs a = inNote > 1050 ? new AssetInstallEventArgs(url, text.Length > 0 ? new MOFileRef(text) : null) : null;
			// The case index is the offset from 1040; for example, 1047 minus 1040 is 7, the
			// progress case.
			switch (inNote - Notes.DownloadFirst)
			{
				case 0: raise_BusyChanged(this, EventArgs.Empty); break;
				case 1: raise_HistoryChanged(this, EventArgs.Empty); break;
				case 2: raise_DownloadPause(this, EventArgs.Empty); break;
				case 3: raise_DownloadResume(this, EventArgs.Empty); break;
				case 4: raise_DownloadAdded(this, d); break;
				case 5: raise_DownloadStarted(this, d); break;
				case 6: raise_DownloadEnded(this, d); break;
				// Progress carries the URL and the two ints at offsets 56 and 60, not the text at
				// offset 28.
				case 7: raise_DownloadStatusChanged(this, new DownloadProgressEventArgs(url, Notes.Int(ioParam, 56), Notes.Int(ioParam, 60))); break;
				case 8: raise_DownloadSuccess(this, d); break;
				case 9: raise_DownloadCanceled(this, d); break;
				case 10: raise_DownloadFailed(this, d); break;
				case 11: raise_AssetWillBeInstalled(this, a); break;
				case 12: raise_FileWillBeInstalled(this, a); break;
				case 13: raise_FileWasInstalled(this, a); break;
				case 14: raise_AssetInstallFinished(this, a); break;
			}
		}
	}
}
