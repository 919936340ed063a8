/*
 * Holds one shared set of brand settings. The brand name set at run time chooses the product name,
 * store name, labels and web addresses, and setting it also sets a matching brand value in
 * MOFileRef. Each derived getter compares fBrandName with the three resource-backed brand names
 * and falls back to the JalreRio variant when none matches. The product name, trademarks and the
 * support, help and crash addresses are computed on first read and kept in their fields, so
 * BrandName should be set before any of them is read. Store, sync-notes and sign-in labels are
 * worked out again on every read.
 */
using System;
using JalreRio.Bookshelf.Base.Properties;

namespace JalreRio.Bookshelf.Base
{
    //
    // JalreRio Bookshelf Brand
    //
	public class Brand
	{
        #region Constants

		/// <summary>
		/// The three brand names come from resources, so BrandName and the getters match whatever
		/// text those resources hold. The product names below are fixed strings that ProductName
		/// uses as defaults.
		/// </summary>
		public static readonly string BRIDENEX = Resources.VallarelBrandName;
        public static readonly string JALRERIO_BOOKSHELF = Resources.JalreRioBookshelfBrandName;
        public static readonly string JALLATIA = Resources.JallatiaBrandName;
        public static readonly string BRIDENEX_PRODUCTNAME = "Vallarel";
        public static readonly string JALRERIO_BOOKSHELF_PRODUCTNAME = "JalreRio Bookshelf";
        public static readonly string JALLATIA_PRODUCTNAME = "JallaTia Bookshelf";

        #endregion

        /// <summary>
        /// The single shared instance is created when the type is first initialized and is handed
        /// out by Instance.
        /// </summary>
        private static readonly Brand fInstance = new Brand();

		/// <summary>
		/// An empty string in these fields means "not yet computed". The getters replace it with a
		/// brand default on first read.
		/// </summary>
		private string fBrandName = string.Empty;
        private string fProductName = string.Empty;
        private string fSupportHREF = string.Empty;
        private string fHelpHREF = string.Empty;
        private string fCrashHREF = string.Empty;
        private string fTrademarks = string.Empty;
        private string fSignInLabel = string.Empty;

        /// <summary>
        /// Protected, so outside code cannot create a second instance and must go through Instance.
        /// </summary>
        protected Brand()
        {
        }

        #region Properties

        /// <summary>
        /// Gets the Brand instance.
        /// </summary>
        public static Brand Instance
        {
            get { return fInstance; }
        }

		/// <summary>
		/// Gets or sets the name of the brand.
		/// </summary>
		public string BrandName
		{
			get { return fBrandName; }
			// The name is stored first and then mapped to MOFileRef.Brand. A name that matches
			// none of the three constants leaves MOFileRef.Brand as it was.
			set {
                fBrandName = value;
                if (fBrandName == Brand.JALRERIO_BOOKSHELF)
                    MOFileRef.Brand = MBrand.JalreRio;
                else if (fBrandName == Brand.BRIDENEX)
                    MOFileRef.Brand = MBrand.Bridenex;
                else if (fBrandName == Brand.JALLATIA)
                    MOFileRef.Brand = MBrand.JallaTia;
            }
		}

        /// <summary>
        /// Gets or sets the name of the product.
        /// </summary>
        public string ProductName
        {
            get
            {
                // Lazy default. With BrandName equal to JALLATIA and nothing set yet, the first
                // read stores "JallaTia Bookshelf", and later reads return that value even after
                // BrandName changes. Assigning string.Empty makes the next read compute it again.
                if (fProductName.Equals(string.Empty))
                {
                    if (fBrandName.Equals(Brand.BRIDENEX))
                        fProductName = BRIDENEX_PRODUCTNAME;
                    else if (fBrandName.Equals(Brand.JALLATIA))
                        fProductName = JALLATIA_PRODUCTNAME;
                    else
                        fProductName = JALRERIO_BOOKSHELF_PRODUCTNAME;
                }
                return fProductName;
            }
            set { fProductName = value; }
        }

        /// <summary>
        /// Gets the name of the store.
        /// </summary>
        public string StoreName
        {
            get
            {
				// Not cached. Each read picks the store resource for the current brand, and any
				// other name, including an empty one, gets the JalreRio store.
				if (fBrandName.Equals(Brand.BRIDENEX))
                    return Resources.VallarelBooksStore;
                else if (fBrandName.Equals(Brand.JALLATIA))
                    return Resources.JallatiaStore;
                return Resources.JalreRioStore;
            }
        }

