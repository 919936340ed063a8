/*
 * Starts or stops the "spin" storyboard on BusyImage whenever the IsBusy property changes, and
 * exposes the control to UI Automation as a progress bar. Setting IsBusy fires IsBusyChanged,
 * which calls RefreshAnimation.
 */
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using JalreRio.Bookshelf.View.AutomationPeers;

namespace JalreRio.Bookshelf.View
{
	public partial class BusyAnimation : UserControl
	{
		public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
			"IsBusy",
			typeof(bool),
			typeof(BusyAnimation),
			new FrameworkPropertyMetadata(false, IsBusyChanged)
		);

		public bool IsBusy
		{
			get { return (bool)GetValue(IsBusyProperty); }
			set { SetValue(IsBusyProperty, value); }
		}

		/// <summary>
		/// WPF calls this only when the value actually changes, so with the false default nothing
		/// runs until IsBusy is first set true.
		/// </summary>
		private static void IsBusyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
		{
			var ba = sender as BusyAnimation;
			ba.RefreshAnimation();
		}

		public BusyAnimation()
		{
			this.InitializeComponent();
		}

		void RefreshAnimation()
		{
			var spin = BusyImage.FindResource("spin") as Storyboard;
			if (spin != null)
			{
				if (this.IsBusy)
				{
					// Beginning it as controllable is what lets Stop(this) halt it later.
					spin.Begin(this, true);
				}
				else
				{ 
					spin.Stop(this);
				}
			}
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new BusyAnimationAutomationPeer(this);
		}
	}
}

namespace JalreRio.Bookshelf.View.AutomationPeers
{
	public class BusyAnimationAutomationPeer : ViewAutomationPeer
	{
		/// <summary>
		/// Presents the control to automation clients as a ProgressBar named "BusyAnimation".
		/// </summary>
		public BusyAnimationAutomationPeer(BusyAnimation view) : base(view, "BusyAnimation", AutomationControlType.ProgressBar, true) { }
	}
}
