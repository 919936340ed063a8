using System;
using System.Collections;

// Members of the partial book, outline, terms and download wrappers that their callers use.
namespace JalreRio.Bookshelf.Base
{
	public partial class MVBKPictureBook
	{
		public unsafe bool HasPageNumbers
		{
			get { return HasBookRef && Module1.PictureBookHasPages(SharedPtrHandle.op_MemberSelection(fBook)); }
		}

		/// <summary>
		/// Every occurrence of the terms in the page texts, as hits on their pages.
		/// </summary>
		public unsafe MPictureBookSearchResults Search(string inTerms)
		{
			return new MPictureBookSearchResults(Module1.SearchPictureBook(SharedPtrHandle.op_MemberSelection(fBook), inTerms));
		}

		/// <summary>
		/// The root of the book's outline; its children are the top-level entries.
		/// </summary>
		public unsafe MPDFOutlineNode GetOutlineRoot()
		{
			return new MPDFOutlineNode(Module1.PictureBookOutline(SharedPtrHandle.op_MemberSelection(fBook)), URL);
		}

		internal unsafe SharedObject* BookRef() { return SharedPtrHandle.op_MemberSelection(fBook); }
	}

	public partial class MPDFOutlineNode
	{
		public bool HasChildren() { return Children.Count > 0; }

		public unsafe string GetOutlineText() { return IsValid() ? Module1.OutlineText(fNode.Get()) : string.Empty; }

		public unsafe string GetPageLabel() { return IsValid() ? Module1.OutlinePageLabel(fNode.Get()) : string.Empty; }

		public unsafe MPDFLocation GetLocation() { return new MPDFLocation(IsValid() ? Module1.OutlineLocation(fNode.Get()) : null); }

		public string GetURL() { return fBaseURL + "/page/" + GetPageLabel(); }

		public string GetCopyableURL() { return GetURL(); }

		public unsafe MPDFOutlineRole GetRoleType()
		{
			MPDFOutlineRole role;
			return IsValid() && Enum.TryParse(Module1.OutlineRole(fNode.Get()), true, out role) ? role : MPDFOutlineRole.Undefined;
		}
	}

	public partial class MPDFLocation
	{
		internal unsafe MPDFLocation(dorrezo.OPDFLocation* inLocation)
		{
			fLoc = new NativeLocation(inLocation);
		}
	}

	public partial class MTermsManager
	{
		internal unsafe MTermsManager(TermsManager* inManager)
		{
			fMgr = new TermsManagerHandle(inManager);
		}

		/// <summary>
		/// The glossary terms of a book.
		/// </summary>
		public unsafe MTermsManager(MLormeFen inBook)
			: this(Module1.NewTermsManager(inBook.LormeFenRef(), inBook.URL))
		{
			fBook = inBook;
		}

		public unsafe int TermsCount { get { return Module1.TermsCount(TermsManagerHandle.op_MemberSelection(fMgr)); } }

		public unsafe string URL { get { return Module1.TermsURL(TermsManagerHandle.op_MemberSelection(fMgr)); } }

		/// <summary>
		/// Narrows the terms to those whose term or definition holds inText; empty text shows all.
		/// </summary>
		public unsafe void SearchTermsAndDefinitions(string inText) { Module1.SearchTerms(TermsManagerHandle.op_MemberSelection(fMgr), inText); }

		public unsafe int GetTermID(int inIndex) { return Module1.TermID(TermsManagerHandle.op_MemberSelection(fMgr), inIndex); }

		public unsafe string GetTerm(int inIndex) { return Module1.TermText(TermsManagerHandle.op_MemberSelection(fMgr), inIndex, false); }

		public unsafe string GetDefinition(int inIndex) { return Module1.TermText(TermsManagerHandle.op_MemberSelection(fMgr), inIndex, true); }
	}

	public partial class MAssetDownload
	{
		/// <summary>
		/// Queues the assets of a &lt;library&gt; answer; throws XmlException on malformed XML.
		/// </summary>
		unsafe public void AddDownloadsFromXML(string inXML) { Module1.AssetDownloadAddXML(fAD, inXML); }

		unsafe public void Cancel(string inURL) { Module1.AssetDownloadCancel(fAD, inURL); }

		unsafe public bool IsPendingOrActive(string inURL) { return Module1.AssetDownloadPending(fAD, inURL); }
	}
}
