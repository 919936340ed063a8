using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// The titles of the chosen collections (categories), narrowed by the bookshelf search when one
	/// is set and sorted by a column (Title, Author or Kind). Download and copy progress reaches
	/// the row of the book concerned.
	/// </summary>
	public class AssetTitlesViewModel : ViewModelBase
	{
		private readonly ObservableCollection<AssetItemViewModel> fItems = new ObservableCollection<AssetItemViewModel>();
		private ArrayList fCategories;
		private MSearchTerms fSearchTerms;
		private AssetItemViewModel fCurrentItem;
		private string fSortField = "Title";
		private RelayCommand fSortCommand, fActivateCommand, fShowInfoCommand;

		public AssetTitlesViewModel()
		{
			MAssetDownload ad = MAssetDownload.Instance;
			ad.DownloadAdded += EventHandlerUtils.MakeWeak<DownloadEventArgs>(OnDownloadAdded, eh => ad.DownloadAdded -= eh);
			ad.DownloadStarted += EventHandlerUtils.MakeWeak<DownloadEventArgs>((s, e) => Row(e.AssetURL, r => r.OnDownloadStarted(e)), eh => ad.DownloadStarted -= eh);
			ad.DownloadStatusChanged += EventHandlerUtils.MakeWeak<DownloadProgressEventArgs>((s, e) => Row(e.AssetURL, r => r.OnDownloadProgress(e)), eh => ad.DownloadStatusChanged -= eh);
			ad.DownloadSuccess += EventHandlerUtils.MakeWeak<DownloadEventArgs>((s, e) => Row(e.AssetURL, r => r.OnDownloadSuccess(e)), eh => ad.DownloadSuccess -= eh);
			ad.DownloadCanceled += EventHandlerUtils.MakeWeak<DownloadEventArgs>((s, e) => Row(e.AssetURL, r => r.OnDownloadCanceled(e)), eh => ad.DownloadCanceled -= eh);
			ad.DownloadFailed += EventHandlerUtils.MakeWeak<DownloadEventArgs>((s, e) => Row(e.AssetURL, r => r.OnDownloadError(e)), eh => ad.DownloadFailed -= eh);
			ad.HistoryChanged += EventHandlerUtils.MakeWeak<EventArgs>((s, e) => { if (ShowsDownloads) Refresh(); }, eh => ad.HistoryChanged -= eh);
			CopyFileController cfc = CopyFileController.Instance;
			cfc.CopyFileAdded += EventHandlerUtils.MakeWeak<CopyFileEventArgs>((s, e) => Row(e.AssetURL, r => r.OnCopyFileActive()), eh => cfc.CopyFileAdded -= eh);
			cfc.CopyFileStarted += EventHandlerUtils.MakeWeak<CopyFileEventArgs>((s, e) => Row(e.AssetURL, r => r.OnCopyFileStarted(e)), eh => cfc.CopyFileStarted -= eh);
			cfc.CopyFileProgress += EventHandlerUtils.MakeWeak<CopyFileProgressEventArgs>((s, e) => Row(e.AssetURL, r => r.OnCopyFileProgress(e)), eh => cfc.CopyFileProgress -= eh);
			cfc.CopyFileSuccess += EventHandlerUtils.MakeWeak<CopyFileEventArgs>((s, e) => Row(e.AssetURL, r => r.OnCopyFileSuccess(e)), eh => cfc.CopyFileSuccess -= eh);
			cfc.CopyFileCanceled += EventHandlerUtils.MakeWeak<CopyFileEventArgs>((s, e) => Row(e.AssetURL, r => r.OnCopyFileCanceled(e)), eh => cfc.CopyFileCanceled -= eh);
			cfc.CopyFileFailed += EventHandlerUtils.MakeWeak<CopyFileEventArgs>((s, e) => Row(e.AssetURL, r => r.OnCopyFileFailed(e)), eh => cfc.CopyFileFailed -= eh);
		}

		public ObservableCollection<AssetItemViewModel> Items { get { return fItems; } }

		public AssetItemViewModel CurrentItem
		{
			get { return fCurrentItem; }
			set
			{
				if (fCurrentItem != value)
				{
					fCurrentItem = value;
					OnPropertyChanged("CurrentItem");
				}
			}
		}

		/// <summary>The chosen categories; those that are highlighters also filter the highlights shown in the details.</summary>
		public ArrayList Filter { get { return fCategories; } }

		public bool SearchIsSet { get { return fSearchTerms != null && !fSearchTerms.IsEmpty(); } }

		/// <summary>Setting terms searches the chosen categories; empty terms show them all again.</summary>
		public MSearchTerms SearchTerms
		{
			get { return fSearchTerms; }
			set
			{
				fSearchTerms = value;
				if (SearchIsSet)
					MRecentSearches.Instance.AddRecentlySearched(fSearchTerms.Smart, "bookshelf");
				OnPropertyChanged("SearchTerms");
				Refresh();
			}
		}

		public string SortField { get { return fSortField; } }

		/// <summary>Sorts by the column named in the parameter.</summary>
		public ICommand SortCommand
		{
			get { return fSortCommand ?? (fSortCommand = new RelayCommand(p => Sort(p as string ?? "Title"))); }
		}

		/// <summary>Opens the current title, at the search hits when a search is set.</summary>
		public ICommand ActivateCommand
		{
			get { return fActivateCommand ?? (fActivateCommand = new RelayCommand(p => ViewManager.ActivateLink(fCurrentItem.Data.URL, SearchIsSet ? fSearchTerms : null), p => fCurrentItem != null)); }
		}

		public ICommand ShowInfoCommand
		{
			get { return fShowInfoCommand ?? (fShowInfoCommand = new RelayCommand(p => ViewManager.ShowAssetInfo(fCurrentItem), p => fCurrentItem != null)); }
		}

		/// <summary>
		/// Shows the titles of the given categories (MNavTreeItem); null empties the list.
		/// </summary>
		public void SetCategories(ArrayList categories)
		{
			fCategories = categories;
			Refresh();
		}

		/// <summary>
		/// A collection's content changed (e.g. titles dropped into it): reloads when it is shown.
		/// </summary>
		public void NotifyCategoryChanged(MNavTreeItem item)
		{
			if (fCategories == null || item == null)
				return;
			foreach (MNavTreeItem cat in fCategories)
			{
				if (cat.CategoryID == item.CategoryID)
				{
					Refresh();
					return;
				}
			}
		}

		private bool ShowsDownloads
		{
			get
			{
				if (fCategories != null)
					foreach (MNavTreeItem cat in fCategories)
						if (cat.IsDownloadsCategory)
							return true;
				return false;
			}
		}

		/// <summary>
		/// Rebuilds the rows from the book list of the categories and the search; the current title
		/// stays current while it is still listed.
		/// </summary>
		private void Refresh()
		{
			string currentURL = fCurrentItem != null ? fCurrentItem.Data.URL : null;
			List<AssetItemViewModel> rows = new List<AssetItemViewModel>();
			if (fCategories != null && fCategories.Count > 0)
			{
				using (MBookListManager manager = new MBookListManager())
				{
					manager.Categories = fCategories;
					if (SearchIsSet)
					{
						manager.SearchTerms = fSearchTerms;
						manager.BuildSmartResults();
					}
					manager.BuildResults();
					foreach (MNavTreeItem item in manager.BookList())
						rows.Add(new AssetItemViewModel(item));
				}
			}
			rows.Sort((a, b) => a.CompareTo(b, fSortField));
			fItems.Clear();
			AssetItemViewModel current = null;
			foreach (AssetItemViewModel row in rows)
			{
				fItems.Add(row);
				if (currentURL != null && row.Data.URL.Equals(currentURL))
					current = row;
			}
			CurrentItem = current;
		}

		private void Sort(string field)
		{
			fSortField = field;
			List<AssetItemViewModel> rows = new List<AssetItemViewModel>(fItems);
			rows.Sort((a, b) => a.CompareTo(b, field));
			AssetItemViewModel current = fCurrentItem;
			fItems.Clear();
			foreach (AssetItemViewModel row in rows)
				fItems.Add(row);
			CurrentItem = current;
			OnPropertyChanged("SortField");
		}

		private void OnDownloadAdded(object sender, DownloadEventArgs e)
		{
			if (ShowsDownloads && FindRow(e.AssetURL) == null)
				Refresh();
			Row(e.AssetURL, r => r.OnDownloadActive());
		}

		private AssetItemViewModel FindRow(string url)
		{
			foreach (AssetItemViewModel row in fItems)
				if (row.Data.URL.Equals(url, StringComparison.OrdinalIgnoreCase))
					return row;
			return null;
		}

		private void Row(string url, Action<AssetItemViewModel> action)
		{
			AssetItemViewModel row = url != null ? FindRow(url) : null;
			if (row != null)
				action(row);
		}
	}
}
