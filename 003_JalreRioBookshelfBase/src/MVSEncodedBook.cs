using System;
using System.Collections;
using System.IO;

namespace JalreRio.Bookshelf.Base
{
	public partial class MLormeFen : IDisposable 
	{
		public event EventHandler<EventArgs> BookRefReleasing;

		/// <summary>
		/// Values are WeakReference objects keyed by URL, so a cached book can still be collected
		/// while its entry remains.
		/// </summary>
		private static Hashtable fNameBookMap;
		private readonly BookInfoHandle fInfo;
		private bool fHasPageNumbers;
		unsafe internal LormeFen* LormeFenRef()
		{
			return fInfo.Get()->Get();
		}

		unsafe internal void ReleaseBookRef(bool notify)
		{
			EventHandler<EventArgs> handler;
			// The event fires only when notify is true and a native book is still attached.
			if (fInfo.HasRef() && LormeFenRef() != null && notify)
			{

				EventArgs e = EventArgs.Empty;

				handler = BookRefReleasing;

				if(handler != null)
				{
					handler(this,e);
				}
			}
		}

		unsafe internal void GetSharedPtr(boost.NativeBook* outShared)
		{
			LormeFen.GetSharedPtr(outShared, this.fInfo.Get());
		}

		public static void ReleaseBook(string inURL)
		{
			// A null map or an unknown URL makes this a no-op.
			if (fNameBookMap != null && fNameBookMap.ContainsKey(inURL) )
			{
				WeakReference reference = fNameBookMap[inURL] as WeakReference;

				if (reference.IsAlive)
				{
					// The target can be collected after IsAlive returns true, so the null check
					// below is still needed.
					MLormeFen book = reference.Target as MLormeFen;

					if(book != null && book.HasBookRef)
					{
						book.ReleaseBookRef(true);
					}
				}

				// The entry is removed even when the book was already collected or had no native
				// reference.
				fNameBookMap.Remove(inURL);
			}
		}

		public bool HasPageNumbers
		{
			get { return fHasPageNumbers; }
		}

		unsafe public bool ShowOutline
		{
			get { return LormeFenRef()->fMetadata.GetShowOutline(); }
			set { LormeFenRef()->fMetadata.SetShowOutline(value); }
		}

		unsafe public int PrintDRMLimit 
		{
			get { return LormeFenRef()->fMetadata.GetPrintLimit();}
		}

		unsafe public int CopyDRMLimit 
		{
			get { return LormeFenRef()->fMetadata.GetCopyLimit();}
		}

		unsafe public int DRMVersion 
		{
			get { return LormeFenRef()->fMetadata.GetVersion();}
		}

		unsafe public bool HasBookRef
		{
			get { return (fInfo.HasRef() && LormeFenRef() != null);}
		}

		unsafe public bool AlwaysOpenAsQuickReference
		{
			// Returns false rather than dereferencing when no native book is attached.
			get { return (fInfo.HasRef() && LormeFenRef() != null) ? LormeFenRef()->fMetadata.PrefersQuickRef() : false; }
		}

		unsafe public SectionInfo GetSection(MVSTILink link)
		{
			// Lookup order is ID, then Outline, ElementID, Annotation, Page. A non-empty ID that
			// does not resolve skips every other field and yields an empty SectionInfo.
			if(link.ID != null && link.ID.Length > 0)
			{
				// ID is the most specific (deep link) answer.
				string id = link.ID;
				int elementID = GetElementIDForID(id);

				if(elementID >= 0)
				{
					return GetSectionForElementID(elementID);
				}
			}
			else if(link.Outline != null && link.Outline.Length > 0)
			{
				// Outline is more specific than PDF.
				return GetSectionForOutline(link.Outline);
			}
			else if(link.ElementID > -1)
			{
				return GetSectionForElementID(link.ElementID);
			}
			else if(link.Annotation != null)
			{
				return GetSectionForAnnotation(link.Annotation);
			}
			else if(link.Page != null)
			{
				return GetSectionForPage(link.Page);
			}

			// Reached when no field is usable; callers get a default SectionInfo rather than null.
			return new SectionInfo();
		}

		unsafe public SectionInfo GetSectionForID(string inID)
		{
			int elementID = GetElementIDForID(inID);

			if (elementID >= 0)
			{
				return GetSectionForElementID(elementID);
			}

			return new SectionInfo();
		}

