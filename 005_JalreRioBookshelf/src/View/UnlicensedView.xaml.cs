using System.Windows.Automation.Peers;
using System.Windows.Controls;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// Shown in place of content this computer holds no licence for: offers the licence update.
	/// </summary>
	public partial class UnlicensedView : UserControl
	{
		public UnlicensedView()
		{
			InitializeComponent();
			fMessage.Text = string.Format(UIAssets.GetString("LicenseNotRegistered"), Brand.Instance.BrandName);
			fUpdate.Content = UIAssets.GetString("UpdateLicense");
		}

		protected override AutomationPeer OnCreateAutomationPeer()
		{
			return new UnlicensedViewAutomationPeer(this);
		}
	}
}
