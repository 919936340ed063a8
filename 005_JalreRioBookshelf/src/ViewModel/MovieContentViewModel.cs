/*
 * Holds the window state for playing media from one of four sources: a figure in a book, a file
 * reference, a loader object or a URL. Each public constructor chains to the protected one for
 * toolbar and caption defaults, then derives the window title. The flags are layered: ShowToolbar
 * requires HasToolbar, which requires a caption or media that is not audio only, and ShowCaption
 * requires HasCaption. For that reason, setters also raise change events for the properties
 * derived from them. The event arguments are cached once in static fields.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.View;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	public class MovieContentViewModel : ViewModelBase
	{
		#region Fields

		private string fTitle;
		private MLormeFen fBook;
		private MFigure fFigure;
		private MOFileRef fFileRef;
		private MMovieLoader fLoader;
		private string fURL;
		
		#endregion Fields
		
		#region Construction
		
		/// <summary>
		/// The fields start false, so only the ShowToolbar assignment changes state; the caption
		/// assignments leave them false.
		/// </summary>
		protected MovieContentViewModel()
		{
			ShowToolbar = true;
            HasCaption = false;
			ShowCaption = false;
		}
		
		public MovieContentViewModel(MLormeFen inBook, MFigure inFigure)
			: this()
		{
			fBook = inBook;
			fFigure = inFigure;
			
			// The title prefers the figure title, then the book title, each followed by the brand
			// name; with neither, it is the brand name alone.
			if (inFigure != null && !string.IsNullOrEmpty(inFigure.Title))
			{
				fTitle = inFigure.Title + " - " + Brand.Instance.BrandName;
			}
			else if (inBook != null && !string.IsNullOrEmpty(inBook.Title))
			{
				fTitle = inBook.Title + " - " + Brand.Instance.BrandName;
			}
			else
			{
				fTitle = Brand.Instance.BrandName;
			}
			
			// Like the checks above, a null inFigure is allowed and simply means no caption.
			HasCaption = fFigure != null && fFigure.HasCaption();
		}
		
		public MovieContentViewModel(MOFileRef inFileRef, string inTitle)
			: this()
		{
			fFileRef = inFileRef;
			
			// A null or empty title falls back to the file name without extension, which reads
			// inFileRef.
			if (string.IsNullOrEmpty(inTitle))
			{
				fTitle = inFileRef.FileNameNoExtension;
			}
			else
			{
				fTitle = inTitle;
			}
		}
		
		public MovieContentViewModel(MMovieLoader inLoader, string inTitle)
			: this()
		{
			fLoader = inLoader; 
			fTitle = inTitle;
		}
		
		public MovieContentViewModel(string inURL)
			: this()
		{
			fURL = inURL;
			
			// A null URL gives just the brand name, while an empty string still gets the separator
			// and the brand suffix.
			if (inURL != null)
			{
				fTitle = inURL + " - " + Brand.Instance.BrandName;
			}
			else
			{
				fTitle = Brand.Instance.BrandName;
			}
		}
		
		#endregion Construction
		
		#region Properties

		public MLormeFen LormeFen
		{
			get
			{
				return fBook;
			}
		}
		
		public MFigure Figure
		{
			get
			{
				return fFigure;
			}
		}
		
		public MOFileRef FileRef
		{
			get
			{
				return fFileRef;
			}
		}
		
		public MMovieLoader Loader
		{
			get
			{
				return fLoader;
			}
		}
		
		public string URL
		{
			get
			{
				return fURL;
			}
		}
		
		public string Source
		{
			get
			{
				// A URL takes precedence over the file reference; instances built from a book and
				// figure or from a loader report an empty source.
				if (!string.IsNullOrEmpty(fURL))
				{
					return fURL;
				}
				else if (fFileRef != null)
				{
					return fFileRef.FullPath;
				}
				else
				{
					return string.Empty;
				}
			}
		}
        
        public bool ShowToolbar
        {
			get
			{
				// The stored preference is gated by HasToolbar, so an audio-only item without a
				// caption reports false even after ShowToolbar is set to true.
				return HasToolbar && fShowToolbar;
			}
			set
			{
				if (fShowToolbar != value)
				{
					fShowToolbar = value;
					NotifyPropertyChanged(sfShowToolbarChangedEventArgs);
				}
			}
        }
		
		public bool HasToolbar
		{
			get
			{
				// The toolbar exists when there is a caption or the media is not audio only; audio
				// only with no caption gives false.
				return HasCaption || !AudioOnly;
			}
		}
		
		public bool AudioOnly
		{
			get
			{
				return fAudioOnly;
			}
			set
			{
				if (fAudioOnly != value)
				{
					fAudioOnly = value;
					// ShowToolbar and HasToolbar are derived from AudioOnly, so bindings to them
					// are notified as well.
					NotifyPropertyChanged(sfAudioOnlyChangedEventArgs);
					NotifyPropertyChanged(sfHasToolbarChangedEventArgs);
					NotifyPropertyChanged(sfShowToolbarChangedEventArgs);
				}
			}
		}
		
		public bool ShowCaption
		{
			get
			{
				// The stored flag survives while HasCaption is false and takes effect again once a
				// caption exists.
				if (!HasCaption)
				{
					return false;
				}
				else
				{
					return fShowCaption;
				}
			}
			set
			{
				if (fShowCaption != value)
				{
					fShowCaption = value;
					NotifyPropertyChanged(sfShowCaptionChangedEventArgs);
				}
			}
		}
		
		public bool HasCaption
		{
			get
			{
				return fHasCaption;
			}
			set
			{
				if (fHasCaption != value)
				{
					fHasCaption = value;
					// HasToolbar depends on HasCaption, so it is raised along with it.
					NotifyPropertyChanged(sfHasCaptionChangedEventArgs);
					NotifyPropertyChanged(sfHasToolbarChangedEventArgs);
				}
			}
		}
		
		public string Title
		{
			get
			{
				return fTitle;
			}
		}
		
		public ImageSource Icon
		{
			get
			{
				// Every instance returns the same small icon, whatever its source.
				return ImageResource.Instance.GetIconForKind("quicktime", IconSize.SMALL);
			}
		}
		
		public ICommand ToggleCaptionCommand
		{
			get
			{
				// Built once; the command can execute only while HasCaption is true.
				if (fToggleCaptionCommand == null)
				{
					fToggleCaptionCommand = new RelayCommand(
						delegate(object param)
						{
							ToggleCaption();
						},
						delegate(object param)
						{
							return CanToggleCaption();
						});
				}
				
				return fToggleCaptionCommand;
			}
		}
		
		#endregion Properties
		
		#region Methods
		
		private bool CanToggleCaption()
		{
			return HasCaption;
		}
		
		public void ToggleCaption()
		{
			// This reads the gated value, so with no caption it stores true while ShowCaption
			// still reports false.
			ShowCaption = !ShowCaption;
		}

		#endregion	
		
		#region Fields

		/// <summary>
		/// Runs once before the type is first used and caches one PropertyChangedEventArgs per
		/// property, so every raise reuses the same instance.
		/// </summary>
		static MovieContentViewModel()
		{
			sfShowToolbarChangedEventArgs = ObservableHelper.CreateArgs<MovieContentViewModel>(x => x.ShowToolbar);
			sfHasToolbarChangedEventArgs = ObservableHelper.CreateArgs<MovieContentViewModel>(x => x.HasToolbar);
			sfAudioOnlyChangedEventArgs = ObservableHelper.CreateArgs<MovieContentViewModel>(x => x.AudioOnly);
			sfShowCaptionChangedEventArgs = ObservableHelper.CreateArgs<MovieContentViewModel>(x => x.ShowCaption);
			sfHasCaptionChangedEventArgs = ObservableHelper.CreateArgs<MovieContentViewModel>(x => x.HasCaption);
		}

		private static PropertyChangedEventArgs sfShowToolbarChangedEventArgs;
        private bool fShowToolbar;
		private static PropertyChangedEventArgs sfHasToolbarChangedEventArgs;
		private static PropertyChangedEventArgs sfAudioOnlyChangedEventArgs;
		private bool fAudioOnly;
		private static PropertyChangedEventArgs sfShowCaptionChangedEventArgs;
		private bool fShowCaption;
		private static PropertyChangedEventArgs sfHasCaptionChangedEventArgs;
		private bool fHasCaption;
		
		private RelayCommand fToggleCaptionCommand;

		#endregion Fields
	}
}
