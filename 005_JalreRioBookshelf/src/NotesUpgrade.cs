using System;
using System.ComponentModel;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf {
	/// <summary>
	/// Upgrades the notes database on a worker thread, reporting the upgrade's progress.
	/// </summary>
	public class NotesUpgrade : AsyncTask {
		#region AsyncTask Members

		protected override void ExecuteTask(object sender, DoWorkEventArgs e) {
			using(MNoteUpgrade upgrade = new MNoteUpgrade()) {
				upgrade.ProgressUpdate += (s, a) => ReportProgress(upgrade.Progress, UIAssets.GetString("NotesUpgradeProgress"));
				upgrade.UpgradeDatabase();
				}
			}
		#endregion
		}
	}
