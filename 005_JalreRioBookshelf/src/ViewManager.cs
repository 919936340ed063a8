// ViewManager.cs

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Web;

using ColorDialog = System.Windows.Forms.ColorDialog;
using FolderBrowserDialog = System.Windows.Forms.FolderBrowserDialog;
using DialogResult = System.Windows.Forms.DialogResult;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.Commands;
using JalreRio.Bookshelf.ViewModel;
using JalreRio.Bookshelf.View;


namespace JalreRio.Bookshelf
{
  public static class ViewManager 
  {
    /// <summary>
    /// Cached bookshelf window. The Bookshelf getter creates it on first use, and
    /// OnBookshelfWindowClosed sets it back to null, so a closed window is never handed out again.
    /// BookshelfIsOpen, IsBookshelfWindow, MinimizeBookshelf and BookshelfRegister read this field
    /// directly, so they never create a window as a side effect.
    /// </summary>
    private static BookshelfWindow fBookshelf;
    /// <summary>
    /// Cached quick lookup window, with the same lifecycle as fBookshelf: the QuickLookupView
    /// getter creates it, and OnQuickLookupWindowClosed clears it.
    /// </summary>
    private static QuickLookupWindow fQuickLookup;
    
    /// <summary>
    /// Read only by CheckRenderMode. Changing it affects only windows passed to CheckRenderMode
    /// afterwards; windows that were already switched keep their mode.
    /// </summary>
    private static bool       fSoftwareRendering;
    /// <summary>
    /// Stored and returned exactly as set, with no logging or side effect, unlike
    /// SoftwareRendering.
    /// </summary>
    private static bool       fCanSetSoftwareRendering;
    
    // a persistent color dialog view to keep track of useful color histories.
    private static ColorDialog fColorChooser;
    
    /// <summary>
    /// Reading this property creates the window if none is cached, and it hooks Closed so the cache
    /// empties when the user closes it. Use BookshelfIsOpen instead when you only need to test for
    /// the window without making one.
    /// </summary>
    public static BookshelfWindow Bookshelf {
      get {
        if (fBookshelf == null) {
          fBookshelf = new BookshelfWindow();
          fBookshelf.Closed += OnBookshelfWindowClosed;
        }
        return fBookshelf;
      }
    }
    
    /// <summary>
    /// Same lazy pattern as Bookshelf: the first read builds the window and subscribes the handler
    /// that clears the field on close.
    /// </summary>
    public static QuickLookupWindow QuickLookupView {
      get {
        if (fQuickLookup == null) {
          fQuickLookup = new QuickLookupWindow();
          fQuickLookup.Closed += OnQuickLookupWindowClosed;
        }
        return fQuickLookup;
      }
    }
			
    /// <summary>
    /// Walks Application.Current.Windows and returns the first one with IsActive set. When the
    /// application is not in the foreground, nothing is active and the result is null. Every dialog
    /// helper below assigns this value to Owner, so in that case the dialog opens with no owner.
    /// </summary>
    public static Window ActiveWindow {
      get {
        foreach (Window w in Application.Current.Windows) {
          if (w.IsActive) {
            return w;
          }
        }
        return null;
      }
    }
    
    /// <summary>
    /// The setter also writes a trace line when the info switch is on, so the rendering choice
    /// shows up in logs.
    /// </summary>
    public static bool SoftwareRendering { 
      get {
        return fSoftwareRendering; 
      }
      set {
        fSoftwareRendering = value;
        Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "SoftwareRendering set to " + value, Constants.Info);
      }
    }
    
    public static bool CanSetSoftwareRendering { 
      get {
        return fCanSetSoftwareRendering; 
      }
      set {
        fCanSetSoftwareRendering = value;
      }
    }
    
    // HACK
    //     Some hardware/video driver combos don't seem to like our overlapping windows.
    //     This can be worked around with the application config file...
    //         		<add key="SoftwareRendering" value="true"/>
    //     ... or with the System Preferences menu Debug Options...
    //     		Render windows via software...
    
    public static void CheckRenderMode(Window window) 
    {
      // PresentationSource.FromVisual returns a source only once the window has a native handle,
      // which means after it has been shown or initialized. Calling this earlier finds no
      // HwndSource and silently leaves hardware rendering in place.
      if (SoftwareRendering) {
        HwndSource hsource = PresentationSource.FromVisual(window) as HwndSource;

        if (hsource != null) {
          // RenderMode is set per window on its HwndTarget, so each window must pass through this
          // method on its own to be forced into software rendering.
          HwndTarget htarget = hsource.CompositionTarget as HwndTarget;
          htarget.RenderMode = RenderMode.SoftwareOnly;
        }
      }
    }
    
    private static void OnBookshelfWindowClosed(object sender, EventArgs e)
    {
      // A closed WPF window cannot be shown again, so clearing the field makes the next Bookshelf
      // read construct a fresh window.
      fBookshelf = null;
    }
    
    private static void OnQuickLookupWindowClosed(object sender, EventArgs e)
    {
      // Clearing the field lets QuickLookupView and ShowQuickLookup build a new window after the
      // user closes the old one.
      fQuickLookup = null;
    }
    
    /// <summary>
    /// True from the moment the window is created, even if it has not been shown yet, until its
    /// Closed event fires.
    /// </summary>
    public static bool BookshelfIsOpen {
      get {
        return (fBookshelf != null); 
      }
    }
      
