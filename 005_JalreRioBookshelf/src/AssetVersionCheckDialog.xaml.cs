/*
 * Closes itself when the view model set as its DataContext raises Done. The constructor hooks
 * Loaded and DataContextChanged and attaches a PersistState under "AssetVersionCheck" with size
 * saving off, so only the window's place is remembered. Each DataContext that is an
 * AssetVersionCheckViewModel gets the Done handler. A closing that is not cancelled removes the
 * handler from the current context.
 */
using System;
using System.ComponentModel;
using System.Windows;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf
{
    /// <summary>
    /// Interaction logic for AssetVersionCheckDialog.xaml
    /// </summary>
    public partial class AssetVersionCheckDialog : Window
    {
        public AssetVersionCheckDialog()
        {
            InitializeComponent();
            Loaded += new RoutedEventHandler(OnLoaded);                        
            
            // False keeps only Left and Top in the preferences, not the size or the maximized
            // state.
            fStateInfo = new PersistState(this, "AssetVersionCheck", false);
            
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewManager.CheckRenderMode(this);
        }

        /// <summary>
        /// Every change to an AssetVersionCheckViewModel adds a handler. Only the context in place
        /// at closing has its handler removed, in OnClosing.
        /// </summary>
        void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AssetVersionCheckViewModel avcvm = (this.DataContext as AssetVersionCheckViewModel);            
            if(avcvm != null)
            {
                avcvm.Done += new EventHandler(OnVersionCheckDone);   
            }
        }

        void OnVersionCheckDone(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// base.OnClosing raises Closing first, so handlers there, including PersistState's, can
        /// cancel before the Done handler is detached.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                AssetVersionCheckViewModel avcvm = (this.DataContext as AssetVersionCheckViewModel);
                if (avcvm != null)
                {
                    // A new delegate over the same target and method compares equal, so this
                    // removes the handler added in OnDataContextChanged.
                    avcvm.Done -= new EventHandler(OnVersionCheckDone);
                }
            }
        }

        #region Member Variables

        private PersistState fStateInfo = null;

        #endregion
    }
}
