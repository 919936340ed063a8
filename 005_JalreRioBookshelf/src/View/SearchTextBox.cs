using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using System.Collections.Specialized;
using JalreRio.Bookshelf.Base;
using Microsoft.Windows.Themes;
#if MAC_OR_LINUX
using MouseButtonEventArgs = Mono.MonoMouseButtonEventArgs;
using MouseEventArgs = Mono.MonoMouseEventArgs;
#endif

namespace JalreRio.Bookshelf.View
{
#region Public Methods

  /// <summary>
  /// A variation of the standard WPF TextBox that incorporates support for labelling and search modes.
  /// This class represents a search box based on the one used in Vista's Explorer
  /// for searching file names.
  /// </summary>
  public class SearchTextBox : TextBox
  {
    public static readonly DependencyProperty LabelTextProperty;
    public static readonly DependencyProperty LabelTextColorProperty;
    public static readonly DependencyProperty SearchModeProperty;
    static readonly DependencyPropertyKey HasTextPropertyKey;
    public static readonly DependencyProperty HasTextProperty;
    static readonly DependencyPropertyKey IsIconPressedPropertyKey;
    public static readonly DependencyProperty IsIconPressedProperty;
    static readonly DependencyPropertyKey HistoryIsOpenPropertyKey;
    public static readonly DependencyProperty HistoryIsOpenProperty;
    public static readonly DependencyProperty SearchEventTimeDelayProperty;
    static readonly DependencyProperty SearchHistoryProperty;
    static readonly DependencyProperty SuggestionsProperty;
    public static readonly DependencyProperty AdvancedSearchCommandProperty;
    public static readonly DependencyProperty ClearSearchHistoryCommandProperty;
    public static readonly RoutedEvent SearchEvent;

    // Initialize default properties.
    static SearchTextBox()
    {
      LabelTextProperty               = DependencyProperty.Register("LabelText",               typeof(string),                    typeof(SearchTextBox), new PropertyMetadata(string.Empty));
      LabelTextColorProperty          = DependencyProperty.Register("LabelTextColor",          typeof(Brush),                     typeof(SearchTextBox));
      SearchModeProperty              = DependencyProperty.Register("SearchMode",              typeof(SearchMode),                typeof(SearchTextBox), new PropertyMetadata(SearchMode.Instant));
      HasTextPropertyKey              = DependencyProperty.RegisterReadOnly("HasText",         typeof(bool),                      typeof(SearchTextBox), new PropertyMetadata());
      HasTextProperty                 = HasTextPropertyKey.DependencyProperty;
      IsIconPressedPropertyKey        = DependencyProperty.RegisterReadOnly("IsIconPressed",   typeof(bool),                      typeof(SearchTextBox), new PropertyMetadata());
      IsIconPressedProperty           = IsIconPressedPropertyKey.DependencyProperty;
      HistoryIsOpenPropertyKey        = DependencyProperty.RegisterReadOnly("HistoryIsOpen",   typeof(bool),                      typeof(SearchTextBox), new PropertyMetadata());
      HistoryIsOpenProperty           = HistoryIsOpenPropertyKey.DependencyProperty;
      SearchEventTimeDelayProperty    = DependencyProperty.Register("SearchEventTimeDelay",    typeof(Duration),                  typeof(SearchTextBox), new FrameworkPropertyMetadata( new Duration( new TimeSpan(0, 0, 0, 0, 500) ), OnSearchEventTimeDelayChanged) );
      SearchHistoryProperty           = DependencyProperty.Register("SearchHistory",           typeof(List<string>),              typeof(SearchTextBox), new FrameworkPropertyMetadata( new List<string>()) );
      SuggestionsProperty             = DependencyProperty.Register("Suggestions",             typeof(ObservableCollection<string>), typeof(SearchTextBox), new FrameworkPropertyMetadata( new ObservableCollection<string>(), OnSuggestionsValueChanged) );
      AdvancedSearchCommandProperty   = DependencyProperty.Register("AdvancedSearchCommand",   typeof(ICommand),                  typeof(SearchTextBox), new FrameworkPropertyMetadata(null) );
      ClearSearchHistoryCommandProperty = DependencyProperty.Register("ClearSearchHistoryCommand", typeof(ICommand),                typeof(SearchTextBox), new FrameworkPropertyMetadata(null) );
      SearchEvent                     = EventManager.RegisterRoutedEvent("Search",             RoutingStrategy.Bubble,            typeof(RoutedEventHandler), typeof(SearchTextBox));

      DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
    }

