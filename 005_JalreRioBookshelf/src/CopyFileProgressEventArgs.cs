/*
 * Immutable event arguments that report progress for an asset URL as a position out of a maximum,
 * plus a derived fraction.
 */
using System;

namespace JalreRio.Bookshelf
{
  public class CopyFileProgressEventArgs : EventArgs
  {
    public CopyFileProgressEventArgs(string inURL, int max, int pos)
    {
      fAssetURL = inURL;
      fMax = max;
      fPos = pos;
    }

    private string fAssetURL;
    private int fMax;
    private int fPos;

    public string AssetURL
    {
      get { return fAssetURL; }
    }

    public int Max
    {
      get { return fMax; }
    }

    public int Pos
    {
      get { return fPos; }
    }

    public float Progress
    {
      get
      {
        // A zero or negative maximum gives 0 instead of dividing by zero; otherwise Pos 50 with
        // Max 200 gives 0.25.
        if (fMax <= 0) {
          return 0.0f;
        }
        else {
          return ((float)fPos / fMax);
        }
      }
    }
  }
}
