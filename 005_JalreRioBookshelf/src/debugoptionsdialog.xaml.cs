/*
 * Shows a debug options window bound to a new DebugOptionsViewModel, with its window state kept
 * through PersistState; the OK button only closes the window, and the render mode is checked once
 * it loads.
 */
using System.Windows;
using System.Windows.Controls;

using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf
{
    public partial class DebugOptionsDialog : Window
    {
        private PersistState fStateInfo;

        public DebugOptionsDialog()
        {
            this.InitializeComponent();
            this.Loaded += this.OnLoaded;

            fStateInfo = new PersistState(this, "DebugOptionsDialog", false);
            this.DataContext = new DebugOptionsViewModel();
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewManager.CheckRenderMode(this);
        }

        private void OnOKClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