    public SearchTextBox()
    {
      fSearchEventDelayTimer = new DispatcherTimer();
      fSearchEventDelayTimer.Interval = SearchEventTimeDelay.TimeSpan;
      fSearchEventDelayTimer.Tick += new EventHandler(OnSeachEventDelayTimerTick);
      
      SearchHistory = new List<string>();
      Suggestions = new ObservableCollection<string>();
      LabelText = String.Empty;
      fSuggestionDelay = false;
      fPrevText = String.Empty;
    }
    
    /// <summary>
    /// Retrieves or sets the label display text.</summary>
    public string LabelText
    {
      get {
        return (string)GetValue(LabelTextProperty);
      }
      set {
        SetValue(LabelTextProperty, value);
      }
    }

    /// <summary>
    /// Retrieves or sets the color of the label display text.</summary>
    public Brush LabelTextColor
    {
      get {
        return (Brush)GetValue(LabelTextColorProperty);
      }
      set {
        SetValue(LabelTextColorProperty, value);
      }
    }

    /// <summary>
    /// Retrieves or sets the current search mode.  Instant indicates that the search 
    /// typing will result in the search event being raised.  Delayed will use a timer
    /// to determine when the search events are raised.</summary>
    public SearchMode SearchMode
    {
      get {
        return (SearchMode)GetValue(SearchModeProperty);
      }
      set {
        SetValue(SearchModeProperty, value);
      }
    }

    /// <summary>
    /// Determines whether the search text box contains any text.</summary>
    public bool HasText
    {
      get {
        return (bool)GetValue(HasTextProperty);
      }
      private set {
        SetValue(HasTextPropertyKey, value);
      }
    }
    
    /// <summary>
    /// Sets the delay to wait before raising the search event.</summary>
    public Duration SearchEventTimeDelay
    {
      get {
        return (Duration)GetValue(SearchEventTimeDelayProperty);
      }
      set {
        SetValue(SearchEventTimeDelayProperty, value);
      }
    }

    /// <summary>
    ///  Determines whether the magnifying glass or the cancel(clear) icon in the text box is clicked.</summary>
    public bool IsIconPressed
    {
      get {
        return (bool)GetValue(IsIconPressedProperty);
      }
      private set {
        SetValue(IsIconPressedPropertyKey, value);
      }
    }

    /// <summary>
    /// Determines if the Search History menu is open.  
    /// Pressing the magnifying glass icon will open and close the menu.</summary>
    public bool HistoryIsOpen
    {
      get {
        return (bool)GetValue(HistoryIsOpenProperty);
      }
      private set {
        SetValue(HistoryIsOpenPropertyKey, value);
      }
    }

    /// <summary>
    /// Set to a list of strings you would like added to the search history.</summary>
    public List<string> SearchHistory
    {
      get {
        return (List<string>) GetValue(SearchHistoryProperty);
      }
      set {
        SetValue(SearchHistoryProperty, value);
      }
    }

    /// <summary>
    /// Set to a list of strings you would like added to the Suggestions.</summary>
    public ObservableCollection<string> Suggestions
    {
      get {
        return (ObservableCollection<string>) GetValue(SuggestionsProperty);
      }
      set {
        SetValue(SuggestionsProperty, value);
      }
    }

    /// <summary>
    /// Gets / sets the command to call when the user presses the "Advanced Search…" link.</summary>
    public ICommand AdvancedSearchCommand
    {
      get {
        return (ICommand) GetValue(AdvancedSearchCommandProperty);
      }
      set {
        SetValue(AdvancedSearchCommandProperty, value);
      }
    }

    /// <summary>
    /// Gets / sets the command to call when the user presses the "Clear Search History" link.</summary>
    public ICommand ClearSearchHistoryCommand
    {
      get {
        return (ICommand) GetValue(ClearSearchHistoryCommandProperty);
      }
      set {
        SetValue(ClearSearchHistoryCommandProperty, value);
      }
    }

    /// <summary>
    /// Event will be raised when the text needs to be searched based on the search mode.</summary>
#if !MAC_OR_LINUX
    [System.ComponentModel.Category("Behavior")]
#endif
    public event RoutedEventHandler Search
    {
      add {
        AddHandler(SearchEvent, value);
      }
      remove {
        RemoveHandler(SearchEvent, value);
      }
    }

#endregion

#region Internal Implementation

