/*
 * A view model that holds a title list and a details panel and keeps the details showing the
 * list's current title. Selection changes reach the details through the list's PropertyChanged,
 * and SetCurrentAsset also pushes them directly. On view close, both child view models have their
 * close commands run, details first.
 */
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	public class AssetViewModel : ViewModelBase
	{
		AssetTitlesViewModel	fAssetListVM;
		AssetDetailsViewModel	fAssetDetailsVM;

        public AssetViewModel ()
		{
            fAssetListVM = new AssetTitlesViewModel ();
            fAssetDetailsVM = new AssetDetailsViewModel ();
            // A title chosen in the list shows its highlights and notes in the details.
            fAssetListVM.PropertyChanged += (s, e) => { if (e.PropertyName == "CurrentItem") fAssetDetailsVM.SetCurrentAsset(fAssetListVM.CurrentItem, fAssetListVM.SearchIsSet, fAssetListVM.Filter); };
		}


        public AssetTitlesViewModel AssetList
		{
			get { return fAssetListVM; }
		}


        public AssetDetailsViewModel AssetDetails
		{
			get { return fAssetDetailsVM; }
		}


        public void SetCurrentAsset(AssetItemViewModel ivm)
		{
            AssetList.CurrentItem = ivm;
            // The direct call updates the details even if assigning CurrentItem raises no change
            // notification. If it does raise one, the details get the same asset twice.
            AssetDetails.SetCurrentAsset (ivm, AssetList.SearchIsSet, AssetList.Filter);
		}


		protected override void OnViewClosed()
		{
			fAssetDetailsVM.CloseCommand.Execute(null);
			fAssetListVM.CloseCommand.Execute(null);
		}


	}
}