    public static void CloseAll()
    {
      // Closing a window removes it from Application.Current.Windows. The windows are therefore
      // copied into an array first, so the loop never enumerates the live collection while it
      // shrinks.
      if (Application.Current.Windows.Count > 0) {
        Window[] array = new Window[Application.Current.Windows.Count];
        Application.Current.Windows.CopyTo(array, 0);
        foreach (Window w in array) {
          try {
            if (w.Owner == null) {
              // close all windows that have no owner.
              // This will cause owned windows to be closed as well.
              w.Close();
            }
          }
          catch (Exception e) {
            // Each Close runs in its own try, so a window that throws while closing is logged and
            // the remaining top-level windows are still closed.
            Trace.WriteLineIf(
                      Constants.TSwitch.TraceError, 
                      e.ToString() + "\n" + e.StackTrace, 
                      Constants.Exceptions);
          }
        }
      }
      
      Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "All windows closed", Constants.Info);
    }
    
    /// <summary>
    /// Rebuilds the Window menu in place. Fixed items at the top are kept, then a separator is
    /// added, then one entry for every open application window, in the order of
    /// Application.Current.Windows.
    /// </summary>
    public static void PopulateWindowMenu(MenuItem wMenu)
    {
      // Counts the items bound to ShowQuickLookup or ShowBookshelf. Removal is by position, so
      // this only works while those items are the first entries. Example: the menu holds
      // Bookshelf, Quick Lookup, a separator and three old window entries, so append is 2. The
      // loop removes indices 5 down to 2, leaving the two command items.
      int append = 0;
      foreach (object item in wMenu.Items) {
        MenuItem mi = item as MenuItem;
        if (mi != null && mi.Command == AppCommand.ShowQuickLookup) {
          ++append;
        }
        else if (mi != null && mi.Command == AppCommand.ShowBookshelf) {
          ++append;
        }
      }
      
      // The loop runs from the end backwards so that each RemoveAt leaves the indices still to
      // visit unchanged.
      for (int i = wMenu.Items.Count - 1; i >= append; --i) {
        wMenu.Items.RemoveAt(i);
      }
      
      // With no fixed items left, the list starts directly with window entries and no leading
      // separator.
      if (wMenu.Items.Count > 0) wMenu.Items.Add(new Separator());
      
      // Numbering gives the first nine entries an access key, for example "_3 Title" for the third
      // window. From the tenth window on (icount 10), the header is the bare title.
      int icount = 1;
      foreach (Window w in Application.Current.Windows) {
        MenuItem     item = new MenuItem();
        if (icount < 10) {
          item.Header = "_" + icount + " " + w.Title;
        }
        else {
          item.Header = w.Title;
        }
        // The active window gets a check mark and no click handler, so choosing it does nothing.
        // Every other entry stores its window in Tag, where OnShowWindow reads it back.
        if (w.IsActive) {
          item.IsChecked = true;
        }
        else {
          item.Tag = w;
          item.Click += OnShowWindow;
        }
        wMenu.Items.Add(item);
        ++icount;
      }
    }
    
    /// <summary>
    /// Clears the submenu and refills it from MRecentlyViewed in list order, numbering it like
    /// PopulateWindowMenu. A null parent is ignored.
    /// </summary>
    public static void PopulateRecentMenu(MenuItem parent)
    {
      if (parent == null) return;
      parent.Items.Clear();
      int icount = 1;
      foreach (MRecentItem ri in MRecentlyViewed.Instance.ItemsList) {
        MenuItem     item = new MenuItem();
        if (icount < 10) {
          item.Header = "_" + icount + " " + ri.fTitle;
        }
        else {
          item.Header = ri.fTitle;
        }
        // Each entry carries its own ShowAssetCommand built around the recent item. Invoking it
        // reaches the ShowAsset(MRecentItem) overload through that command.
        item.Command = new ShowAssetCommand(ri);
        parent.Items.Add(item);
        ++icount;
      }
    }
    
    public static bool IsBookshelfWindow(Window w)
    {
      // A reference comparison against the cached field. Once the bookshelf has closed, the field
      // is null, so a closed bookshelf window no longer matches.
      return (w == fBookshelf);
    }
    
    public static bool IsAssetOpen(string inAssetURL)
    {
      // Only primary content windows whose URL string equals the argument exactly count as open. A
      // different spelling of the same book URL is not matched.
      ContentWindow existing = FindPrimaryBookWindow(inAssetURL);
      return (existing != null);
    }
    
    public static Window ShowBookshelf()
    {
      // Reading Bookshelf creates the window if needed. Un-minimizing comes before Activate or
      // Show, so an existing window is brought forward and not duplicated.
      BookshelfWindow     s = Bookshelf;
      if (s.WindowState == WindowState.Minimized) {
        s.WindowState = WindowState.Normal;
      }
      if (s.IsVisible) {
        s.Activate();
      }
      else {
        s.Show();
      }
      return s;
    }
    
    public static void ShowQuickLookup()
    {
      // Same restore-then-activate sequence as ShowBookshelf, through the lazily created quick
      // lookup window.
      QuickLookupWindow s = QuickLookupView;
      if (s.WindowState == WindowState.Minimized) {
        s.WindowState = WindowState.Normal;
      }
      if (s.IsVisible) {
        s.Activate();
      }
      else {
        s.Show();
      }
    }
    
    public static void ShowQuickLookup(string inBookURL, MSearchTerms inTerms)
    {
      // The link object exists only for this call and is disposed once ShowQuickReference returns.
      using (MVSTILink link = new MVSTILink(inBookURL))
      {
        ShowQuickReference(link, inTerms);
      }
    }
    
    /// <summary>
    /// Combines a link's query with the caller's search terms, then opens the lookup window and
    /// starts a search in it. Terms may be null here; they are only created when the link itself is
    /// a search request.
    /// </summary>
    public static void ShowQuickReference(MVSTILink link, MSearchTerms inTerms)
    {
      Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "ShowQuickLookup - " + link.BaseURL, Constants.Verbose);
      if (link.IsSearchRequest()) {
        if (inTerms == null) inTerms = new MSearchTerms();
        // The q parameter is URL-decoded before use. For example, a value of "heart%20failure"
        // becomes the Smart term "heart failure". An empty q leaves any Smart value that the
        // caller supplied unchanged.
        string term = HttpUtility.UrlDecode(link.GetSearchValue("q"));
        if (term.Length > 0) {
          inTerms.Smart = term;
        }
      }
      // The window is shown first, then fetched again through QuickLookupView. This works because
      // ShowQuickLookup has already created and cached it.
      ShowQuickLookup();
      QuickLookupWindow  lookup = QuickLookupView;
      // An all-references link searches with an empty source string, so the search covers all
      // references. Any other link restricts the search to that link.
      if (link.IsAllReferencesRequest()) {
        lookup.Search(String.Empty, inTerms);
      }
      else { 
        lookup.Search(link, inTerms);
      }
    }
    
    // HACK to prevent crashing when minimizing if shift+ctl selected...
    //     	<config:menuitem mi_target="cmdShowBook" mi_text="Show Book" mi_shortcut="Ctrl+Shift+I" mi_enabled="true" />
    public static void MinimizeBookshelf()
    {
      // Does nothing unless the bookshelf exists, is visible and is not already minimized.
      // Full-screen mode is toggled off for the bookshelf before its state is set to Minimized.
      // StartWithSystem calls this after every successful launch.
      if (fBookshelf != null && fBookshelf.IsVisible && fBookshelf.WindowState != WindowState.Minimized) {
        if (FullScreen.Instance.IsSet) {
          FullScreen.Instance.Toggle(fBookshelf);
        }
        fBookshelf.WindowState = WindowState.Minimized;
      }
    }
    
    public static void BookshelfRegister()
    {
      if (fBookshelf != null) {
        // Only forwards to an existing bookshelf; no window is created just to register.
        fBookshelf.Register();
      }
    }
    
    /// <summary>
    /// The modal dialog helpers share one pattern: the owner is the active window (possibly null),
    /// the view model is bound as DataContext, and ShowDialog blocks. The result is true for
    /// accept, false for cancel, and whatever DialogResult the dialog left otherwise.
    /// </summary>
    public static bool? Show(MessageViewModel msg)
    {
      MessageDialog dlg = new MessageDialog { Owner = ActiveWindow, DataContext = msg };
      bool? result = dlg.ShowDialog();
      return result;
    }
    
    public static bool? ShowSignIn(SignInViewModel vm)
    {
      SignInDialog dlg = new SignInDialog { Owner = ActiveWindow, DataContext = vm };
      bool? result = dlg.ShowDialog();
      return result;
    }
    
    public static bool? ShowPickList(PickListViewModel vm)
    {
      // This dialog receives its view model through the constructor rather than through
      // DataContext.
      PickListDialog dlg = new PickListDialog(vm) { Owner = ActiveWindow };
      return dlg.ShowDialog();
    }

    public static bool? ShowSharingConflicts(MNoteSharingConflicts mwsc)
    {
      // The conflicts object is wrapped in a new ConflictResolutionViewModel for each showing, so
      // no view-model state carries over between calls.
      ConflictResolutionDialog dlg = new ConflictResolutionDialog { Owner = ActiveWindow, DataContext = new ConflictResolutionViewModel(mwsc) };
      bool? result = dlg.ShowDialog();
      return result;
    }
    
    public static void ShowAboutDialog()
    {
      AboutDialog dlg = new AboutDialog { Owner = ActiveWindow };
      dlg.ShowDialog();
    }
    
    public static void ShowAssetInfo(AssetItemViewModel vm)
    {
      AssetInfoDialog dlg = new AssetInfoDialog { Owner = ActiveWindow, DataContext = vm };
      dlg.ShowDialog();
    }
    
    /// <summary>
    /// Uses the Windows Forms folder picker, which has no WPF owner. The view model's SelectedPath
    /// seeds the dialog and is overwritten only when the user presses OK. Any other outcome returns
    /// false and leaves the path untouched.
    /// </summary>
    public static bool? ShowFolderBrowser(FolderBrowserViewModel vm)
    {
      bool? result = false;
      FolderBrowserDialog fbd = new FolderBrowserDialog();
      fbd.SelectedPath = vm.SelectedPath;
      DialogResult dr = fbd.ShowDialog();
      if (dr == DialogResult.OK) {
        result = true;
        vm.SelectedPath = fbd.SelectedPath;
      }
      return result;
    }
    
    #pragma warning disable 1591
    /// <summary>
    /// The Windows Forms dialog is created once and reused, so state such as custom colors survives
    /// between calls. Only red, green and blue are copied in, so the alpha of inColor is dropped. A
    /// cancel returns null.
    /// </summary>
    public static MColor ShowColorChooser(Color inColor)
    {
      MColor result = null;
      if (fColorChooser == null) {
        fColorChooser = new ColorDialog();
      }
      fColorChooser.Color = System.Drawing.Color.FromArgb(inColor.R, inColor.G, inColor.B);
      DialogResult dr = fColorChooser.ShowDialog();
      if (dr == DialogResult.OK) {
        System.Drawing.Color c = fColorChooser.Color;
        result = new MColor(c.R, fColorChooser.Color.G, fColorChooser.Color.B);
      }
      return result;
    }
    #pragma warning restore 1591
    
    /// <summary>
    /// A null input opens the chooser preset to white. The result is still null if the user
    /// cancels.
    /// </summary>
    public static MColor ShowColorChooser(MColor inColor)
    {
      MColor result = null;
      if (inColor != null) {
        Color c = Color.FromRgb(inColor.R, inColor.G, inColor.B); 
        result = ShowColorChooser(c);
      }
      else {
        result = ShowColorChooser(Colors.White);
      }
      return result;
    }
    
    public static void ShowMissingLocationsWarning()
    {
      // The localized message is a format string that receives the brand name. The brand name is
      // also used as the box caption.
      MessageBox.Show(String.Format(UIAssets.GetString("NetworkLatencyMessage"), Brand.Instance.BrandName), 
                      Brand.Instance.BrandName, 
                      MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }
    
    public static void ShowLastHighlighterWarning()
    {
      MessageBox.Show(UIAssets.GetString("LastMarkerWarning"), UIAssets.GetString("LastMarkerTitle"), 
                      MessageBoxButton.OK, MessageBoxImage.Exclamation);
    }
    
    /// <summary>
    /// Opens help in one of two ways. When isFile is true, it uses local HTML under the help folder
    /// and prefers the current UI culture, with en-US as the fallback. Otherwise it uses a web
    /// address built from the brand's help root. Either way, the result is launched through
    /// StartWithSystem.
    /// </summary>
    public static void ShowHelp(string name, bool isFile)
    {
      Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "ShowHelp - " + name, Constants.Verbose);
      
      string  url;
      if (isFile) {
        url = "file:///";
      
        // search for this book in this language
        string serReg = MOFileRef.HelpFolder;
        
        // search for the book in any language
        string serEn = String.Format("{0}/en-US/", MOFileRef.HelpFolder);
        
        // Example: with UI culture fr-FR and an empty name, the candidates are HelpFolder +
        // "/fr-FR/index.html" and HelpFolder + "/en-US/index.html". The culture-specific file wins
        // when both exist.
        string lang = System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
        serReg += "/"; serReg += lang; serReg += "/";
        if (name.Equals(String.Empty)) {
          serReg += "index.html";
          serEn += "index.html";
        }
        else {
          serReg += name;
          serEn += name;
        }
        
        // When neither candidate exists, the user sees the missing-help warning and nothing is
        // launched.
        if (!File.Exists(serReg) && !File.Exists(serEn)) {
          MessageBox.Show(String.Format(UIAssets.GetString("MissingHelpFilesMessage"), Brand.Instance.BrandName),
                          UIAssets.GetString("MissingHelpFilesTitle"),
                          MessageBoxButton.OK, MessageBoxImage.Exclamation);
          return;
        }
        
        if (File.Exists(serReg)) {
          url += serReg;
        }
        else {
          url += serEn;
        }
      }
      else if (name.Equals(String.Empty)) {
        url = Brand.Instance.HelpHREF;
      }
      else if (name.StartsWith("http") || name.StartsWith("https")) {
        url = name;
      }
      else {
        url = Brand.Instance.HelpHREF + name;
      }
      
      StartWithSystem(url);
    }
    
    public static void ShowSupport()
    {
      // CheckNetwork(false) gates the launch. When it reports no network, this method does nothing
      // further.
      bool useNet = ((App)Application.Current).CheckNetwork(false);
      if (useNet) {
        StartWithSystem(Brand.Instance.SupportHREF);
      }
    }
    
    public static void ShowStore()
    {
      bool useNet = ((App)Application.Current).CheckNetwork(false);
      if (useNet) {
        // An empty store location means no store is configured. The user then gets the
        // missing-locations warning instead of a launch.
        if (DORREZOServices.StoreBaseHREF.Equals(String.Empty)) {
          ShowMissingLocationsWarning();
        } 
        else {
          StartWithSystem(DORREZOServices.StoreBaseHREF);
        }
      }
    }
    
    public static void ShowPrivacyPolicy()
    {
      bool useNet = ((App)Application.Current).CheckNetwork(false);
      if (useNet) {
        // Same pattern as ShowStore, using the privacy policy location.
        if (DORREZOServices.PrivacyPolicyHREF.Equals(String.Empty)) {
          ShowMissingLocationsWarning();
        } 
        else {
          StartWithSystem(DORREZOServices.PrivacyPolicyHREF);
        }
      }
    }
    
    public static void ShowMyAccount()
    {
      bool useNet = ((App)Application.Current).CheckNetwork(false);
      if (useNet) {
        // Same pattern, using the account location for both the emptiness check and the launch.
        if (DORREZOServices.AccountHREF.Equals(String.Empty)) {
          ShowMissingLocationsWarning();
        } 
        else {
          StartWithSystem(DORREZOServices.AccountHREF);
        }
      }
    }
    
    public static void ShowForgotPassword()
    {
      bool useNet = ((App)Application.Current).CheckNetwork(false);
      if (useNet) {
        // The emptiness check reads the account location, while the launch uses the
        // forgot-password location.
        if (DORREZOServices.AccountHREF.Equals(String.Empty)) {
          ShowMissingLocationsWarning();
        } 
        else {
          StartWithSystem(DORREZOServices.ForgotHREF);
        }
      }
    }
    
    public static void ShowActivationHelp()
    {
      bool useNet = ((App)Application.Current).CheckNetwork(false);
      if (useNet) {
        // The emptiness check reads the account location, while the launch uses the activation
        // help location.
        if (DORREZOServices.AccountHREF.Equals(String.Empty)) {
          ShowMissingLocationsWarning();
        } 
        else {
          StartWithSystem(DORREZOServices.ActivationHelpHREF);
        }
      }
    }
    
    /// <summary>
    /// Builds the feedback address with an isbn parameter that lists the books open in primary
    /// windows. The separator depends on whether the feedback link already has a query. Example:
    /// with no "?" in the link and open books A and B, the suffix is "?isbn=A,B".
    /// </summary>
    public static void ShowSendFeedback()
    {
      bool useNet = ((App)Application.Current).CheckNetwork(false);
      if (useNet) {
        if (DORREZOServices.AccountHREF.Equals(String.Empty)) {
          ShowMissingLocationsWarning();
        } 
        else {
          StringBuilder sb = new StringBuilder();
          if (DORREZOServices.FeedbackHREF.Contains("?")) {
            sb.Append("&isbn=");
          }
          else {
            sb.Append("?isbn=");
          }
          bool first = true;
          foreach (Window w in Application.Current.Windows) {
            ContentWindow bw = w as ContentWindow; 
            // Only primary content windows with a non-empty ISBN contribute. Each ISBN is
            // URL-encoded before it is appended.
            if (bw != null && bw.IsPrimary && !String.IsNullOrEmpty(bw.ISBN))
            {
              if (first) {
                first = false;
              }
              else {
                sb.Append(",");
              }
              sb.Append(HttpUtility.UrlEncode(bw.ISBN));
            }
          }
          string isbns = String.Empty;
          // If first is still true, no ISBN was added. The bare "?isbn=" or "&isbn=" prefix is
          // then discarded, and the feedback link is opened unchanged.
          if (!first) {
            isbns = sb.ToString();
          }
          StartWithSystem(DORREZOServices.FeedbackHREF + isbns);
        }
      }
    }
    
    public static bool? ShowRemoveHighlighterDialog(MMarker marker)
    {
      // The marker is wrapped in a fresh RemoveHighlighterViewModel for each showing. The dialog's
      // result is returned to the caller, which decides what to do with it.
      RemoveHighlighterViewModel vm = new RemoveHighlighterViewModel(marker);
      RemoveHighlighterDialog dlg = new RemoveHighlighterDialog { Owner = ActiveWindow, DataContext = vm };
      bool? result = dlg.ShowDialog();
      return result;
    }
    
    public static bool? ShowDebugDialog()
    {
      DebugOptionsDialog dlg = new DebugOptionsDialog { Owner = ActiveWindow };
      bool? result = dlg.ShowDialog();
      return result;
    }
    
    public static bool? ShowGoToDialog(GoToViewModel vm)
    {
      GoToDialog dlg = new GoToDialog { Owner = ActiveWindow, DataContext = vm };
      bool? result = dlg.ShowDialog();
      return result;
    }
    
    public static bool? ShowPrintRangeChooserDialog(MPrintRangeChooser inChooser)
    {
      PrintChooserDialog dlg = new PrintChooserDialog(inChooser) { Owner = ActiveWindow };
      bool? result = dlg.ShowDialog();
      return result;
    }
    
    /// <summary>
    /// Reuses the first activity window found among the open windows, or creates one. The private
    /// Show then restores it if minimized and activates or shows it.
    /// </summary>
    public static void ShowActivityList()
    {
      BookshelfActivityWindow indexWindow = null;
      foreach (Window w in Application.Current.Windows) {
        if (w is BookshelfActivityWindow) {
          indexWindow = w as BookshelfActivityWindow;
          break;
        }
      }
        
      if (indexWindow == null) {
        indexWindow = new BookshelfActivityWindow();
      }
    
      Show(indexWindow);
    }
    
    public static void ShowPreferences()
    {
      PreferencesDialog dlg = new PreferencesDialog();
      dlg.Owner = ActiveWindow;
      // The view model comes from the dialog's own DataContext. Saving happens only when the
      // dialog returns true and that DataContext is a PreferencesViewModel; cancel or close
      // discards the edits.
      PreferencesViewModel vm = dlg.DataContext as PreferencesViewModel;
      bool? result = dlg.ShowDialog();
      if (result == true && vm != null) {
        vm.SaveCommand.Execute(null);
      }
    }
    
    public static void ShowEditFriends()
    {
      PreferencesDialog dlg = new PreferencesDialog();
      dlg.Owner = ActiveWindow;
      PreferencesViewModel vm = dlg.DataContext as PreferencesViewModel;
      if (vm != null) {
        // The page is switched before ShowDialog because ShowDialog blocks until the dialog
        // closes.
        vm.SetToFriendsPage();
      }
      bool? result = dlg.ShowDialog();
      if (result == true && vm != null) {
        vm.SaveCommand.Execute(null);
      }
    }
    
    public static void ShowSubscribeDialog(string email)
    {
      App app = Application.Current as App;
      // Returns at once when the network check fails, so the signed-out prompt below is also
      // skipped offline.
      bool useNet = app.CheckNetwork(false);
      if (!useNet) return;
    
      // With an auth-token registration, the subscribe dialog opens with the email prefilled, and
      // any exception it raises is logged rather than passed on. Without one, the user is asked to
      // update the license instead.
      if (LicenseService.Instance.RegisteredWithAuthToken) {
        try {
          SubscribeDialog dlg = new SubscribeDialog();
          dlg.Owner = ActiveWindow;
          SubscribeViewModel vm = dlg.DataContext as SubscribeViewModel;
          if (vm != null) vm.Email = email;
          dlg.ShowDialog();
        }
        catch (Exception e)
        {
          Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
        }
      }
      else {

        // The braces after the constructor are an ordinary block, not an object initializer. The
        // properties are set by plain statements, and the trailing semicolon is an empty
        // statement.
        MessageViewModel vm = new MessageViewModel();
        {
          vm.Title = UIAssets.GetString("SubscribeWarningTitle");
          vm.AcceptText = UIAssets.GetString("UpdateLicense");
          vm.Instruction = UIAssets.GetString("SubscribeWarningLine1");
          vm.Description = UIAssets.GetString("SubscribeWarningLine2");
        };
        bool? result = Show(vm);
        if (result == true) {
          // The license update starts only when the user accepts the warning.
          app.UpdateLicense(false);
        }
      }
    }
    
    public static bool ShowURL(string inURL)
    {
      // Returns true when the process launch did not throw, and false after the failure has been
      // logged.
      return StartWithSystem(inURL);
    }
    
    public static void ShowAnnotation(MAnnotation inAnnotation, MSearchTerms inTerms)
    {
      // HACK: This is the safest way to create a URL to the cfi based book here. 
      string urlString = "vbk:" + inAnnotation.ISBN;
      // The link wraps a "vbk:" URL built from the annotation's ISBN. Carrying the annotation on
      // the link is how ShowBook learns where to navigate inside the book.
      using (MVSTILink link = new MVSTILink(urlString))
      {
        link.Annotation = inAnnotation;
        ShowBook(link, inTerms);
      }
    }
    
    public static void ShowElement(string inAssetURL, int inElementID, bool isSearchHit)
    {
      using (MVSTILink link = new MVSTILink(inAssetURL))
      {
        // Element ID and search-hit flag travel on the link, and ShowBook passes them to the
        // window through ShowVSTILink. No search terms are supplied.
        link.ElementID = inElementID;
        link.SearchHit = isSearchHit;
        ShowBook(link, null);
      }
    }
    
    public static void ShowID(string inAssetURL, string inID)
    {
      using (MVSTILink link = new MVSTILink(inAssetURL))
      {
        // The string ID is set on the link for ShowBook to navigate to.
        link.ID = inID;
        ShowBook(link, null);
      }
    }
    
    public static void ShowQueryHit(string inAssetURL, MSearchTerms inTerms, int inElementID)
    {
      using (MVSTILink link = new MVSTILink(inAssetURL))
      {
        link.ElementID = inElementID;
        // Always marked as a search hit, and the caller's terms are forwarded so the opened book
        // can use them.
        link.SearchHit = true;
        ShowBook(link, inTerms);
      }
    }
    
    // show a recent item by its asset ID, used by Mint
    public static void ShowAsset(int inAssetID)
    {
      // The asset manager maps the numeric ID to a URL. ActivateLink returns quietly if that URL
      // is null.
      string url = MAssetManager.Instance.GetURL(inAssetID);
      ActivateLink(url, null);
    }
    
    // show a recent item by its URL, used by the recent items menu
    public static void ShowAsset(MRecentItem item)
    {
      // The stored URL goes through the full ActivateLink dispatch, so a recent item can be a
      // book, a file or a web link.
      ActivateLink(item.fURL, null);
    }

    public static void ShowImageWindow(string href, bool isURL)
    {
      // create a new imageWindow for this url.
      ImageWindow     window = null;
      
      // Command-click (Shift key) forces a new window to be created.
      if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
      {
        // Unless Shift is held, this reuses the first ImageWindow whose view model Source equals
        // href. Equals is an exact string comparison, so a differently spelled address opens a new
        // window.
        foreach (Window w in Application.Current.Windows) 
        {
          if (w is ImageWindow)
          {
            ImageContentViewModel ivm = w.DataContext as ImageContentViewModel;
            if (ivm != null && ivm.Source.Equals(href)) {
              window = w as ImageWindow;
              break;
            }
          }
        }
      }
      
      if (window == null)
      {
        // isURL is handed to the new window. Reused windows ignore it, because they already
        // display the same source.
        window = new ImageWindow(href, isURL);
      }
      
      Show(window);
    }
    
    public static void ShowImageWindow(MLormeFen inBook, MFigure inFigure)
    {
      ImageWindow     window = null;

      // Command-click (Shift key) forces a new window to be created.
      if ((Keyboard.Modifiers & ModifierKeys.Shift) == 0)
      {
        // Figure windows match on both the book (by Equals) and the figure ID. The same figure in
        // another book therefore gets its own window.
        foreach (Window w in Application.Current.Windows) 
        {
          if (w is ImageWindow)
          {
            ImageContentViewModel ivm = w.DataContext as ImageContentViewModel;
            if (ivm != null 
                  && inBook.Equals(ivm.LormeFen) 
                  && inFigure.FigureID.Equals(ivm.Figure.FigureID))
            {
              window = w as ImageWindow;
              break;
            }
          }
        }
      }
      
      if (window == null)
      {
        window = new ImageWindow(inBook, inFigure);
      }
      
      Show(window);
    }   
    
    public static void ShowMovieWindow(MOFileRef inFile, string inTitle)
    {
      // create a new movieWindow for this file.
      MovieWindow     window = null;
      // Unlike the image windows, movie windows are reused whenever a match exists, whatever keys
      // are held. The match compares the view model Source with the file's full path.
      foreach (Window w in Application.Current.Windows) 
      {
        if (w is MovieWindow)
        {
          MovieContentViewModel mvm = w.DataContext as MovieContentViewModel;
          if (mvm != null && mvm.Source.Equals(inFile.FullPath)) {
            window = w as MovieWindow;
            break;
          }
        }
      }
      
      if (window == null) {
        window = new MovieWindow(inFile, inTitle);
      }
      
      Show(window);
    }
    
    public static void ShowMovieWindow(string href)
    {
      // create a new movieWindow for this url.
      MovieWindow     window = null;
      foreach (Window w in Application.Current.Windows) 
      {
        if (w is MovieWindow)
        {
          MovieContentViewModel mvm = w.DataContext as MovieContentViewModel;
          // Web movies match on the exact href string.
          if (mvm != null && mvm.Source.Equals(href)) {
            window = w as MovieWindow;
            break;
          }
        }
      }
      
      if (window == null) {
        window = new MovieWindow(href);
      }
      
      Show(window);
    }
    
    public static void ShowMovieWindow(MLormeFen inBook, MFigure inFigure)
    {
      MovieWindow     window = null;
      foreach (Window w in Application.Current.Windows) 
      {
        if (w is MovieWindow)
        {
          MovieContentViewModel mvm = w.DataContext as MovieContentViewModel;
          // Book movie figures match the same way as figure images: by book equality plus figure
          // ID.
          if (mvm != null 
                && inBook.Equals(mvm.LormeFen) 
                && inFigure.FigureID.Equals(mvm.Figure.FigureID))
          {
            window = w as MovieWindow;
            break;
          }
        }
      }
      
      if (window == null) {
        window = new MovieWindow(inBook, inFigure);
      }
      
      Show(window);
    }
    
    public static void ShowXMLFigureWindow(MLormeFen inBook, MFigure inFigure)
    {
      XMLFigureWindow     window = null;
      foreach (Window w in Application.Current.Windows) 
      {
        if (w is XMLFigureWindow)
        {
          // One XML figure window per book and figure pair. Every later request reuses it.
          XMLFigureViewModel xvm = w.DataContext as XMLFigureViewModel;
          if (xvm != null 
                && inBook.Equals(xvm.LormeFen) 
                && inFigure.FigureID.Equals(xvm.Figure.FigureID))
          {
            window = w as XMLFigureWindow;
            break;
          }
        }
      }
      
      if (window == null) {
        window = new XMLFigureWindow(inBook, inFigure);
      }
      
      Show(window);
    }
    
    public static void ShowIndex(MLormeFen inBook)
    {
      // create a new index window for this book.
      IndexWindow     indexWindow = null;
      foreach (Window w in Application.Current.Windows) {
        if (w is IndexWindow) {
          IndexWindow iw = w as IndexWindow;
          // Index windows are keyed by the book's URL string, so one index window exists per book.
          if (iw.URL.Equals(inBook.URL)) {
            indexWindow = iw;
            break;
          }
        }
      }
      
      if (indexWindow == null) {
        indexWindow = new IndexWindow(inBook);
      }
      
      Show(indexWindow);
    }
    
    public static void ShowNoteWindow(MAnnotation a)
    {
      // only create one of these windows per annotation
      NoteWindow     window = null;
      foreach (Window w in Application.Current.Windows) 
      {
        if (w is NoteWindow)
        {
          NoteWindow nw = w as NoteWindow;
          // One note window per annotation, matched by annotation ID.
          if (nw.Annotation.ID.Equals(a.ID)) {
            window = nw;
            break;
          }
        }
      }
      
      if (window == null) {
        window = new NoteWindow(a);
      }
      Window active = ActiveWindow;
      // The owner is set on new and reused windows alike. It is skipped when the note window
      // itself is active, because WPF rejects a window as its own owner.
      if (active != window) window.Owner = active;
      Show(window);
    }
    
    // for LormeFen URLs, redirect the link to the appropriate handler.
    // otherwise, assume it is a file:// URL and pass it along.
    public static void ActivateLink(string href, MSearchTerms terms)
    {
      try {
        if (href == null) return;
        if (href.StartsWith("file:///")) {
          OpenFile(href.Substring(8));
        }
        else 
        {
          using (MVSTILink link = new MVSTILink(href))
          {
            // The vbk checks are tested in this order and the first match wins. A link that
            // qualifies as several request types is handled only by the earliest branch.
            if (link.Protocol.Equals("vbk"))
            {
              if (link.IsUpdateLicenseRequest()) {
                UpdateLicense(link);
              }
              else if (link.IsDownloadContent()) {
                DownloadContent(link);
              }
              else if (link.IsSubscribeRequest()) {
                Subscribe(link);
              }
              else if (link.IsRefreshSubscriptions()) {
                ((App)Application.Current).RefreshSubscriptions();
              }
              else if (link.IsHelpRequest()) {
                ShowHelp(href, link);
              }
              else if (link.IsEStoreRequest()) {
                ShowStore(href, link);
              }
              else if (link.IsFeedbackRequest()) {
                ShowURL(DORREZOServices.FeedbackHREF);
              }
              else if (link.IsAllReferencesRequest()) {
                ShowQuickReference(link, terms);
              }
              else if (link.ISBN.Length > 0) {
                // A vbk link that has an ISBN opens as a book. The exception is a references
                // request whose asset is a dictionary or reference, which opens in quick lookup.
                if (link.IsReferencesRequest() && MAssetManager.Instance.IsDictionaryOrReference(link.BaseURL)) {
                  ShowQuickReference(link, terms);
                } 
                else  {
                  ShowBook(link, terms);
                }
              }
              else {
                // A vbk link with neither a request type nor an ISBN is treated as a file path,
                // with a leading slash ensured. For example, "docs/a.pdf" becomes "/docs/a.pdf".
                string path = link.Path;
                // it is a path to a file
                if (path.Length > 0) {
                  if (path[0] != '/') path = "/" + path;
                  OpenFile(path);
                }
              }
            }
            else if (link.Protocol.Equals("http") || link.Protocol.Equals("https")) {
              // Web links go through the network check and media detection in OpenWebLink, not
              // straight to the system.
              OpenWebLink(href, link);
            }
            else if (!String.IsNullOrEmpty(link.Protocol)) {
              // Any other named protocol is passed whole to the operating system.
              StartWithSystem(href);
            }
            else if (link.Path.Length > 0) {
              // With no protocol but a path, the link is resolved as an asset path. Otherwise the
              // whole href is taken as a file name.
              OpenPath(link);
            }
            else {
              OpenFile(href);
            }
          }
        }
      }
      catch (Exception e) {
        Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
      }
    }
    
    /// <summary>
    /// Handles license-update links. A content_href parameter, or new_books as the fallback, queues
    /// that content for download. With neither parameter, a plain license update runs.
    /// </summary>
    private static void UpdateLicense(MVSTILink link)
    {
      // badHref starts as true and turns false only once the plain-update branch has been chosen.
      // So if reading the parameters or queueing the download throws, the catch falls back to a
      // license update.
      bool badHref = true;
      try
      {
        string contentHref = link.GetSearchValue("content_href");
        if (String.IsNullOrEmpty(contentHref)) 
          contentHref = link.GetSearchValue("new_books");
        if (String.IsNullOrEmpty(contentHref)) {
          badHref = false;
          ((App)Application.Current).UpdateLicense(false);
        }
        else {
          ((App)Application.Current).AutoQueueContentDownload(HttpUtility.UrlDecode(contentHref), true);
        }
      }
      catch (Exception e)
      {
        Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
        if (badHref) {
          ((App)Application.Current).UpdateLicense(false);
        }
      }    
    }
    
    /// <summary>
    /// Queues the decoded content_href with false as the second argument, where the license-update
    /// path passes true. An empty parameter means nothing happens.
    /// </summary>
    private static void DownloadContent(MVSTILink link)
    {
      string contentHref = link.GetSearchValue("content_href");
      if (!contentHref.Equals(String.Empty)) 
      {
        ((App)Application.Current).AutoQueueContentDownload(HttpUtility.UrlDecode(contentHref), false);
      }
    }
    
    private static void Subscribe(MVSTILink link)
    {
      // The subscribe parameter carries an email address. It is URL-decoded before it prefills the
      // dialog, and an empty value shows no dialog.
      string email = link.GetSearchValue("subscribe");
      if (!email.Equals(String.Empty)) 
      {
        ShowSubscribeDialog(HttpUtility.UrlDecode(email));
      }
    }

    // vbk:help/dest=key+shortcuts
    private static void ShowHelp(string href, MVSTILink link)
    {
      // Prefers the parsed dest parameter. If parsing yields nothing, it falls back to the raw
      // text after "dest=" in href, then to a file parameter handled the same way. The raw
      // fallbacks are passed along without URL decoding.
      string dest = link.GetSearchValue("dest");
      if (dest.Equals(String.Empty)) {
        int iarg = href.IndexOf("dest=");
        // With the existing example "vbk:help/dest=key+shortcuts", when the parsed value is empty,
        // IndexOf finds "dest=". The raw text "key+shortcuts" is then handed to ShowHelp as a web
        // help name.
        if (iarg > 0) {
          string path = href.Substring(iarg + "dest=".Length);
          ShowHelp(path, false);
          // The return keeps the file parameter from being consulted once a raw dest has been
          // found.
          return;
        }
        
        string file = link.GetSearchValue("file");
        if (file.Equals(String.Empty)) {
          iarg = href.IndexOf("file=");
          if (iarg > 0) {
            file = href.Substring(iarg + "file=".Length);
            ShowHelp(file, false);
          }
        }
        else {
          ShowHelp(HttpUtility.UrlDecode(file), false);
        }
      }
      else {
        ShowHelp(HttpUtility.UrlDecode(dest), false);
      }
    }
    
    // vbk:store.show?isbn=9781416558811
    private static void ShowStore(string href, MVSTILink link)
    {
      // A raw dest with no parsed value goes straight to ShowURL. With a parsed dest, the target
      // value decides: "_blank" launches it undecoded, "_figure" opens it in an image window as a
      // URL, and anything else is decoded and launched.
      string dest = link.GetSearchValue("dest");
      if (dest.Equals(String.Empty)) {
        int iarg = href.IndexOf("dest=");
        if (iarg > 0) {
          string path = href.Substring(iarg + "dest=".Length);
          ShowURL(path);
        }
      }
      else {
        string target = link.GetSearchValue("target");
        if (target.Equals("_blank")) {
          StartWithSystem(dest);
        }
        else if (target.Equals("_figure")) {
          ShowImageWindow(dest, true);
        }
        else {
          ShowURL(HttpUtility.UrlDecode(dest));
        }
      }
    }
    
    /// open a content window, or return an already open window if the URL already exists
    public static ContentWindow ShowBook(MVSTILink link, MSearchTerms terms)
    {
      Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "ShowBook - " + link.BaseURL, Constants.Verbose);

      // Folds a q parameter into the terms, as ShowQuickReference does, creating the terms object
      // when the caller passed null.
      if (link.IsSearchRequest()) {
        if (terms == null) terms = new MSearchTerms();
        string term = HttpUtility.UrlDecode(link.GetSearchValue("q"));
        if (term.Length > 0) {
          terms.Smart = term;
        }
      }
      
      // When the book already has a primary window, that window is brought forward, navigated to
      // the link and given the new terms. This replaces any terms it had, even with null, and
      // skips the license and file checks below.
      ContentWindow window = FindPrimaryBookWindow(link.BaseURL);
      if (window != null)
      {
        Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "OpenAsBook - Activate existing open window", Constants.Verbose);
        Show(window);
        window.ShowVSTILink(link);
        window.SearchTerms = terms;
        return window;
      }
      
      // Check lic is in place and valid for book before we look at its type "book" or "PictureBook".
      if (!CheckLicense(link.BaseURL)) {
        return null;
      }

      try {
        MVBKFileInfo info = new MVBKFileInfo(link.BaseURL);
        // Missing and corrupted files are detected up front and lead to download offers. The empty
        // message means the corruption dialog shows no extra detail.
        if (info.BookIsMissing()) {
          HandleBookNotFound(link.BaseURL);
          return null;
        }
        if (info.BookIsCorrupted()) {
          HandleBookCorrupted(link.BaseURL, "");
          return null;
        }

        if (info.IsLormeFen()) {
          // GetBook can return null after its new-version prompts. In that case window stays null,
          // and the version-not-supported message below is shown.
          MLormeFen vb = GetBook(link.BaseURL);
          if (vb != null)
          {
            // Books flagged to open as quick reference are shown in the lookup window instead.
            // They are still recorded as recent and version-checked, but the method returns null
            // because no content window was created.
            if (vb.AlwaysOpenAsQuickReference)
            {
              ShowQuickReference(link, terms);
              MRecentlyViewed.Instance.AddRecentItem(link.BaseURL);
              ((App)Application.Current).AssetVersionCheck(link.BaseURL, MAssetManager.Instance.RedirectorURL, true);
              return null;
            }
            else
            {
              Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "OpenAsBook - Open lormefen in new window", Constants.Verbose);
              window = new BookWindow(vb);
            }
          }
        } 
        else if (info.IsPictureBook()) {
          MVBKPictureBook vbpb = info.CreateVBKPictureBook();
          if (vbpb != null)
          {
            Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "OpenAsBook - Open picture book in new window", Constants.Verbose);
            window = new BookWindow(vbpb);
          }
        }
        
        if (window != null) 
        {
          // Terms and link are applied before Show, so the window opens at the requested location.
          // Recent history and the version check run only after the window is shown.
          window.SearchTerms = terms;
          window.ShowVSTILink(link);
          Show(window);
          MRecentlyViewed.Instance.AddRecentItem(link.BaseURL);
          ((App)Application.Current).AssetVersionCheck(link.BaseURL, MAssetManager.Instance.RedirectorURL, true);
          return window;
        }
        
        // Reached whenever no window was built: the file is neither a LormeFen nor a picture book,
        // or GetBook or CreateVBKPictureBook returned null.
        HandleBookVersionNotSupported();
      }
      catch (FileNotFoundException) {
        // The catch blocks map failures to dialogs. A missing file offers a download, a version
        // exception offers an application update, and a corruption exception includes its message.
        // Anything else is logged and shown as a generic open error.
        Trace.WriteLineIf(Constants.TSwitch.TraceError, "OpenAsBook - File not found.", Constants.Exceptions);
        HandleBookNotFound(link.BaseURL);
      }
      catch (BookVersionException) {
        HandleBookVersionNotSupported();
      }
      catch (BookCorruptedException  e) {
        /*
        ** the book is corrupt.  Allow user to redownload the book.
        */
        HandleBookCorrupted(link.BaseURL, e.Message);
      }
      catch (Exception e) {
        Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
        MessageBox.Show(String.Format(UIAssets.GetString("OpenBookErrorMessage"), Brand.Instance.BrandName, e.Message),
                        UIAssets.GetString("OpenBookErrorTitle"),
                        MessageBoxButton.OK, MessageBoxImage.Stop);
      }
      
      return null;
    }
    
    /// <summary>
    /// Loads the book and applies the version gates. If the book requires a newer version, null is
    /// always returned, and accepting the prompt starts a version check. If the book only prefers a
    /// newer version, it is returned unless the user accepts the update.
    /// </summary>
    private static MLormeFen GetBook(string inURL)
    {
      MLormeFen book = MLormeFen.GetBook(inURL);
      if (book != null) {
        if (book.RequiresNewVersion()) {
          MessageViewModel vm = new MessageViewModel();
          {
            vm.Title = UIAssets.GetString("RequiresNewVersionTitle");
            vm.Description = UIAssets.GetString("RequiresNewVersionLine1");
            vm.Instruction = String.Format(UIAssets.GetString("RequiresNewVersionLine2"), Brand.Instance.BrandName);
            vm.AcceptText = UIAssets.GetString("Download");
            vm.CancelText = UIAssets.GetString("Cancel");
          };
          bool? result = Show(vm);
          if (result == true) {
            ((App)Application.Current).VersionCheck(false);
          }
          book = null;
        }
        else if (book.PrefersNewVersion()) {
          MessageViewModel vm = new MessageViewModel();
          {
            vm.Title = UIAssets.GetString("PrefersNewVersionTitle");
            vm.Description = UIAssets.GetString("PrefersNewVersionLine1");
            vm.Instruction = String.Format(UIAssets.GetString("PrefersNewVersionLine2"), Brand.Instance.BrandName);
            vm.AcceptText = UIAssets.GetString("Download");
            vm.CancelText = UIAssets.GetString("PrefersNewVersionCancelText");
          };
          bool? result = Show(vm);
          if (result == true) {
            ((App)Application.Current).VersionCheck(false);
            book = null;
          }
        }
      }
      return book;
    }

    private static ContentWindow FindPrimaryBookWindow(string inURL)
    {
      try {
        // A null URL returns null at once. Any exception while scanning the windows is logged and
        // also yields null.
        if (inURL == null) return null;
        foreach (Window w in Application.Current.Windows) {
          ContentWindow bw = w as ContentWindow;
          // Only primary content windows are compared, and the first one whose URL equals inURL
          // exactly is returned.
          if (bw != null && bw.IsPrimary)
          {
            if (bw.URL.Equals(inURL)) {
              return bw;
            }
          }
        }
      }
      catch (Exception e) {
        Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
      }
      
      return null;
    }
      
    /// <summary>
    /// Three gates, tested in order: the machine must be valid for licensing, a license must exist
    /// for this URL, and that license must not have expired. Each failing gate shows its own prompt
    /// and returns false, so only a book that passes all three can open.
    /// </summary>
    private static bool CheckLicense(string inURL)
    {
      if (!MAssetManager.Instance.MachineValidForLicense) {
        // prompt user to re-acquire a new license.
        MessageViewModel vm = new MessageViewModel();
        {
          vm.Title = Brand.Instance.BrandName;
          vm.AcceptText = UIAssets.GetString("UpdateLicense");
          vm.CancelText = UIAssets.GetString("Cancel");
          vm.Description = String.Empty;
          vm.Instruction = String.Format(UIAssets.GetString("LicenseNotRegistered"), Brand.Instance.BrandName);
          vm.Image = ImageResource.Instance.SystemIconsWarning;
          vm.ImageAltText = UIAssets.GetString("WarningIcon");
        };
        bool? result = Show(vm);
        // Accepting starts a license update. Either way the book does not open on this call.
        if (result == true) {
          ((App)Application.Current).UpdateLicense(false);
        }
        return false;
      } else if (!MAssetManager.Instance.HaveLicenseFor(inURL)) {
        Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "CheckLicense - Not licensed: " + inURL, Constants.Verbose); 
        // With no store configured, accepting calls UpdateLicense(true). With a store, accepting
        // opens the store base address followed by "show/" and the ISBN parsed from the book URL.
        if (DORREZOServices.StoreBaseHREF.Equals(String.Empty)) {
          MessageViewModel vm = new MessageViewModel();
          {
            vm.Title = UIAssets.GetString("NoBookLicenseTitle");
            vm.Description = UIAssets.GetString("NoBookLicenseLine1");
            vm.Instruction = UIAssets.GetString("NoBookLicenseLine2");
            vm.AcceptText = UIAssets.GetString("NoBookLicenseAcceptText");
          };
          bool? result = Show(vm);
          if (result == true) {
            ((App)Application.Current).UpdateLicense(true);
          }
        } 
        else {
          MessageViewModel vm = new MessageViewModel();
          {
            vm.Title = UIAssets.GetString("NoBookLicenseTitle");
            vm.Description = UIAssets.GetString("NoBookLicenseLine1");
            vm.Instruction = String.Format(UIAssets.GetString("NoBookLicenseCheckStore"), Brand.Instance.StoreName);
            vm.AcceptText = Brand.Instance.StoreName;
          };
          bool? result = Show(vm);
          if (result == true) {
            using (MVSTILink link = new MVSTILink(inURL))
            {
              ShowURL(DORREZOServices.StoreBaseHREF + "show/" + link.ISBN);
            }
          }
        }
        return false;
      } else if (MAssetManager.Instance.HasExpired(inURL)) {
        Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "CheckLicense - License expired: " + inURL, Constants.Verbose); 
        // The expired case mirrors the unlicensed case: it offers a license update when there is
        // no store, and the store page for the ISBN when there is one.
        if (DORREZOServices.StoreBaseHREF.Equals(String.Empty)) {
          MessageViewModel vm = new MessageViewModel();
          {
            vm.Title = UIAssets.GetString("BookExpiredTitle");
            vm.Description = UIAssets.GetString("BookExpiredLine1");
            vm.Instruction = UIAssets.GetString("BookExpiredLine2");
            vm.AcceptText = UIAssets.GetString("BookExpiredAcceptText");
          };
          bool? result = Show(vm);
          if (result == true) {
            ((App)Application.Current).UpdateLicense(true);
          }
        } 
        else {
          MessageViewModel vm = new MessageViewModel();
          {
            vm.Title = UIAssets.GetString("BookExpiredTitle");
            vm.Description = UIAssets.GetString("BookExpiredLine1");
            vm.Instruction = String.Format(UIAssets.GetString("NoBookLicenseCheckStore"), Brand.Instance.StoreName);
            vm.AcceptText = Brand.Instance.StoreName;
          };
          bool? result = Show(vm);
          if (result == true) {
            using (MVSTILink link = new MVSTILink(inURL))
            {
              ShowURL(DORREZOServices.StoreBaseHREF + "show/" + link.ISBN);
            }
          }
        }
        return false;
      }
      return true;
    }
    
    private static void HandleBookVersionNotSupported()
    {
      // Offers an application update. Only OK starts the version check; Cancel just closes the
      // message.
      MessageBoxResult result = MessageBox.Show(String.Format(UIAssets.GetString("BookVersionErrorMessage"), Brand.Instance.BrandName),
                            UIAssets.GetString("OpenBookErrorTitle"),
                            MessageBoxButton.OKCancel, MessageBoxImage.Stop);
      if (result == MessageBoxResult.OK) {
        // they want to get a new version of CVR
        ((App)Application.Current).VersionCheck(false);
      }  
    }
    
    private static void HandleBookNotFound(string inURL)
    {
      // Offers to download the missing book. Accepting calls DownloadAsset with the book URL.
      MessageViewModel vm = new MessageViewModel();
      {
        vm.Title = UIAssets.GetString("DownloadBookTitle");
        vm.Description = UIAssets.GetString("DownloadBookLine1");
        vm.Instruction = UIAssets.GetString("DownloadAssetLine2");
        vm.AcceptText = UIAssets.GetString("Download");
      };
      bool? result = Show(vm);
      if (result == true) {
        ((App)Application.Current).DownloadAsset(inURL, false);
      }
    }
    
    private static void HandleAssetNotFound(string inURL)
    {
      // Reached from OpenPath when no container can be found. The value passed here is the link's
      // path, not a full URL.
      MessageViewModel vm = new MessageViewModel();
      {
        vm.Title = UIAssets.GetString("DownloadAssetTitle");
        vm.Description = UIAssets.GetString("DownloadAssetLine1");
        vm.Instruction = UIAssets.GetString("DownloadAssetLine2");
        vm.AcceptText = UIAssets.GetString("Download");
      };
      bool? result = Show(vm);
      if (result == true) {
        ((App)Application.Current).DownloadAsset(inURL, false);
      }
    }
    
    private static void HandleBookCorrupted(string inURL, string inMessage)
    {
      MessageViewModel vm = new MessageViewModel();
      {
        vm.Title = UIAssets.GetString("ErrorOpeningBook");
        vm.Description = UIAssets.GetString("CorruptedBookError");
        // ShowBook passes an empty message when the file check found the corruption, so no detail
        // is appended. A corruption exception supplies its own message, which is formatted into
        // the description.
        if (inMessage.Length > 0) {
          vm.Description += " " + String.Format(UIAssets.GetString("CouldNotOpenBookError"), inMessage);
        }
        vm.Instruction = UIAssets.GetString("ErrorTryDownloadAgain");
        vm.AcceptText = UIAssets.GetString("Download");
      };
      bool? result = Show(vm);
      if (result == true) {
        ((App)Application.Current).DownloadAsset(inURL, false);
      }
    }
      
    // handle files already in assets
    // does not use MVSTILink.ColonFormat
    private static void OpenFile(string filename)
    {
      // This trace line is written unconditionally, unlike the switch-gated traces elsewhere in
      // the class.
      Trace.WriteLine("=========> OpenFile - " + filename);
      // A missing file only produces an error box. Existing files are wrapped in a file reference
      // and dispatched by type with an empty title.
      if (File.Exists(filename))
      {
        MOFileRef   fileRef = new MOFileRef(filename);
        OpenFile(fileRef, String.Empty);
      }
      else {
        MessageBox.Show(UIAssets.GetString("OpenFileErrorMessage"),
                        UIAssets.GetString("OpenFileErrorTitle"),
                        MessageBoxButton.OK, MessageBoxImage.Stop);
      }
    }
    
    // handle references to containers
    // does not use MVSTILink.ColonFormat
    private static void OpenPath(MVSTILink link)
    {
      // lookup the file by its Asset path
      MOFileRef   assetRef = MAssetManager.Instance.GetFileReference(link.Path);
      if (assetRef != null && assetRef.Exists) 
      {
        OpenFile(assetRef, String.Empty);
        return;
      }

      // HACK if not found, after we have previously failed to lookup the asset...
      // find the container and extract the component...
      
      MOFileRef   containerRef = MAssetManager.Instance.FindLormeFenContainer(link.Path);
      if (containerRef != null && containerRef.Exists)
      {
        // Unpacking the container resource is what makes the second GetFileReference lookup able
        // to succeed.
        MAssetDownload.Instance.UnpackContainerResource(link.BaseURL, containerRef.FullPath, false);
        
        assetRef = MAssetManager.Instance.GetFileReference(link.Path);
        if (assetRef != null && assetRef.Exists) 
        {
          OpenFile(assetRef, String.Empty);
          return;
        }
        
        MMovieLoader movieLoader = MQuickTime.GetMovieLoaderForContainerAsset(containerRef, link.Path);
        // If the movie loader can play the asset from inside the container, a movie window opens,
        // titled from the asset manager, and the loader is disposed after Show returns.
        if (movieLoader.CanQuickTimeOpen()) 
        {
          string movieTitle = MAssetManager.Instance.GetTitle(link.Path);
          MovieWindow window = new MovieWindow(movieLoader, movieTitle);
          Show(window);
          movieLoader.Dispose();
          return;
        }
        else if (movieLoader.ShouldUserInstallQuickTime()) 
        {
          AskUserToInstallQuickTime();
          return;
        }
        else 
        {
          MessageViewModel vm = new MessageViewModel();
          {
            vm.Title = UIAssets.GetString("AssetRequiresNewVersionTitle");
            vm.Description = String.Format(UIAssets.GetString("AssetRequiresNewVersionLine1"), Brand.Instance.BrandName);
            vm.Instruction = UIAssets.GetString("AssetRequiresNewVersionLine2");
            vm.AcceptText = UIAssets.GetString("CheckForUpdateButton");
            vm.CancelText = UIAssets.GetString("Cancel");
          };
          bool? result = Show(vm);
          if (result == true) {
            ((App)Application.Current).VersionCheck(false);
            return;
          }
        }
      }
      else {
        HandleAssetNotFound(link.Path);
      }
    }
    
    // handle files already in assets
    private static void OpenFile(MOFileRef inFile, string inTitle)
    {
      // The extension test ignores case. For example, "9781234.vbk" is re-dispatched as
      // "vbk:9781234" through ActivateLink, so it opens like any other vbk book link.
      if (inFile.Extension.ToLower().Equals("vbk")) {
        // HACK
        // recorded by the VitalFile, 
        // not ported to a protocol
        string href = "vbk:" + inFile.FileNameNoExtension;
        ActivateLink(href, null);
      } 
      else if (inFile.FullPath.EndsWith(".jpg") || 
          inFile.FullPath.EndsWith(".png") || 
          inFile.FullPath.EndsWith(".gif")) {
        ShowImageWindow(inFile.FullPath, false);
      } 
      else if (MQuickTime.CanOpenFile(inFile)) {
        ShowMovieWindow(inFile, inTitle);
      } 
      else if (!StartWithSystem(inFile.FullPath)) { // any other type of file, send it to the system
        if (MQuickTime.ShouldUserInstallQuickTime(inFile)) {
          AskUserToInstallQuickTime();
        } 
        else {
           MessageBox.Show(UIAssets.GetString("CantOpenFileMessage"),
                          UIAssets.GetString("CantOpenFileTitle"),
                          MessageBoxButton.OK, MessageBoxImage.Stop);
        }
      }
    }
    
    // handle web references
    private static void OpenWebLink(string href, MVSTILink link)
    {
      bool useNet = ((App)Application.Current).CheckNetwork(false);
      // Offline, the link is dropped silently and is not added to the recent list.
      if (!useNet) return;
      
      try {
        // The web link is recorded as recent before any attempt to open it, so it stays in the
        // list even if opening fails.
        MRecentlyViewed.Instance.AddRecentItem(href);
        
        // Lowercasing makes this extension test case-insensitive; for example, ".../photo.JPG"
        // opens in an image window.
        string lowerHref = href.ToLower();
        if (lowerHref.EndsWith(".jpg") || 
            lowerHref.EndsWith(".png") || 
            lowerHref.EndsWith(".gif")) 
        {
          ShowImageWindow(href, true);
        } 
        else if (MQuickTime.CanOpenURL(href)) {
          ShowMovieWindow(href);
        } 
        else 
        {
          StartWithSystem(href);
        }
      }
      catch (Exception e) {
        // Any failure here is shown to the user with the exception's message, unlike ActivateLink,
        // which only logs.
        MessageBox.Show(e.Message,
                        UIAssets.GetString("OpenURLErrorTitle"),
                        MessageBoxButton.OK, MessageBoxImage.Stop);
      }
    }
    
    // ask the user to get a new version of quicktime
    private static void AskUserToInstallQuickTime()
    {
      MessageBoxResult result = MessageBox.Show(UIAssets.GetString("InstallQTMessage"),
                        UIAssets.GetString("InstallQTTitle"), 
                        MessageBoxButton.YesNo, MessageBoxImage.Question);
      // Only a Yes answer launches the download page through the system; No does nothing.
      if (result == MessageBoxResult.Yes) {
        StartWithSystem("http://www.apple.com/quicktime/download/");
      }
    }
    
    // Open a specific window when the user selects the window item in the Window menu
    private static void OnShowWindow(object sender, RoutedEventArgs e)
    {
      // The window comes from the Tag that PopulateWindowMenu set. Handled is set only when a
      // window was found, which stops the click from bubbling further.
      MenuItem mi = e.Source as MenuItem;
      if (mi != null) {
        Window w = mi.Tag as Window;
        if (w != null) {
          Show(w);
          e.Handled = true;
        }
      }
    }
    
    #region Window management
    
    private static void Show(Window w)
    {
      if (w != null) {
        // A minimized window is restored first. In full-screen mode, monitored windows come back
        // maximized and others come back normal; outside full-screen mode, all come back normal.
        if (w.WindowState == WindowState.Minimized) {
          // HACK: In full screen mode, all windows are maximized.  
          // Show them maximized, even if the initializer passes in a NORMAL state.
          if (FullScreen.Instance.IsSet) {
            if (FullScreen.Instance.IsMonitored(w)) {
              w.WindowState = WindowState.Maximized;
            }
            else {
              w.WindowState = WindowState.Normal;
            }
          }
          else {
            w.WindowState = WindowState.Normal;
          }
        }
        try {
          // Visible windows are activated and hidden ones are shown. WPF throws
          // InvalidOperationException when Show is called on a window that has already closed, and
          // that case is only logged here.
          if (w.IsVisible) {
            w.Activate();
          }
          else {
            w.Show();
          }
        }
        catch (InvalidOperationException e) {
          Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
        }
      }
    }
    
    #endregion
    #region Launch applications
    
    // show a webpage by opening it in the default browser
    private static bool StartWithSystem(string path)
    {
      Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "StartWithSystem - " + path, Constants.Verbose);
      bool result = false;
      try
      {
        // On .NET Framework, Process.Start(string) uses the shell, so web addresses and documents
        // open in their associated applications.
        Process.Start(path);
        // The result becomes true only when Start did not throw. A successful launch also
        // minimizes the bookshelf through MinimizeBookshelf.
        result = true;
        // HACK to prevent crashing when minimizing if shift+ctl selected...
        MinimizeBookshelf();
      }
      catch (Exception e)
      {
        // Failures are logged with the path and exception, and false is returned. The callers
        // decide whether to tell the user.
        Trace.WriteLineIf(Constants.TSwitch.TraceError, "Could not run '" + path + "'\n   " + e.ToString() + "\n" + e.StackTrace, Constants.Exceptions);
      }
      return result;
    }
    
    #endregion
  }
}
