/*
 * Application-wide settings are kept as public static strings and numbers: version parts, a trace
 * switch, service path segments, menu item tag names and view mode names. No field is readonly or
 * const, so any code can reassign one at run time and every later reader sees the new value.
 */
using System;
using System.Diagnostics;

namespace JalreRio.Bookshelf.Base
{
	public class Constants
	{
		public static String CompanyName = "Melteno Digital";
		/// <summary>
		/// The three version parts and VersionText are separate fields with nothing keeping them in
		/// step; 5, 4 and 1 match "5.4.1" only because each was set by hand, so change them
		/// together.
		/// </summary>
		public static int VersionMajor = 5;
		public static int VersionMinor = 4;
		public static int VersionBug = 1;
		public static String VersionText = "5.4.1";
		/// <summary>
		/// Created once when the class is first used; TraceSwitch reads the level for the switch
		/// named "General" from the application configuration and stays Off when none is set.
		/// </summary>
		public static TraceSwitch TSwitch = new System.Diagnostics.TraceSwitch("General", "General application TraceSwitch");

		//  Common values for trace switch in Dashboard and Viewer
		public static String OLog = "OLog[0]"; 
		/// <summary>
		/// Each category label ends with its level number in brackets, from 0 for OLog up to 3 for
		/// Info, while Verbose carries no number.
		/// </summary>
		public static String Exceptions = "Erro[1]"; 
		public static String Warnings = "Warn[2]"; 
		public static String Info = "Info[3]"; 
		public static String Verbose="Verbose";

		// Common DORREZO values
		public static String ProductionAPIKey = "PRODUCTION_API_KEY";
		public static String DevelopmentAPIKey = "DEVELOPMENT_API_KEY";
		public static String StagingAPIKey = "STAGING_API_KEY";
		/// <summary>
		/// The base address ends with a slash, so each relative path below can be appended to it
		/// directly, giving for example the base followed by "license".
		/// </summary>
		public static String DORREZOServiceBaseHREF = "https://services.bookservice.example/";
		public static String LicenseHREF = "license";
		public static String RegisterHREF = "users";
		public static String PickListsHREF = "pick_lists";
		public static String LocationsHREF = "locations";
		public static String RedeemCodeHREF = "redemptions";
		public static String MetadataHREF = "metadata";
		public static String BookshelfVersionCheckHREF = "version/check";
		public static String LicenseCheckHREF = "user/show";
		public static String AccountHREF = "user";
		public static String FeedbackHREF = "feedback";
		public static String ForgotHREF = "forgot";
		public static String PrivacyPolicyHREF = "store/privacy";
		/// <summary>
		/// Unlike the other paths this one ends with a slash, so text appended to it becomes a
		/// further path segment.
		/// </summary>
		public static String ShowBookHREF = "show/";
		public static String DiscussHREF = "discuss";

		// Tag names for menu items
		public static String ViewNoteKey = "ViewNote";
		/// <summary>
		/// All tag values differ from one another, so each tag can be told apart by its text; a new
		/// key needs a value not already used here.
		/// </summary>
		public static String EditNoteKey = "EditNote";
		/// <summary>
		/// This value does not repeat the field name: AddNoteHighlightKey holds
		/// "AddNoteToHighlight", just as ChangeMarkerKey holds "ChangeHighlightColor" and
		/// CopyOutlineKey holds "CopyOutlineLink".
		/// </summary>
		public static String AddNoteHighlightKey = "AddNoteToHighlight";
		public static String RemoveHighlightKey = "RemoveHighlight";
		public static String CopyHighlightKey = "CopyHighlight";
		public static String MakeHighlightKey = "MakeHighlight";
		public static String MakeHighlightNoteKey = "MakeHighlightWithNote";
		public static String CopySelectionKey = "CopySelection";
		public static String TitleKey = "Title";
		public static String CopyFigureLinkKey = "CopyFigureLink";
		public static String CopyFigureKey = "CopyFigure";
		public static String ShowFigureKey = "ShowFigureInNewWindow";
		public static String GoToFigureKey = "GoToFigure";
		public static String CopyTableKey = "CopyTable";
		public static String ShowTableKey = "ShowTableInNewWindow";
		public static String CopyTableLinkKey = "CopyTableLink";
		public static String GoToTableKey = "GoToTable";
		public static String CopyOutlineKey = "CopyOutlineLink";
		public static String ChangeMarkerKey = "ChangeHighlightColor";
		public static String CopyTermLinkKey = "CopyTermLink";
		public static String SearchKey="SearchFor";
		public static String CopyLinkKey="CopyLink";
		public static String HideHighlighterKey="HideHighlighter";
		/// <summary>
		/// HideNavigation has no Key suffix but is grouped with the tag keys.
		/// </summary>
		public static String HideNavigation="HideNavigation";
		// View Modes
		public static String BrowserView="BrowserView";
		/// <summary>
		/// Each of these view mode values repeats its own field name.
		/// </summary>
		public static String ColumnView="ColumnView";
		public static String SinglePageView="SinglePageView";
		public static String TwoPageView="TwoPageView";
		public static String ReadingView="ReadingView";
		// View Modes as passed to viewer.
		public static String BrowserViewMode="BrowserViewMode";
		/// <summary>
		/// Several of these values differ from their field names, for example FixedPageMode holds
		/// "FixedPageViewMode" and ContinuousMode holds "Continuous", so match on the value, not
		/// the name.
		/// </summary>
		public static String WordViewMode="WordViewMode";
		public static String TofuViewMode="TofuViewMode";
		public static String FixedPageMode="FixedPageViewMode";
		public static String ContinuousMode="Continuous";
		public static String FacingPagesMode="FacingPages";
		public static String ScaleToFitMode="ScaleToFit";
		public static String NextPage="NextPage";
		public static String PreviousPage="PreviousPage";
	}
}
