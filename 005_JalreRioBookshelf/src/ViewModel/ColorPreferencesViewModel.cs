/*
 * Backs the color page of the preferences dialog. On Load it copies nine stored colors from fPrefs
 * into WPF color properties. Each color has a command that opens a color chooser; a non-null pick
 * replaces that property, raises its change notification and sets a shared flag. Save checks that
 * flag before touching anything, then writes back only the colors that differ from what fPrefs
 * holds, and finally notifies the preferences observer. Each chooser opens on whatever value Load
 * or an earlier pick last put in the property.
 */
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
    public class ColorPreferencesViewModel : PreferencePageViewModel
    {
        #region Fields

        /// <summary>
        /// Each command is created on the first read of its ICommand property and kept in its
        /// field, so later reads return the same object.
        /// </summary>
        private RelayCommand fChangePageTextColor;
        private RelayCommand fChangePageBackgroundColor;
        private RelayCommand fChangeLinkTextColor;
        private RelayCommand fChangeFigureBackgroundColor;
        private RelayCommand fChangeFigureBorderColor;
        private RelayCommand fChangeBlockQuoteBackgroundColor;
        private RelayCommand fChangeBlockQuoteBorderColor;
        private RelayCommand fChangeFeatureBoxBackgroundColor;
        private RelayCommand fChangeFeatureBoxBorderColor;
        /// <summary>
        /// Set by any execute method whose chooser returned a color. While it is false, Save
        /// returns right after base.Save, so opening and closing the page without a pick writes no
        /// color. Once set, it stays set for this instance, so every later Save compares all nine
        /// colors.
        /// </summary>
        private bool fAColorChanged = false;

        /// <summary>
        /// There is one shared args object per color property, and the matching execute method
        /// passes it to NotifyPropertyChanged. The color auto-properties below raise no
        /// notification themselves, so without these calls a binding would not see a new pick.
        /// </summary>
        private static readonly PropertyChangedEventArgs sfPageTextColorChangedEventArgs = ObservableHelper.CreateArgs<ColorPreferencesViewModel>(x => x.PageTextColor);
        private static readonly PropertyChangedEventArgs sfPageBackgroundColorChangedEventArgs = ObservableHelper.CreateArgs<ColorPreferencesViewModel>(x => x.PageBackgroundColor);
        private static readonly PropertyChangedEventArgs sfLinkTextColorChangedEventArgs = ObservableHelper.CreateArgs<ColorPreferencesViewModel>(x => x.LinkTextColor);
        private static readonly PropertyChangedEventArgs sfFigureBackgroundColorChangedEventArgs = ObservableHelper.CreateArgs<ColorPreferencesViewModel>(x => x.FigureBackgroundColor);
        private static readonly PropertyChangedEventArgs sfFigureBorderColorChangedEventArgs = ObservableHelper.CreateArgs<ColorPreferencesViewModel>(x => x.FigureBorderColor);
        private static readonly PropertyChangedEventArgs sfBlockQuoteBackgroundColorChangedEventArgs = ObservableHelper.CreateArgs<ColorPreferencesViewModel>(x => x.BlockQuoteBackgroundColor);
        private static readonly PropertyChangedEventArgs sfBlockQuoteBorderColorChangedEventArgs = ObservableHelper.CreateArgs<ColorPreferencesViewModel>(x => x.BlockQuoteBorderColor);
        private static readonly PropertyChangedEventArgs sfFeatureBoxBackgroundColorChangedEventArgs = ObservableHelper.CreateArgs<ColorPreferencesViewModel>(x => x.FeatureBoxBackgroundColor);
        private static readonly PropertyChangedEventArgs sfFeatureBoxBorderColorChangedEventArgs = ObservableHelper.CreateArgs<ColorPreferencesViewModel>(x => x.FeatureBoxBorderColor);
        #endregion

        /// <summary>
        /// Assigns the inherited Image and Label members: an icon from the shared image resource
        /// and the localized "Colors" string.
        /// </summary>
        public ColorPreferencesViewModel()
        {
            this.Image = ImageResource.Instance.Colors32;
            this.Label = UIAssets.GetString("Colors");
        }

        #region Properties
        //Book colors
        public Color PageTextColor { get; set; }
        /// <summary>
        /// The lambda ignores the command parameter. All nine color commands use the same lazy
        /// pattern: the first read creates the RelayCommand and stores it, and later reads return
        /// the stored one.
        /// </summary>
        public ICommand ChangePageTextColor
        {
            get { return fChangePageTextColor ?? (fChangePageTextColor = new RelayCommand(param => this.ChangePageTextColorExecute())); }
        }

        //Book colors
        public Color PageBackgroundColor { get; set; }
        public ICommand ChangePageBackgroundColor
        {
            get { return fChangePageBackgroundColor ?? (fChangePageBackgroundColor = new RelayCommand(param => this.ChangePageBackgroundColorExecute())); }
        }

        //Colors
        public Color LinkTextColor { get; set; }
        public ICommand ChangeLinkTextColor
        {
            get { return fChangeLinkTextColor ?? (fChangeLinkTextColor = new RelayCommand(param => this.ChangeLinkTextColorExecute())); }
        }

        //Colors
        public Color FigureBackgroundColor { get; set; }
        public ICommand ChangeFigureBackgroundColor
        {
            get { return fChangeFigureBackgroundColor ?? (fChangeFigureBackgroundColor = new RelayCommand(param => this.ChangeFigureBackgroundColorExecute())); }
        }

        //Colors
        public Color FigureBorderColor { get; set; }
        public ICommand ChangeFigureBorderColor
        {
            get { return fChangeFigureBorderColor ?? (fChangeFigureBorderColor = new RelayCommand(param => this.ChangeFigureBorderColorExecute())); }
        }

        //Colors
        public Color BlockQuoteBackgroundColor { get; set; }
        public ICommand ChangeBlockQuoteBackgroundColor
        {
            get { return fChangeBlockQuoteBackgroundColor ?? (fChangeBlockQuoteBackgroundColor = new RelayCommand(param => this.ChangeBlockQuoteBackgroundColorExecute())); }
        }

        //Colors
        public Color BlockQuoteBorderColor { get; set; }
        public ICommand ChangeBlockQuoteBorderColor
        {
            get { return fChangeBlockQuoteBorderColor ?? (fChangeBlockQuoteBorderColor = new RelayCommand(param => this.ChangeBlockQuoteBorderColorExecute())); }
        }

        //Colors
        public Color FeatureBoxBackgroundColor { get; set; }
        public ICommand ChangeFeatureBoxBackgroundColor
        {
            get { return fChangeFeatureBoxBackgroundColor ?? (fChangeFeatureBoxBackgroundColor = new RelayCommand(param => this.ChangeFeatureBoxBackgroundColorExecute())); }
        }

        //Colors
        public Color FeatureBoxBorderColor { get; set; }
        public ICommand ChangeFeatureBoxBorderColor
        {
            get { return fChangeFeatureBoxBorderColor ?? (fChangeFeatureBoxBorderColor = new RelayCommand(param => this.ChangeFeatureBoxBorderColorExecute())); }
        }
        #endregion

        /// <summary>
        /// Runs base.Load first, then converts each stored MColor into its WPF property.
        /// Color.FromRgb always yields an opaque color, so a stored R=10, G=20, B=30 becomes
        /// #FF0A141E. The properties are assigned directly, and no PropertyChanged is raised here.
        /// </summary>
        protected override void Load()
        {
            base.Load();

            //Book colors
            MColor col = fPrefs.BookTextColor;
            this.PageTextColor = Color.FromRgb(col.R, col.G, col.B);
            col = fPrefs.BookBackgroundColor;
            this.PageBackgroundColor = Color.FromRgb(col.R, col.G, col.B);
            //Colors
            col = fPrefs.LinkTextColor;
            this.LinkTextColor = Color.FromRgb(col.R, col.G, col.B);
            col = fPrefs.FigureBackColor;
            this.FigureBackgroundColor = Color.FromRgb(col.R, col.G, col.B);
            col = fPrefs.FigureBorderColor;
            this.FigureBorderColor = Color.FromRgb(col.R, col.G, col.B);
            col = fPrefs.BlockBackColor;
            this.BlockQuoteBackgroundColor = Color.FromRgb(col.R, col.G, col.B);
            col = fPrefs.BlockBorderColor;
            this.BlockQuoteBorderColor = Color.FromRgb(col.R, col.G, col.B);
            col = fPrefs.BoxBackColor;
            this.FeatureBoxBackgroundColor = Color.FromRgb(col.R, col.G, col.B);
            col = fPrefs.BoxBorderColor;
            this.FeatureBoxBorderColor = Color.FromRgb(col.R, col.G, col.B);
        }

        /// <summary>
        /// For each of the nine colors, Save rebuilds an MColor from the property's R, G and B and
        /// compares it with the stored one using Equals. When they differ, it stores the new value
        /// in fPrefs and, unless high contrast is on, also passes it to the matching MColor setter.
        /// </summary>
        public override void Save()
        {
            // base.Save runs whatever the flag says, so the base page's own saving is never
            // skipped when no color changed.
            base.Save();

            if (!fAColorChanged)
                return;

            // Read once, so all nine colors are handled under the same mode. With high contrast
            // on, the MColor setters are skipped but fPrefs still receives the new value.
            bool highContrast = SystemParameters.HighContrast;

            #region Book page colors

            // The three-byte constructor takes only R, G and B, so the alpha of the WPF color is
            // not carried into the stored value.
            MColor col = new MColor(this.PageTextColor.R, this.PageTextColor.G, this.PageTextColor.B);
            // Comparing first means an unchanged color calls neither the setter nor the preference
            // write. For example, picking a new color and then picking the original back leaves
            // this branch untaken, even though the flag is set.
            if (!fPrefs.BookTextColor.Equals(col))
            {
                if (!highContrast)
                    MColor.SetBookTextColor(col);
                fPrefs.BookTextColor = col;
            }

            col = new MColor(this.PageBackgroundColor.R, this.PageBackgroundColor.G, this.PageBackgroundColor.B);
            if (!fPrefs.BookBackgroundColor.Equals(col))
            {
                if (!highContrast)
                    MColor.SetBookBackColor(col);
                fPrefs.BookBackgroundColor = col;
            }

            #endregion

            #region Other colors

            col = new MColor(this.LinkTextColor.R, this.LinkTextColor.G, this.LinkTextColor.B);
            if (!fPrefs.LinkTextColor.Equals(col))
            {
                if (!highContrast)
                    MColor.SetLinkTextColor(col);
                fPrefs.LinkTextColor = col;
            }


            col = new MColor(this.FigureBackgroundColor.R, this.FigureBackgroundColor.G, this.FigureBackgroundColor.B);
            if (!fPrefs.FigureBackColor.Equals(col))
            {
                if (!highContrast)
                    MColor.SetFigureBackColor(col);
                fPrefs.FigureBackColor = col;
            }

            col = new MColor(this.FigureBorderColor.R, this.FigureBorderColor.G, this.FigureBorderColor.B);
            if (!fPrefs.FigureBorderColor.Equals(col))
            {
                if (!highContrast)
                    MColor.SetFigureBorderColor(col);
                fPrefs.FigureBorderColor = col;
            }

            col = new MColor(this.BlockQuoteBackgroundColor.R, this.BlockQuoteBackgroundColor.G, this.BlockQuoteBackgroundColor.B);
            if (!fPrefs.BlockBackColor.Equals(col))
            {
                if (!highContrast)
                    MColor.SetBlockBackColor(col);
                fPrefs.BlockBackColor = col;
            }

            col = new MColor(this.BlockQuoteBorderColor.R, this.BlockQuoteBorderColor.G, this.BlockQuoteBorderColor.B);
            if (!fPrefs.BlockBorderColor.Equals(col))
            {
                if (!highContrast)
                    MColor.SetBlockBorderColor(col);
                fPrefs.BlockBorderColor = col;
            }

            col = new MColor(this.FeatureBoxBackgroundColor.R, this.FeatureBoxBackgroundColor.G, this.FeatureBoxBackgroundColor.B);
            if (!fPrefs.BoxBackColor.Equals(col))
            {
                if (!highContrast)
                    MColor.SetBoxBackColor(col);
                fPrefs.BoxBackColor = col;
            }
            col = new MColor(this.FeatureBoxBorderColor.R, this.FeatureBoxBorderColor.G, this.FeatureBoxBorderColor.B);
            if (!fPrefs.BoxBorderColor.Equals(col))
            {
                if (!highContrast)
                    MColor.SetBoxBorderColor(col);
                fPrefs.BoxBorderColor = col;
            }
            #endregion

            // Reached whenever the early return was not taken, that is, after any pick. This holds
            // even when every comparison above found equal values and nothing was written.
            PreferencesObserver.Instance.NotifyColorsChanged();
        }

        /// <summary>
        /// Opens the chooser on the current page text color. A null result leaves the property, the
        /// flag and any bindings untouched. Otherwise the pick becomes an opaque WPF color, the
        /// flag is set so Save proceeds, and the change notification is raised. The other eight
        /// execute methods follow the same steps for their own property.
        /// </summary>
        private void ChangePageTextColorExecute()
        {
            MColor color = ViewManager.ShowColorChooser(this.PageTextColor);
            if (color != null)
            {
                fAColorChanged = true;
                this.PageTextColor = Color.FromRgb(color.R, color.G, color.B);
                this.NotifyPropertyChanged(sfPageTextColorChangedEventArgs);
            }
        }

        private void ChangePageBackgroundColorExecute()
        {
            MColor color = ViewManager.ShowColorChooser(this.PageBackgroundColor);
            if (color != null)
            {
                fAColorChanged = true;
                this.PageBackgroundColor = Color.FromRgb(color.R, color.G, color.B);
                this.NotifyPropertyChanged(sfPageBackgroundColorChangedEventArgs);
            }
        }

        private void ChangeLinkTextColorExecute()
        {
            MColor color = ViewManager.ShowColorChooser(this.LinkTextColor);
            if (color != null)
            {
                fAColorChanged = true;
                this.LinkTextColor = Color.FromRgb(color.R, color.G, color.B);
                this.NotifyPropertyChanged(sfLinkTextColorChangedEventArgs);
            }
        }

        private void ChangeFigureBackgroundColorExecute()
        {
            MColor color = ViewManager.ShowColorChooser(this.FigureBackgroundColor);
            if (color != null)
            {
                fAColorChanged = true;
                this.FigureBackgroundColor = Color.FromRgb(color.R, color.G, color.B);
                this.NotifyPropertyChanged(sfFigureBackgroundColorChangedEventArgs);
            }
        }

        private void ChangeFigureBorderColorExecute()
        {
            MColor color = ViewManager.ShowColorChooser(this.FigureBorderColor);
            if (color != null)
            {
                fAColorChanged = true;
                this.FigureBorderColor = Color.FromRgb(color.R, color.G, color.B);
                this.NotifyPropertyChanged(sfFigureBorderColorChangedEventArgs);
            }
        }

        private void ChangeBlockQuoteBackgroundColorExecute()
        {
            MColor color = ViewManager.ShowColorChooser(this.BlockQuoteBackgroundColor);
            if (color != null)
            {
                fAColorChanged = true;
                this.BlockQuoteBackgroundColor = Color.FromRgb(color.R, color.G, color.B);
                this.NotifyPropertyChanged(sfBlockQuoteBackgroundColorChangedEventArgs);
            }
        }

        private void ChangeBlockQuoteBorderColorExecute()
        {
            MColor color = ViewManager.ShowColorChooser(this.BlockQuoteBorderColor);
            if (color != null)
            {
                fAColorChanged = true;
                this.BlockQuoteBorderColor = Color.FromRgb(color.R, color.G, color.B);
                this.NotifyPropertyChanged(sfBlockQuoteBorderColorChangedEventArgs);
            }
        }

        private void ChangeFeatureBoxBackgroundColorExecute()
        {
            MColor color = ViewManager.ShowColorChooser(this.FeatureBoxBackgroundColor);
            if (color != null)
            {
                fAColorChanged = true;
                this.FeatureBoxBackgroundColor = Color.FromRgb(color.R, color.G, color.B);
                this.NotifyPropertyChanged(sfFeatureBoxBackgroundColorChangedEventArgs);
            }
        }

        private void ChangeFeatureBoxBorderColorExecute()
        {
            // Same steps as the other execute methods, here for the feature box border color.
            MColor color = ViewManager.ShowColorChooser(this.FeatureBoxBorderColor);
            if (color != null)
            {
                fAColorChanged = true;
                this.FeatureBoxBorderColor = Color.FromRgb(color.R, color.G, color.B);
                this.NotifyPropertyChanged(sfFeatureBoxBorderColorChangedEventArgs);
            }
        }
    }
}