        /// <summary>
        /// Gets the URL for customer support.
        /// </summary>
        public string SupportHREF
        {
            get
            {
                // The default is chosen per brand on first read. The setter ignores null or empty
                // values, so once an address is stored it cannot be reset to the default.
                if (fSupportHREF.Equals(string.Empty))
                {
					if (fBrandName.Equals(Brand.BRIDENEX))
                        fSupportHREF = "http://www.vendor.example/software/brand-b/support/";
                    else if (fBrandName.Equals(Brand.JALLATIA))
                        fSupportHREF = "http://support.partner.example";
                    else
                        fSupportHREF = "http://www.vendor.example/support";
                }
                return fSupportHREF;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    fSupportHREF = value;
                }
            }
        }

        /// <summary>
        /// Gets the URL for help files.
        /// </summary>
        public string HelpHREF
        {
            get
            {
                if (fHelpHREF.Equals(string.Empty))
                {
                    // The help address embeds the major and minor version from Constants. For
                    // example, major 3 and minor 1 give the path segment "3.1".
                    if (fBrandName.Equals(Brand.BRIDENEX))
                        fHelpHREF = string.Format("http://www.vendor.example/software/brand-b/{0}.{1}/help/",
                            JalreRio.Bookshelf.Base.Constants.VersionMajor.ToString(), JalreRio.Bookshelf.Base.Constants.VersionMinor.ToString());
                    else if (fBrandName.Equals(Brand.JALLATIA))
                        fHelpHREF = string.Format("http://www.vendor.example/software/brand-c/{0}.{1}/help/",
                            JalreRio.Bookshelf.Base.Constants.VersionMajor.ToString(), JalreRio.Bookshelf.Base.Constants.VersionMinor.ToString());
                    else
                        fHelpHREF = string.Format("http://www.vendor.example/software/bookshelf/{0}.{1}/help/",
                            JalreRio.Bookshelf.Base.Constants.VersionMajor.ToString(), JalreRio.Bookshelf.Base.Constants.VersionMinor.ToString());
                }
                return fHelpHREF;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    fHelpHREF = value;
                }
            }
        }

        /// <summary>
        /// Gets the URL for crash submission.
        /// </summary>
        public string CrashHREF
        {
            get
            {
                // One default for every brand. As with the other addresses, null or empty
                // assignments are ignored.
                if (fCrashHREF.Equals(string.Empty))
                {
                    fCrashHREF = "http://bugs.vendor.example/crash-submit";
                }
                return fCrashHREF;
            }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    fCrashHREF = value;
                }
            }
        }

        /// <summary>
        /// Gets the Trademarks associated with a particular brand.
        /// </summary>
        public string Trademarks
        {
            get
            {
                // The resource text is a format string: {0} receives the registered-trademark sign
                // and {1} the service-mark sign. There is no setter, so the cached text reflects
                // the brand that was in effect at the first read.
                if (fTrademarks.Equals(string.Empty))
                {
                    if (fBrandName.Equals(Brand.BRIDENEX))
						fTrademarks = string.Format(Resources.TrademarkVallarel, "\u00AE", "\u2120");
                    else if (fBrandName.Equals(Brand.JALLATIA))
                        fTrademarks = string.Format(Resources.TrademarkBookshelf, "\u00AE", "\u2120");
                    else
                        fTrademarks = string.Format(Resources.TrademarkBookshelf, "\u00AE", "\u2120");
                }
                return fTrademarks; 
            }
        }

        /// <summary>
        /// Gets the Sync Notes label and information depending on the brand.
        /// </summary>
        /// <value>The annotation sync label.</value>
        public string SyncNotesLabel
        {
            get
            {
				// Recomputed on each read. Names other than the two checked, including empty, get
				// the default label.
				if (fBrandName.Equals(Brand.BRIDENEX))
                    return Resources.SyncNotesLabelBridenex;
                else if (fBrandName.Equals(Brand.JALLATIA))
                    return Resources.SyncNotesLabelJallaTia;
                return Resources.SyncNotesLabelDORREZO;
            }
        }

        /// <summary>
        /// Gets the Sign In label depending on the brand.
        /// </summary>
        /// <value>The Sign In label.</value>
        public string SignInLabel
        {
            get
            {
				// Recomputed on each read, with the same fallback rule as SyncNotesLabel.
				if (fBrandName.Equals(Brand.BRIDENEX))
                    return Resources.SignInLabelVallarel;
                else if (fBrandName.Equals(Brand.JALLATIA))
                    return Resources.SignInLabelJallaTia;
                return Resources.SignInLabelDORREZO;
            }
        }

        #endregion
    }
}
