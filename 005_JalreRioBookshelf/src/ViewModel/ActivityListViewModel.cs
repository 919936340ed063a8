/*
 * Keeps an observable list of activity rows in step with the shared activity list, rebuilding
 * every row on each change notice. The subscription is weak, so the singleton does not keep this
 * view model alive.
 */
using System.Collections;
using System.Collections.ObjectModel;

using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;
using JalreRio.Mvvm.WeakEvents;

namespace JalreRio.Bookshelf.ViewModel {
	public class ActivityListViewModel : ViewModelBase {
		ObservableCollection<ActivityItemViewModel>	fItems;
		public ActivityListViewModel() {
			LoadList();
			MActivityList.Instance.ActivityListChanged += EventHandlerUtils.MakeWeak<System.EventArgs>( OnActivityListChanged, eh => MActivityList.Instance.ActivityListChanged -= eh );
		}
		public ObservableCollection<ActivityItemViewModel> Items {
			get {
				if (fItems == null) {
					fItems = new ObservableCollection<ActivityItemViewModel>();
				}
				return fItems;
			}
		}
		void OnActivityListChanged(object sender, System.EventArgs e) {
			LoadList();
		}
		void LoadList() {
			// Clearing first means each change notice replaces all rows instead of appending
			// duplicates.
			Items.Clear();
			ActivityItemViewModel activity;
			ArrayList infoList = MActivityList.Instance.ActivityInfoList;
			foreach (MActivityInfo info in infoList) {
				activity = new ActivityItemViewModel();
				activity.Timestamp = info.Timestamp;
				activity.Description = info.Desc;
				// A non-empty message is joined to the status with " - "; otherwise the status is
				// shown alone.
				if (info.Message.Equals(string.Empty))
					activity.Status = info.Status;
				else
					activity.Status = info.Status + " - " + info.Message;
				Items.Add(activity);

			}
		}
	}
}