    void OnSeachEventDelayTimerTick(object o, EventArgs e)
    {
      fSearchEventDelayTimer.Stop();
      RaiseSearchEvent();
    }

    static void OnSearchEventTimeDelayChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SearchTextBox searchBox = o as SearchTextBox;
      if(searchBox != null)
      {
        searchBox.fSearchEventDelayTimer.Interval = ((Duration)e.NewValue).TimeSpan;
        searchBox.fSearchEventDelayTimer.Stop();
      }
    }

    static void OnSuggestionsValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
    {
      SearchTextBox searchBox = o as SearchTextBox;

      if ( searchBox != null ) {
        searchBox.CheckSuggestions();
      }
    }

    protected override void OnTextChanged(TextChangedEventArgs e)
    {
      base.OnTextChanged(e);
      
      HasText = (Text.Length != 0);

      if (SearchMode == SearchMode.Instant && !fSuggestionDelay) {
        try {
          fSearchEventDelayTimer.Stop();
          fSearchEventDelayTimer.Start();
        }
        catch ( System.ComponentModel.Win32Exception ) {
          // This happens occasionally and I don't know why. 
          // Multiple starts happening before it gets to
          // its tick event?
        }
        fBlockSuggestion = false;
      }
    }

    public override void OnApplyTemplate()
    {
      base.OnApplyTemplate();

      Border searchIconBorder = GetTemplateChild("PART_SearchIconBorder") as Border;
      if (searchIconBorder != null)
      {
        searchIconBorder.MouseLeftButtonDown += new MouseButtonEventHandler(IconBorder_MouseLeftButtonDown);
        searchIconBorder.MouseLeftButtonUp   += new MouseButtonEventHandler(IconBorder_MouseLeftButtonUp);
        searchIconBorder.MouseLeave          += new MouseEventHandler(IconBorder_MouseLeave);
      }

      Border historyBorder = GetTemplateChild("PART_SearchHistoryBorder") as Border;
      if (historyBorder != null)
      {
        historyBorder.MouseLeftButtonUp += new MouseButtonEventHandler(HistoryBorder_MouseLeftButtonUp);
      }
    }
    
    #region Input Event Handlers
    
    void IconBorder_MouseLeftButtonDown(object obj, MouseButtonEventArgs e)
    {
      IsIconPressed = true;
    }

    void IconBorder_MouseLeftButtonUp(object obj, MouseButtonEventArgs e)
    {
      if(!IsIconPressed) 
      { 
        return;
      }
      if(HasText && SearchMode == SearchMode.Instant) 
      { 
        Text = "";
      }
      if(HasText && SearchMode == SearchMode.Delayed)
      { 
        RaiseSearchEvent();
      }
      IsIconPressed = false;
    }

    void IconBorder_MouseLeave(object obj, MouseEventArgs e)
    {
      IsIconPressed = false;
    }

    void HistoryBorder_MouseLeftButtonUp(object obj, MouseButtonEventArgs e)
    {
      ShowHistory();
    }
        
    protected override void OnPreviewKeyDown(KeyEventArgs e)
    {
      if ( fSuggestionsPopup != null && fSuggestionsPopup.IsOpen ) {
        if ( e.Key == Key.Down ) {
          NextSuggestion();
        }
        else if ( e.Key == Key.Up ) {
          PreviousSuggestion();
        }
        else {
          base.OnPreviewKeyDown(e);
        }
      }
      else {
        if ( e.Key == Key.Down ) {
          ShowHistory();
        }
        else {
          base.OnPreviewKeyDown(e);
        }
      }
    }

    protected override void OnKeyDown(KeyEventArgs e)
    {
      if ( e.Key == Key.Escape ) {
        fBlockSuggestion = true;
        if ( fSuggestionsPopup != null && fSuggestionsPopup.IsOpen ) {
          fSuggestionsPopup.IsOpen = false;
          if ( !String.IsNullOrEmpty( fPrevText ) ) {
            Text = fPrevText;
            fPrevText = String.Empty;
            Select( Text.Length, 0 );
          }
        }
        else {
          Text = String.Empty;
          fPrevText = String.Empty;
          RaiseSearchEvent();
        }
        e.Handled = true;
      }
      else if ( e.Key == Key.Return || e.Key == Key.Return ) {
        if ( fSuggestionsPopup != null && fSuggestionsPopup.IsOpen ) {
          fSuggestionsPopup.IsOpen = false;
        }
        fBlockSuggestion = true;
        RaiseSearchEvent();
        e.Handled = true;
      }
      else {
        fBlockSuggestion = false;
        fSuggestionDelay = false;
        base.OnKeyDown(e);
      }
    }

