/*
 * Finds, on a background worker, which books in the given categories have a non-empty URL with no
 * local asset. It collects those URLs for the caller to read from MissingAssets once the task is
 * done.
 */
using System;
using System.Collections;
using System.ComponentModel;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf {
	public class AsyncMissingAssets : AsyncTask {
		public static readonly int BUF_SIZE = 3 * 1024;

		public AsyncMissingAssets(ArrayList cats) {
			fCats = cats;
			}

		public ArrayList MissingAssets {
			get {
				return fMissingAssets;
				}
			}

		#region AsyncTask Members

		protected override void ExecuteTask(object sender, DoWorkEventArgs e) {
				// This is a time consuming process when executed on the worker thread
			MBookListManager manager = new MBookListManager();

			manager.Categories = fCats;
			manager.BuildResults();

			ArrayList list = manager.BookList();
			// Entries with an empty URL are skipped rather than reported as missing.
			foreach(MNavTreeItem item in list) {
				if(!item.URL.Equals( String.Empty) && !MAssetManager.Instance.AssetExists(item.URL)) {
					fMissingAssets.Add(item.URL);
					}
				}
			}
		#endregion
		#region internal data

		private ArrayList fCats;

		private ArrayList fMissingAssets = new ArrayList();

		#endregion
		}
	}
