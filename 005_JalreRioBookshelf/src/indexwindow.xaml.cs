/*
 * Shows a window for a single MLormeFen book through an IndexViewModel and closes itself when the
 * book raises BookRefReleasing. Its routed command and menu handlers pass actions such as recent
 * files, window list, bookshelf, quick lookup, preferences, help and about on to ViewManager or
 * the App. The FullScreen singleton monitors the window from initialization until a close that is
 * not cancelled, and that same closing step removes the book event handler so the book's event no
 * longer references this window.
 */
using System;
using System.ComponentModel;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media.Animation;
using System.Xml.XPath;
using Microsoft.Win32;

using JalreRio.Bookshelf.View;
using JalreRio.Bookshelf.ViewModel;
using JalreRio.Bookshelf.Base;
using System.Windows.Automation.Peers;

namespace JalreRio.Bookshelf
{
    public partial class IndexWindow : Window
    {
        private PersistState fStateInfo;

        /// <summary>
        /// Protected so outside callers must supply a book; the public constructor chains here to
        /// load the XAML, hook Loaded and create PersistState under the "IndexWindow" key before
        /// the view model is attached.
        /// </summary>
        protected IndexWindow()
        {
            this.InitializeComponent();
            this.Loaded += this.OnLoaded;

            fStateInfo = new PersistState(this, "IndexWindow");
        }

        public IndexWindow(MLormeFen inBook) : this()
        {
            IndexViewModel viewModel = new IndexViewModel(inBook);
            this.DataContext = viewModel;

            // Lets the book close this window when its reference is released; OnClosing removes
            // the handler again.
            viewModel.LormeFen.BookRefReleasing += this.OnBookRefReleasing;
        }

        public string URL
        {
            get
            {
                IndexViewModel viewModel = this.DataContext as IndexViewModel;
                // Returns an empty string instead of null while no IndexViewModel is the data
                // context.
                if (viewModel == null) return string.Empty;

                return viewModel.LormeFen.URL;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewManager.CheckRenderMode(this);
        }

        private void OnBookRefReleasing(object sender, EventArgs e)
        {
            this.Close();
        }

        private void OnRecentSubmenuOpening(object sender, RoutedEventArgs e)
        {
            ViewManager.PopulateRecentMenu(e.Source as MenuItem);
            // Marking the event handled stops the routed event from bubbling further once the
            // submenu has been filled.
            e.Handled = true;
        }

        private void OnWindowSubmenuOpened(object sender, RoutedEventArgs e)
        {
            MenuItem submenu = e.Source as MenuItem;
            ViewManager.PopulateWindowMenu(submenu);
            e.Handled = true;
        }

        private void ShowBookshelfExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewManager.ShowBookshelf();
            e.Handled = true;
        }

        private void ShowQuickLookupExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewManager.ShowQuickLookup();
            e.Handled = true;
        }

        private void AlwaysCanExecute(object sender, System.Windows.Input.CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void ApplicationCommandsClose(object sender, ExecutedRoutedEventArgs e)
        {
        	this.Close();
        }

        private void ExitCommandExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            (App.Current as App).ExitApplication(false);
        }
        
        private void ShowPreferencesCommandExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewManager.ShowPreferences();
        }

        private void ToggleFullScreenExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            FullScreen.Instance.Toggle(this);
        }

        private void ApplicationCommandsHelp(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewManager.ShowHelp(string.Empty, false);
        }

        private void AboutCommandExecute(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            ViewManager.ShowAboutDialog();
        }
        
        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
            // Monitoring starts as soon as the window finishes initialization, before it is loaded
            // or shown.
            FullScreen.Instance.StartMonitor(this);
        }

        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            // base.OnClosing raises the Closing event first, so any handler there can cancel
            // before this cleanup runs.
            base.OnClosing(e);
            
            if (!e.Cancel)
            {
                IndexViewModel vm = this.DataContext as IndexViewModel;
                if (vm != null)
                {
                    if (vm.LormeFen != null)
                    {
                        vm.LormeFen.BookRefReleasing -= this.OnBookRefReleasing;
                    }
                }
            	
                // Only reached when the close goes ahead, so a cancelled close keeps both the
                // full-screen monitor and the book subscription active.
                FullScreen.Instance.StopMonitor(this);
            }
        }
    }
}