    protected override void OnLostFocus(System.Windows.RoutedEventArgs e)
    {
      if ( fSuggestionsPopup != null && fSuggestionsPopup.IsOpen ) {
        fSuggestionsPopup.IsOpen = false;
        if ( fSuggestionDelay ) {
          RaiseSearchEvent();
        }
      }

      base.OnLostFocus( e );
    }

    void CheckSuggestions()
    {
      if ( Suggestions == null ) {
        if ( fSuggestionsView != null ) {
          ObservableCollection<string> suggs = fSuggestionsView.ItemsSource as ObservableCollection<string>;
          if ( suggs != null ) {
            suggs.CollectionChanged -= new NotifyCollectionChangedEventHandler( this.OnSuggestionCollectionChanged );
          }
          fSuggestionsView = null;
          fSuggestionsPopup = null;
        }
      }
      else {
        if ( fSuggestionsPopup == null ) {
          fSuggestionsPopup = new Popup();
          fSuggestionsPopup.Placement = PlacementMode.Bottom;
          fSuggestionsPopup.PlacementTarget = this;
          fSuggestionsPopup.AllowsTransparency = true;
          fSuggestionsPopup.StaysOpen = false;

          SystemDropShadowChrome dropShadow = new SystemDropShadowChrome();
          dropShadow.Margin = new Thickness( 6.0 );

          fSuggestionsView = new ListView();
          fSuggestionsView.ItemsSource = this.Suggestions;
          fSuggestionsView.SelectionChanged += new SelectionChangedEventHandler( this.OnSelectedSuggestionChanged );
          fSuggestionsView.MouseLeftButtonUp += new MouseButtonEventHandler( this.OnSelectedSuggestionMouseUp );

          dropShadow.Child = fSuggestionsView;

          fSuggestionsPopup.Child = dropShadow;

          fSuggestionsPopup.Width = this.ActualWidth;
        }
        else if ( fSuggestionsView != null ) {
          ObservableCollection<string> suggs = fSuggestionsView.ItemsSource as ObservableCollection<string>;
          if ( suggs != null ) {
            suggs.CollectionChanged -= new NotifyCollectionChangedEventHandler( this.OnSuggestionCollectionChanged );
          }
          fSuggestionsView.ItemsSource = this.Suggestions;
        }

        Suggestions.CollectionChanged += new NotifyCollectionChangedEventHandler( this.OnSuggestionCollectionChanged );
      }
    }
    
    void OnSelectedSuggestionMouseUp( object sender, MouseButtonEventArgs e )
    {
      if ( fSuggestionsPopup != null && fSuggestionsPopup.IsOpen ) {
        fSuggestionsPopup.IsOpen = false;
        RaiseSearchEvent();
      }
    }

    void OnSelectedSuggestionChanged( object sender, SelectionChangedEventArgs e )
    {
      if ( e.AddedItems.Count > 0 ) {
        this.fSuggestionDelay = fSuggestionsPopup.IsOpen;
        Text = e.AddedItems[0].ToString();
        Select( Text.Length, 0 );
      }
    }
    
    void OnSuggestionCollectionChanged( object sender, NotifyCollectionChangedEventArgs e )
    {
      if ( Suggestions.Count == 0 || fBlockSuggestion ) {
        fSuggestionsPopup.IsOpen = false;
      }
      else {
        fSuggestionsPopup.Width = this.ActualWidth;
        fSuggestionsPopup.IsOpen = true;
      }
    }

    #endregion
    
    private void RaiseSearchEvent()
    {
      if(fSearchEventDelayTimer.IsEnabled) fSearchEventDelayTimer.Stop();
      if ( fSuggestionDelay ) fBlockSuggestion = true; // Don't ask for new Suggestions
      fSuggestionDelay = false;
      
      if ( String.IsNullOrEmpty( fSearchText ) || fSearchText.Equals( Text ) == false ) {
        fSearchText = Text;
        RoutedEventArgs args = new RoutedEventArgs( SearchEvent );
        this.RaiseEvent( args );
      }
    }
    
