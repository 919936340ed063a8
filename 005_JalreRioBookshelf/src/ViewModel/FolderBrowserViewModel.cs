/*
 * Holds the folder path chosen in a folder browser, starting as an empty string.
 */
using System;

using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel {
  public class FolderBrowserViewModel : ViewModelBase {
    public FolderBrowserViewModel() {
      SelectedPath = String.Empty;
    }

    public String SelectedPath { get; set; }
  }
} // namespace
