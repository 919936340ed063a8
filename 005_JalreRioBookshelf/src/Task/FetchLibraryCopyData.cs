using System;
using System.Collections;
using System.ComponentModel;
using System.IO;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.Task {
	/// <summary>
	/// Checks a library folder on a disc or removable drive on a worker thread: lists the books
	/// (.vbk, .pdf) not yet in the local library with where each is to be copied, their total size
	/// and the free space in the default content folder.
	/// </summary>
	public class FetchLibraryCopyData : AsyncTask {
		private readonly string fSrcFolder;
		private ArrayList fCopyList = new ArrayList();

		public FetchLibraryCopyData(string srcFolder) {
			fSrcFolder = srcFolder;
			LibraryInfoText = LocalDiskText = String.Empty;
			}

		/// <summary>CopyData for each book to install; filled only by the worker.</summary>
		public ArrayList CopyList { get { return fCopyList; } }
		public long FreeBytesAvailiable { get; private set; }
		public long TotalFileSize { get; private set; }
		public string LibraryInfoText { get; private set; }
		public string LocalDiskText { get; private set; }

		#region AsyncTask Members

		protected override void ExecuteTask(object sender, DoWorkEventArgs e) {
			string destFolder = MOFileRef.DefaultLibraryFolder;
			ArrayList list = new ArrayList();
			long total = 0;
			foreach (string file in Directory.GetFiles(fSrcFolder, "*.*", SearchOption.AllDirectories)) {
				if (IsAsyncCallCanceled) {
					return;
					}
				string ext = Path.GetExtension(file).ToLowerInvariant();
				if (ext != ".vbk" && ext != ".pdf") {
					continue;
					}
				string url = "vbk:" + Path.GetFileNameWithoutExtension(file);
				// Books already installed (anywhere in the library folders) are not copied again.
				if (MAssetManager.Instance.AssetExists(url)) {
					continue;
					}
				CopyData cd = new CopyData();
				cd.AssetURL = url;
				cd.SrcFile = file;
				cd.DestFile = Path.Combine(destFolder, file.Substring(fSrcFolder.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
				list.Add(cd);
				total += new FileInfo(file).Length;
				}
			string root = Path.GetPathRoot(Path.GetFullPath(destFolder));
			FreeBytesAvailiable = new DriveInfo(root).AvailableFreeSpace;
			TotalFileSize = total;
			fCopyList = list;
			LibraryInfoText = String.Format(UIAssets.GetString("CopyLibraryInfo"), list.Count, (total / 1048576.0).ToString("f2"));
			LocalDiskText = String.Format(UIAssets.GetString("CopyLocalDisk"), (FreeBytesAvailiable / 1048576.0).ToString("f2"), root);
			}
		#endregion
		}
	}
