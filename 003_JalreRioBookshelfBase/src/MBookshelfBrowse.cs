/*
 * Defines MRecentItem, a plain record of a recent item with its URL, title, two asset IDs and
 * access time. Also defines MBookshelfBrowse, a singleton created by a static initializer and
 * exposed through Instance.
 */
using System;

namespace JalreRio.Bookshelf.Base
{
    public class MRecentItem
    {
        public string fURL;

        public string fTitle;

        public int fMetaAssetID;

        public int fCollectionsAssetID;

        public int fAccessTime;
    }

    public partial class MBookshelfBrowse
    {
        public static MBookshelfBrowse Instance
        {
            get
            {
                if (fInstance == null)
                {
                    throw new NullReferenceException();
                }
                return fInstance;
            }
        }

        /// <summary>
        /// Private, so the static field holds the only instance.
        /// </summary>
        private MBookshelfBrowse()
        {
        }

        private static readonly MBookshelfBrowse fInstance = new MBookshelfBrowse();
    }
}
