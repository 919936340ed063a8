/*
 * Defines an event-args type that carries a URL and search terms, and a small dialog window that
 * reads one line of text. The dialog sets up persisted window state in its constructor and checks
 * the render mode once it has loaded. It puts focus in the text box whenever it is activated.
 * Accept and cancel each set DialogResult and close the window; accept first copies the typed text
 * into the GoToViewModel held as DataContext.
 */
#region Using directives

using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Automation;
using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.ViewModel;
using JalreRio.Mvvm.WeakEvents;

#endregion

namespace JalreRio.Bookshelf
{
    public class SearchBookEventArgs : EventArgs
    {
        private string fURL;
        private MSearchTerms fTerms;

        public SearchBookEventArgs(string inURL, MSearchTerms inTerms)
        {
            fURL = inURL;
            fTerms = inTerms;
        }

        public string URL => fURL;

        public MSearchTerms Terms => fTerms;
    }

    public partial class GoToDialog : Window
    {
        private PersistState fStateInfo;
    
        public GoToDialog()
        {
            InitializeComponent();
            Loaded += OnLoaded;
     
            fStateInfo = new PersistState(this, nameof(GoToDialog), false);
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            ViewManager.CheckRenderMode(this);
        }

        protected override void OnActivated(EventArgs e)
        {
            base.OnActivated(e);
            // Focus is set on every activation, not only the first, so switching back to the
            // dialog lets typing resume in the box at once.
            fTextBox.Focus();
        }

        /// <summary>
        /// Setting DialogResult ends ShowDialog with that value; the explicit Close also covers a
        /// non-modal show. The typed text goes to the view model's Value first.
        /// </summary>
        private void OnAcceptClick(object sender, RoutedEventArgs e)
        {
            ((GoToViewModel)DataContext).Value = fTextBox.Text;
            DialogResult = true;
            Close();
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