    DispatcherTimer fSearchEventDelayTimer;
    
    // Search history menu and event handlers.
    
    ContextMenu fHistoryCM;

    Popup           fSuggestionsPopup;
    ListView        fSuggestionsView;
    bool            fSuggestionDelay;
    bool            fBlockSuggestion;
    string          fPrevText;
    string          fSearchText;

    void ShowHistory()
    {
      if (fSuggestionsPopup != null && fSuggestionsPopup.IsOpen) {
        fSuggestionsPopup.IsOpen = false;
      }

      fHistoryCM = new ContextMenu();

      if (AdvancedSearchCommand != null) {
        MenuItem miExampleLink = new MenuItem();
        miExampleLink.Command = AdvancedSearchCommand;
        fHistoryCM.Items.Add( miExampleLink );

        fHistoryCM.Items.Add( new Separator() );
      }

      if (SearchHistory == null || SearchHistory.Count == 0) {
        MenuItem mi = new MenuItem();
        mi.Header = UIAssets.GetString("NoSearchHistory");
        mi.IsEnabled = false;
        fHistoryCM.Items.Add(mi);
      }
      else {
        foreach (string searchTerms in this.SearchHistory) {
          MenuItem mi = new MenuItem();
          mi.Header = String.Format(UIAssets.GetString("SearchForTerms"), searchTerms);
          mi.Tag = searchTerms;
          mi.Click += new RoutedEventHandler(OnSearchHistory);
          fHistoryCM.Items.Add(mi);
        }

        if ( ClearSearchHistoryCommand != null ) {
          fHistoryCM.Items.Add( new Separator() );

          MenuItem clearHistoryMI = new MenuItem();
          clearHistoryMI.Header = UIAssets.GetString("ClearRecentSearches");
          clearHistoryMI.Command = ClearSearchHistoryCommand;
          fHistoryCM.Items.Add( clearHistoryMI );
        }
      }

      fHistoryCM.Placement = PlacementMode.Relative;
      fHistoryCM.PlacementTarget = this;
      fHistoryCM.VerticalOffset = this.ActualHeight;
      fHistoryCM.IsOpen = true;
      fHistoryCM.LayoutUpdated += new EventHandler(OnHistoryCMLayoutUpdated);
      fHistoryCM.IsVisibleChanged += new DependencyPropertyChangedEventHandler(OnHistoryCMIsVisibleChanged);

      fHistoryCM.Focus();

      HistoryIsOpen = true;
    }
    
    void OnHistoryCMIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      HistoryIsOpen = fHistoryCM.IsOpen;
    }
    
    void OnHistoryCMLayoutUpdated(object sender, EventArgs e)
    {
      // There is a known issue with certain versions of Avalon related to RenderTransform
      // causing ContextMenus to grow off the screen if their width is larger than their parent's,
      // which is why we are doing the following.
      fHistoryCM.HorizontalOffset = ActualWidth - fHistoryCM.ActualWidth + 5;
    }

    void OnSearchHistory(object sender, RoutedEventArgs e)
    {
      MenuItem mi = sender as MenuItem;
      if (mi != null) {
        string s = mi.Tag as string;
        if ( s != null ) {
          this.Text = s;
        }
      }
    }
    private void NextSuggestion()
    {
      if ( fSuggestionsView != null ) {
        if ( String.IsNullOrEmpty( fPrevText ) ) {
          fPrevText = this.Text;
        }

        int i = this.fSuggestionsView.SelectedIndex;

        i++;
        if ( i > fSuggestionsView.Items.Count - 1 ) {
          i = 0;
        }
        fSuggestionsView.SelectedIndex = i;
      }
    }
    private void PreviousSuggestion()
    {
      if ( fSuggestionsView != null ) {
        if ( String.IsNullOrEmpty( fPrevText ) ) {
          fPrevText = this.Text;
        }

        int i = this.fSuggestionsView.SelectedIndex;

        i--;
        if ( i < 0 ) {
          i = fSuggestionsView.Items.Count - 1;
        }
        fSuggestionsView.SelectedIndex = i;
      }
    }
#endregion
  }
}
