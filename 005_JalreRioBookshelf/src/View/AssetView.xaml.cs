/*
 * Shows an asset beside a detail pane whose visibility follows ShowDetails, which is bound to
 * AssetDetails.IsVisible once an AssetViewModel becomes the data context. Each change runs
 * CheckShowDetails. When details are shown, it restores the pane to the width saved in the view
 * model; when hidden, it collapses the pane to zero. Meanwhile the pane's size handler keeps that
 * saved width up to date.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using JalreRio.Bookshelf.ViewModel;
using System.Windows.Controls;


namespace JalreRio.Bookshelf.View
{
    public partial class AssetView : UserControl
    {
        /// <summary>
        /// Defaults to true, so details show until the binding or a caller says otherwise.
        /// </summary>
        public static readonly DependencyProperty ShowDetailsProperty =
            DependencyProperty.Register("ShowDetails", typeof(bool), typeof(AssetView), new PropertyMetadata(true, OnShowDetailsChanged));

        private GridLength fZeroGridLength = new GridLength(0);

        public AssetView()
        {
            InitializeComponent();
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
        }

        public bool ShowDetails
        {
            get { return (bool)GetValue(ShowDetailsProperty); }
            set { SetValue(ShowDetailsProperty, value); }
        }

        private static void OnShowDetailsChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            AssetView view = o as AssetView;
            if(view != null)
            {
                view.CheckShowDetails();
            }
        }

        private void CheckShowDetails()
        {
            AssetViewModel vm = this.DataContext as AssetViewModel;
            if (ShowDetails == true)
            {
                if (vm != null)
                {
                    // Restores the width recorded by OnAssetDetailsSizeChanged, so a pane last at
                    // 320 pixels reopens at 320.
                    vm.AssetDetails.DetailWidth = new System.Windows.GridLength(vm.AssetDetails.SavedDetailWidth);
                }
                fDetailColumn.MinWidth = 50;
                fSplitColumn.MinWidth = 5;
                fDetailSplitter.Visibility = Visibility.Visible;
                fDetailView.Visibility = Visibility.Visible;
            }
            else
            {
                // Minimums are cleared so a zero width is not held open by the 50 and 5 pixel
                // minimums set when the pane is shown.
                fSplitColumn.MinWidth = 0;
                fDetailColumn.MinWidth = 0;
                
                if (vm != null)
                {
                    vm.AssetDetails.DetailWidth = fZeroGridLength;
                }
                fDetailSplitter.Visibility = Visibility.Collapsed;
                fDetailView.Visibility = Visibility.Collapsed;
            }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            AssetViewModel vm = this.DataContext as AssetViewModel;
            if (vm != null)
            {
                // The path is relative to the new data context, and the binding is made only when
                // that context is an AssetViewModel.
                SetBinding(ShowDetailsProperty, "AssetDetails.IsVisible");
            }
        }

        private void OnAssetDetailsSizeChanged(object sender, SizeChangedEventArgs e)
        {
            AssetViewModel vm = this.DataContext as AssetViewModel;
            // The width is kept only while above 1 pixel, so collapsing the pane to zero does not
            // overwrite it: a pane at 300 that is hidden keeps 300 as SavedDetailWidth.
            if (fDetailView.ActualWidth > 1 && vm != null)
            {
                vm.AssetDetails.SavedDetailWidth = fDetailView.ActualWidth;
            }
        }



        #region AutomationPeerOverriding
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new AssetViewAutomationPeer(this);
        }
        #endregion AutomationPeerOverriding
    }

    /// <summary>
    /// Reports the view as a pane that sits in neither the control nor the content view of the UI
    /// Automation tree.
    /// </summary>
    public class AssetViewAutomationPeer : FrameworkElementAutomationPeer
    {
        public AssetViewAutomationPeer(AssetView control)
            : base(control)
        {
            //no-op
        }

        protected override string GetClassNameCore()
        {
            return "AssetView";
        }

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.Pane;
        }

        protected override bool IsContentElementCore()
        {
            return false;
        }

        protected override bool IsControlElementCore()
        {
            return false;
        }
    }
}