		unsafe public SectionInfo GetSectionForElementID(Int32 inElementID)
		{
			SectionInfo	theAnswer = new SectionInfo();
			// ElementID is set even when no book is attached; SectionID then keeps its default.
			theAnswer.ElementID = inElementID;

			if(fInfo.HasRef() && LormeFenRef() != null)
			{
				theAnswer.SectionID = LormeFenRef()->GetSectionIDForElementID(inElementID);
			}

			return theAnswer;
		}

		unsafe public bool RequiresNewVersion()
		{
			return fInfo.HasRef() && LormeFenRef() != null && LormeFenRef()->fMetadata.RequiresNewerVersion();
		}

		unsafe public bool PrefersNewVersion()
		{
			return fInfo.HasRef() && LormeFenRef() != null && LormeFenRef()->fMetadata.RequiresNewerVersion();
		}

		unsafe private static MLormeFen OpenBook (boost.NativeBook* book) //throws VBException
		{
			// An invalid native file handle is reported as FileNotFoundException, with a message
			// asking for the content disc.
			bool isNull = !book->Get()->fFile.IsValid();

			if (isNull)
			{
				throw new FileNotFoundException("Unable to open the specified book. If you have not inserted your content disc, \n" +
												"please put it in the drive now.  Once your computer recognizes the disc you can \n" +
												"try to open the book again.");
			}
			else
			{
				return new MLormeFen(book);
			}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Cleanup anything allocated by us in this class that is
					// not reference counted.

					Cleanup();
				}
				finally
				{
					// Free anything serialized or marshalled that we may have done
					// in this class.
					fInfo.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	};



	public partial class MSearchResults : System.IDisposable
	{
		private readonly SearchResultsHandle fSearchResults;
		unsafe internal LormeFen.SearchResults* SearchResultsRef()
		{
			return fSearchResults.Get();
		}
		unsafe private void Cleanup()
		{
			fSearchResults.Reset(0);
		}

		unsafe public int BookHitCount
		{
			// Returns 0 when no native results are held instead of dereferencing.
			get { return fSearchResults.HasRef() ? (int)fSearchResults.Get()->fSearchResults.BookHitCount() : 0; }
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Cleanup anything allocated by us in this class that is
					// not reference counted.
					Cleanup();
				}
				finally
				{
					// Free anything serialized or marshalled that we may have done
					// in this class.
					fSearchResults.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	};


	public partial class MNavTreeItem: IDisposable
	{
		private readonly BoostHandle fItem;
		private string fSortTitle;
		unsafe private void Cleanup()
		{
			// The marker is dropped before the native item is reset, so it is never left pointing
			// at a released item.
			fMarker = null;
			fItem.Reset(0);
		}

		unsafe public int MetaAssetID
		{
			get { return (int)fItem.GetRef()->GetMetaAssetID(); }
		}

		unsafe public int CollectionsAssetID
		{
			get { return (int)fItem.GetRef()->GetCollectionsAssetID(); }
		}

		public bool IsPurchasedBooksCategory
		{
			// Exact, case-sensitive match on Title; a null Title throws.
			get { return this.Title.Equals("Purchased Titles");}
		}

		MMarker fMarker;

		public MMarker	Marker
		{
			get{return fMarker;}
		}

		/// <summary>
		/// Returns the native ordering; other must be non-null and still hold its native item.
		/// </summary>
		unsafe public int CompareTitle(MNavTreeItem other)
		{
			return fItem.GetRef()->CompareByTitle2(other.fItem.GetRef());
		}

		unsafe public int CompareAuthor(MNavTreeItem other)
		{
			return fItem.GetRef()->CompareByAuthor(other.fItem.GetRef());
		}

		unsafe public int CompareKind(MNavTreeItem other)
		{
			return fItem.GetRef()->CompareByKind(other.fItem.GetRef());
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Cleanup anything allocated by us in this class that is
					// not reference counted.
					Cleanup();
				}
				finally
				{
					// Free anything serialized or marshalled that we may have done
					// in this class.
					fItem.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	};


	public partial class MTableOfContents : IDisposable
	{
		private readonly TocHandle fTOC;
		MLormeFen fBook;
		unsafe internal TableOfContents* TableOfContentsRef()
		{
			return fTOC.Get();
		}
		unsafe private void Cleanup()
		{
			fTOC.Reset(0);
			// Clearing fBook stops a disposed table of contents from keeping its book reachable.
			fBook = null;
		}

		public MLormeFen	Book
		{
			get{return fBook;}
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				try
				{
					// Cleanup anything allocated by us in this class that is
					// not reference counted.
					Cleanup();
				}
				finally
				{
					// Free anything serialized or marshalled that we may have done
					// in this class.
					fTOC.Dispose();
				}
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	};

}//	closes namespace JalreRio.Bookshelf.Base
