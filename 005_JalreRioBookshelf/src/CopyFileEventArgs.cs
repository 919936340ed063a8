/*
 * Immutable event arguments carrying an asset URL and a message, both fixed in a constructor and
 * exposed through read-only properties.
 */
using System;

namespace JalreRio.Bookshelf
{
  public class CopyFileEventArgs : EventArgs
  {
    private string fAssetURL;
    private string fMessage;

    public CopyFileEventArgs(string inAssetURL)
    {
      fAssetURL = inAssetURL;
      // The message starts empty here rather than null.
      fMessage = String.Empty;
    }

    public CopyFileEventArgs(string inAssetURL, string inMessage)
    {
      fAssetURL = inAssetURL;
      fMessage = inMessage;
    }

    public string AssetURL
    {
      get { return fAssetURL; }
    }

    public string Message
    {
      get { return fMessage; }
    }

  }
}
