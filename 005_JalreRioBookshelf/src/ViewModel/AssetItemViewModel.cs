/*
 * Wraps one asset entry of the navigation tree for a list view and exposes a lazily built tooltip
 * and thumbnail, a status summary and a progress value. The download and file-copy callbacks drive
 * the summary and progress. Each OnDownload and OnCopyFile method sets IsActive and rewrites
 * Summary. When IsActive turns false it resets Progress, and that clears HasProgress, so one
 * assignment settles all three. Summary shows the tree item's own text until a callback sets it.
 * Thumbnail and Badge are filled together by RefreshThumbnailAndBadge, which runs on the first
 * read of Thumbnail and again after a download succeeds.
 */
using System;
using System.Drawing;
using System.Windows.Input;
using System.Windows.Media;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.View;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	public class AssetItemViewModel : NavTreeItemViewModel
	{
		#region Fields
		
		private MToolTip fToolTip;
		private ImageSource fThumbnail;
		// For the thumbnail badge image
		private ImageSource fBadge;
		private string fSummary;
		private bool fHasProgress;
		private float fProgress;
		private bool fIsActive;
		private RelayCommand fCancelCommand;
		
		#endregion Fields
		
		// Fields names from the Nav tree that we would like to sort on
		private readonly string KIND = "Kind";
		/// <summary>
		/// Both keys are compared against the field argument of CompareTo; any other value falls
		/// through to title ordering.
		/// </summary>
		private readonly string AUTHOR = "Author";
		
		/// <summary>
		/// If the item's URL is already queued or downloading when this view model is created, it
		/// starts in the pending state.
		/// </summary>
		public AssetItemViewModel(MNavTreeItem item)
			: base(item)
		{
			AllowDrag = true;
			
			if (MAssetDownload.Instance.IsPendingOrActive(item.URL))
			{
				OnDownloadActive();
			}
		}
		
		public MToolTip OToolTip
		{
			get
			{
				// Created on first read with a 400 by 400 rectangle and reused after that.
				if (fToolTip == null)
				{
					fToolTip = fItem.CreateToolTip(new Rectangle(0, 0, 400, 400));
				}
				
				return fToolTip;
			}
		}

		public ImageSource Thumbnail
		{
			get
			{
				// Null means not built yet. Badge is filled by the same call, so Badge reads null
				// until Thumbnail has been read or a download has succeeded.
				if (fThumbnail == null)
				{
					RefreshThumbnailAndBadge();
				}
				
				return fThumbnail;
			}
		}
		
		public ImageSource Badge
		{
			get
			{
				return fBadge;
			}
		}		
		
		public string Author
		{
			get
			{
				return fItem.Author;
			}
		}
		
		public string Summary
		{
			get
			{
				// A null or empty stored summary shows the tree item's own summary text, so
				// callbacks override it only once they have run.
				if (string.IsNullOrEmpty(fSummary))
				{
					return fItem.SummaryText;
				}
				else
				{
					return fSummary;
				}
			}
			private set
			{
				fSummary = value;
				OnPropertyChanged("Summary");
			}
		}
		
		public bool HasProgress
		{
			get
			{
				return fHasProgress;
			}
			private set
			{
				// The change is raised only when the value actually flips, so repeated progress
				// updates don't re-notify.
				if (fHasProgress != value)
				{
					fHasProgress = value;
					OnPropertyChanged("HasProgress");
				}
			}
		}
		
		public float Progress
		{
			get
			{
				return fProgress;
			}
			private set
			{
				fProgress = value;
				OnPropertyChanged("Progress");
				
				// Zero or a negative value hides the progress indicator, and any positive fraction
				// shows it, so the first progress callback with a known total switches it on.
				if (fProgress <= 0)
				{
					HasProgress = false;
				}
				else
				{
					HasProgress = true;
				}
			}
		}
		
		public bool IsActive
		{
			get
			{
				return fIsActive;
			}
			private set
			{
				fIsActive = value;
				OnPropertyChanged("IsActive");
				
				if (!fIsActive)
				{
					// Always clear, so that re-checking pending downloads starts at 0
					Progress = 0.0f;
				}
			}
		}
		
		public ICommand Cancel
		{
			get
			{
				// Built once on first read and reused.
				if (fCancelCommand == null)
				{
					fCancelCommand = new RelayCommand(delegate(object param)
					{
						CancelExecute();
					});
				}
				return fCancelCommand;
			}
		}
		
		private void CancelExecute()
		{
			// Does nothing unless a download or copy is running; both controllers are asked to
			// cancel this URL, since either one may be working on it.
			if (IsActive)
			{
				MAssetDownload.Instance.Cancel(fItem.URL);
				CopyFileController.Instance.Cancel(fItem.URL);
			}
		}
		
		#region Comparison
		
		/// <summary>
		/// Returns negative, zero or positive in the usual compare sense; the field picks Author or
		/// Kind ordering, and any other value picks Title ordering.
		/// </summary>
		public int CompareTo(AssetItemViewModel other, string field)
		{
			int result = 0;
			MNavTreeItem lhs = fItem;
			MNavTreeItem rhs = other.fItem;
			// This could be the Loading... item in MAssetsViewModel.OnCollectionChanged,
			// which is not actually a MNavTreeItem.
			// This must go first so that .CompareKind doesn't show up.
            if (lhs == null)
            {
                // A null own item sorts after the other, so a placeholder ends up last; when both
                // are null the result is still 1.
                result = 1;
            }
            else if (rhs == null)
            {
                result = -1;
            }
			// fields are the descriptive strings used in the Assets List View tabs 
			// use them to sort the comparison
			else if (field.Equals(AUTHOR))
			{
				result = lhs.CompareAuthor(rhs);
			}
			else if (field.Equals(KIND))
			{
				result = lhs.CompareKind(rhs);
			}
			else
			{
				result = lhs.CompareTitle(rhs);
			}
			return result;
		}
		#endregion Comparison
		
		#region Download Callbacks and Updating
		
		/// <summary>
		/// Called while the URL is queued but not yet started; it shows the pending text.
		/// </summary>
		public void OnDownloadActive()
		{
			IsActive = true;
			Summary = UIAssets.GetString("DownloadStatusPending");
		}
		
		public void OnDownloadStarted(DownloadEventArgs dea)
		{
			IsActive = true;
			// Shows 0.00 MB in the single-value progress format before any bytes arrive.
			double noDataDownloaded = 0.0;
			
			Summary = string.Format(UIAssets.GetString("DownloadProgress2"), noDataDownloaded.ToString("f2"));
		}
		
        public void OnDownloadProgress(DownloadProgressEventArgs dpea)
        {
            // Divides by 1048576 bytes per MB, so a Pos of 524288 gives 0.50.
            double dataDownloaded = dpea.Pos / 1048576.0;

            if (dpea.Max > 0)
            {
                // With Pos within Max this is a fraction from 0 to 1. For example, 524288 of
                // 1048576 gives Progress 0.5 and a summary of 0.50 of 1.00 MB.
                Progress = (float)dpea.Pos / (float)dpea.Max;

                // Convert to MB
                double dataToDownload = dpea.Max / 1048576.0;
                Summary = string.Format(UIAssets.GetString("DownloadProgress1"), dataDownloaded.ToString("f2"), dataToDownload.ToString("f2"));
            }
            else // Avoid prob with divide by 0!
            {
                // Without a known total, only the amount downloaded so far is shown and Progress
                // keeps its last value.
                Summary = string.Format(UIAssets.GetString("DownloadProgress2"), dataDownloaded.ToString("f2"));
            }
        }
		
		public void OnDownloadCanceled(DownloadEventArgs dea)
		{
			// Setting IsActive to false also resets Progress to 0; the summary is stamped with the
			// local date and time.
			IsActive = false;
			DateTime downloadTime = DateTime.Now;
			Summary = string.Format(UIAssets.GetString("DownloadCanceledSummary"), downloadTime.ToShortDateString() + " " + downloadTime.ToShortTimeString());
		}
		
		public void OnDownloadError(DownloadEventArgs dea)
		{
			IsActive = false;
			DateTime downloadTime = DateTime.Now;
			// The event's message fills the second format slot after the timestamp.
			Summary = string.Format(UIAssets.GetString("DownloadFailedSummary"), downloadTime.ToShortDateString() + " " + downloadTime.ToShortTimeString(), dea.Message);
		}
		
		public void OnDownloadSuccess(DownloadEventArgs dea)
		{
			IsActive = false;
			DateTime downloadTime = DateTime.Now;
			// Update the Summary description for easier verification that the download actually completed
			string time = downloadTime.ToShortDateString() + " " + downloadTime.ToShortTimeString();
			Summary = string.Format(UIAssets.GetString("DownloadSuccessSummary"), time);
			// The finished file may bring a cover image or a new expiry state, so the images are
			// rebuilt. The refresh writes the fields directly, which is why both properties are
			// announced afterwards.
			RefreshThumbnailAndBadge();
			OnPropertyChanged("Thumbnail");
			OnPropertyChanged("Badge");
		}
		
		#endregion Download Callbacks and Updating
		
		#region File Copy Callbacks and Updating

		/// <summary>
		/// These copy callbacks mirror the download callbacks and drive the same IsActive, Progress
		/// and Summary.
		/// </summary>
		public void OnCopyFileActive()
        {
            IsActive = true;
            Summary = UIAssets.GetString("CopyFileStatusPending");
        }
        
        public void OnCopyFileStarted(CopyFileEventArgs cfea)
        {
			IsActive = true;
			double noDataCopied = 0.0;
			Summary = String.Format(UIAssets.GetString("CopyProgress2"), noDataCopied.ToString("f2"));
        }
		
		public void OnCopyFileProgress(CopyFileProgressEventArgs cfpea)
		{
			double dataCopied = cfpea.Pos / 1048576.0;
			if (cfpea.Max > 0)
			{
				// Takes the fraction from the event rather than dividing Pos by Max; the Max check
				// still chooses which summary format applies.
				Progress = cfpea.Progress;
				double noDataToCopy = cfpea.Max / 1048576.0;
				Summary = string.Format(UIAssets.GetString("CopyProgress1"), dataCopied.ToString("f2"), noDataToCopy.ToString("f2"));
			}
			else // Avoid prob with divide by 0!
			{
				Summary = string.Format(UIAssets.GetString("CopyProgress2"), dataCopied.ToString("f2"));
			}
		}       
        
        public void OnCopyFileCanceled(CopyFileEventArgs cfea)
        {
			IsActive = false;
			DateTime copyTime = DateTime.Now;
        	Summary = string.Format(UIAssets.GetString("CopyFileCanceledSummary"), copyTime.ToShortDateString() + " " + copyTime.ToShortTimeString());
        }
        
        public void OnCopyFileFailed(CopyFileEventArgs cfea)
        {
			IsActive = false;
			DateTime copyTime = DateTime.Now;
        	Summary = string.Format(UIAssets.GetString("CopyFileFailedSummary"), copyTime.ToShortDateString() + " " + copyTime.ToShortTimeString(), cfea.Message);
        }

        public void OnCopyFileSuccess(CopyFileEventArgs cfea)
        {
			IsActive = false;
        	// Unlike download success, this shows no timestamp and does not rebuild the thumbnail.
        	Summary = UIAssets.GetString("CopyFileStatusComplete");
        }
		
		#endregion File Copy Callbacks and Updating
		
		/// <summary>
		/// Folder, bookshelf and library kinds get fixed icons. For an asset that exists, a 32 by
		/// 32 preview is preferred. It gets an expired badge when a license exists but has expired,
		/// or a small kind badge when the link has a pointer fragment. A PDF without a preview uses
		/// a URL-specific icon.
		/// </summary>
		private void RefreshThumbnailAndBadge()
		{
			// Both fields are cleared first so that nothing from an earlier run survives.
			fBadge = null;
			fThumbnail = null;
			
			// Check for Folders here so that the call to MAssetManager.Instance.AssetExists doesn't happen -until we hit the else
			if (fItem.IconType == NavTreeIcon.FolderIcon)
				fThumbnail = ImageResource.Instance.FolderIcon32;
			else if (fItem.IconType == NavTreeIcon.BookshelfIcon)
				fThumbnail = ImageResource.Instance.BookshelfGroupIcon32;
			else if (fItem.IconType == NavTreeIcon.STILibrary)
				fThumbnail = ImageResource.Instance.GetImage(fItem.IconType, IconSize.LARGE);
			else if (MAssetManager.Instance.AssetExists(fItem.BaseURL))
			{
				ImageSource coverImage = ImageResource.Instance.GetPreviewForURL(fItem.BaseURL, 32, 32);
				
				// The length check runs before the license queries, so short base URLs skip the
				// expired branch.
				if (fItem.BaseURL.Length > 4 && MAssetManager.Instance.HaveLicenseFor(fItem.BaseURL) && MAssetManager.Instance.HasExpired(fItem.BaseURL))
				{
					if (coverImage != null)
					{
						fThumbnail = coverImage;
						fBadge = ImageResource.Instance.GetImage(NavTreeIcon.AssetExpired, IconSize.LARGE);
					}
					else if (fItem.IconType == NavTreeIcon.PDFIcon)
					{
						// An expired PDF with no cover gets no badge here; an expired asset that
						// is not a PDF and has no cover drops to the fallback below.
						fThumbnail = ImageResource.Instance.GetImage(fItem.URL, fItem.IconType, IconSize.LARGE);
					}
				}
				else
				{
					if (coverImage != null)
					{
						fThumbnail = coverImage;
						// The link is disposed right after the pointer-fragment check.
						using (MVSTILink loader = new MVSTILink(fItem.URL))
						{
							if (loader.HasPointerFragment)
							{
								fBadge = ImageResource.Instance.GetImage(fItem.IconType, IconSize.SMALL);
							}
						}
					}
					else if (fItem.IconType == NavTreeIcon.PDFIcon)
					{
						fThumbnail = ImageResource.Instance.GetImage(fItem.URL, fItem.IconType, IconSize.LARGE);
					}
					else
					{
						fThumbnail = ImageResource.Instance.GetImage(fItem.IconType, IconSize.LARGE);
					}
				}
			}
			
			// This catches every path that left the thumbnail unset, such as an asset that
			// AssetExists rejects or a lookup that returned null; it sets the generic large icon
			// and the expired badge.
			if (fThumbnail == null)
			{
				fThumbnail = ImageResource.Instance.GetImage(fItem.IconType, IconSize.LARGE);
				fBadge = ImageResource.Instance.GetImage(NavTreeIcon.AssetExpired, IconSize.LARGE);
			}
		}
	}
}
