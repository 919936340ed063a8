/*
 * Mutable holder for source and destination names, an asset URL and a queue position.
 */
namespace JalreRio.Bookshelf
{
  public class CopyData {
    public string SrcFile;
    public string DestFile;
    public string AssetURL;
    public int QueuePosition;

    public CopyData()
    {
    }
  }
}
