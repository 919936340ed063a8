/*
 * Asks a server, without blocking, whether the current license is still valid, and exposes the
 * answer as flags. The constructor builds a timestamped request and hooks the call's success and
 * error events. RunCheck starts the call, and the success or error handler then raises Completed.
 * A readable reply sets the flags and the server timestamp; a failure clears the flags first. A
 * static flag shared by every instance makes CanCheck false after the first successful check, and
 * a date saved in preferences lets DelayCheck hold notifications back for a few days.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows;
using System.Xml;
using System.Runtime.CompilerServices;

using JalreRio.Bookshelf.Base;



namespace JalreRio.Bookshelf.ViewModel {

public class LicenseCheck : IDisposable {

	#region Initialization

	public LicenseCheck() {
	RequireDeactivate = false;
	RequireBookListUpdate = false;
	NeedsUpdate = false;

	// Formats the UTC time to the second as 14 digits and adds it to the request as the ts query
	// parameter.
	DateTime now = DateTime.Now.ToUniversalTime();
	String today = now.ToString("yyyyMMddHHmmss");
	String reqStr = String.Format("{0}&ts={1}",
		DORREZOServices.LicenseCheckHREF,
		today);

	fWebCall = new HttpServiceCall(reqStr);
	fWebCall.AsyncTaskError += this.AsyncCallError;
	fWebCall.AsyncTaskSuccess += this.AsyncCallSuccess;
	} // ctor()
	#endregion


	#region Lifecycle Management

	~LicenseCheck() {
	Dispose(false);
	} // dtor()


	public void Dispose() {
	Dispose (true);
	GC.SuppressFinalize(this);
	} // Dispose()


	/// <summary>
	/// The finalizer passes false, so nothing runs there. Only an explicit Dispose detaches the
	/// handlers and cancels a call in progress, so no handler runs on a disposed object.
	/// </summary>
	protected void Dispose(bool isDisposing) {
	if(isDisposing) {
		fWebCall.AsyncTaskError -= this.AsyncCallError;
		fWebCall.AsyncTaskSuccess -= this.AsyncCallSuccess;

		if(fWebCall.Busy)
		fWebCall.CancelAsyncTask();
		} // if
	} // Dispose()
	#endregion

	
	#region Events

	public event EventHandler Completed;
	#endregion


	#region Properties

	public bool IsBusy {
	get { return fWebCall.Busy; }
	} // IsBusy()

	public bool NeedsUpdate {
	get;
	private set;
	} // NeedsUpdate{}

	public bool RequireDeactivate {
	get;
	private set;
	} // RequireDeactivate()

	public bool RequireBookListUpdate {
	get;
	private set;
	} // RequireBookListUpdate()

	public string ServerTimestamp {
	get;
	private set;
	} // ServerTimestamp{}
	#endregion


	#region Operations

	public void RunCheck() {
	fWebCall.Exec();
	} // RunCheck()


	public void Cancel() {
	if(fWebCall.Busy)
		fWebCall.CancelAsyncTask();
	} // Cancel()


	/// <summary>
	/// Returns false with no network IP or no auth-token registration. Otherwise it returns true
	/// until a successful check calls Checked, and false from then on for the whole process.
	/// </summary>
	public static bool CanCheck() {
	// fRunCheck is a handle on a plan to generate some level of "throttling" on this process. After
	// the first run, don't waste bandwidth checking over and over again. 
	bool run = fRunCheck;
	if(!SystemProfile.HasNetworkIP || !LicenseService.Instance.RegisteredWithAuthToken)
		return false;

	return run;
	} // CanCheck()


	static void Checked() {
	fRunCheck = false;
	} // Checked()


	public bool CanShowNotification() {
	MViewerPrefs prefs = MViewerPrefs.Instance;

	// We store a date and don't show a notification until later.
	if(prefs.ValueExists(fNoLicenseCheckUntilDatePrefName)) {
		try {
		String val = prefs.GetStringValue(fNoLicenseCheckUntilDatePrefName, String.Empty);
		DateTime dt = DateTime.Parse(val);
		DateTime rightNow = DateTime.Now;
		// At or before the stored instant, notifications stay suppressed. The stored value is a
		// short date, so it parses to midnight at the start of that day. An unparsable value ends
		// up in the catch and returns true.
		if(rightNow.CompareTo(dt) <= 0)
			return false;
		} catch(Exception) {
		// Do nothing. License check will run.
		} // catch
	} // if

	return true;
	} // CanShowNotification()


	public void DelayCheck() {
	MViewerPrefs prefs = MViewerPrefs.Instance;
	DateTime dt = DateTime.Now;
	// Stores a date three days ahead as a short date string in the current culture.
	// CanShowNotification reads it back with DateTime.Parse in that same culture.
	String s = dt.AddDays(fDelayDays).ToShortDateString();
	prefs.SetValue(fNoLicenseCheckUntilDatePrefName, s);
	} // DelayCheck()
	#endregion


	#region Private Methods

	void AsyncCallSuccess(Object sender, EventArgs e) {
	// Checked runs only after a successful decode, so a failed attempt leaves CanCheck true and a
	// later check can still run.
	if(DecodeResponse()) {
		NotifyCompleted();

		Checked();
	} else {
		NotifyError(fErrorMessage);
		} // else
	} // AsyncCallSuccess()


	void AsyncCallError(Object sender, Exception ex) {
	// Handle unsupported protocol level (TLS) exception.
	WebException we = ex as WebException;
	if(we != null) {
		String msg = ((App)App.Current).FormatWebExceptionMessage(we);
		NotifyError(msg);
		}
	else
		NotifyError(ex.Message);
	} // AsyncCallError()


	void NotifyCompleted() {
	// The trace gives deactivation first priority, then the book-list update, then the license
	// update. Completed is raised whatever the outcome.
	if(RequireDeactivate) {
	Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "LicenseCheck: Require deactivate.", Constants.Info);
	} else if(RequireBookListUpdate) { 
	Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "LicenseCheck: Require book list update.", Constants.Info);
	} else if(NeedsUpdate) {
	Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "LicenseCheck: License is not current.", Constants.Info);
	} else {
	Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "LicenseCheck: License is current.", Constants.Info);
	} // else

	if(Completed != null)
		Completed(this, EventArgs.Empty);
	} // NotifyCompleted()


	void NotifyError(string msg) {
	// Clears the flags so Completed subscribers never act on values from an earlier run.
	NeedsUpdate = false;
	RequireDeactivate = false;
	RequireBookListUpdate = false;

	Trace.WriteLineIf(Constants.TSwitch.TraceError, "LicenseCheck: failed.\n" + msg, Constants.Exceptions);

	if(Completed != null)
		Completed(this, EventArgs.Empty);
	} // NotifyError()


	bool DecodeResponse() {
	bool success = false;

	try {
	Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "LicenseCheck response:\n" + fWebCall.HttpRequest.ResponseString, Constants.Info);

	XmlDocument doc = new XmlDocument();
	// With no resolver, parsing fetches no external DTDs or entities.
	doc.XmlResolver = null;
	doc.LoadXml(fWebCall.HttpRequest.ResponseString);

	XmlNode root = doc.DocumentElement;
	// If the error-text element is missing, errTxt is null and the exception handler supplies its
	// generic message. A root that is neither expected name returns false and leaves fErrorMessage
	// unchanged.
	if(root.Name.Equals("error-response")) {
		XmlNodeList errTxtNodes = doc.GetElementsByTagName("error-text");
		XmlNode errTxt = errTxtNodes[0];

		fErrorMessage = errTxt.InnerText;
	} else if(root.Name.Equals("user")) {
		success = true;

		XmlNodeList lastActivationNodes = doc.GetElementsByTagName("last-activation-date");
		if(lastActivationNodes.Count > 0) {
		XmlNode lastActivationNode = lastActivationNodes[0];
		fLastActivation = lastActivationNode.InnerText;
		// The decision is left to MLicenseUpdate, and only a present, non-empty activation date
		// reaches it.
		if(!String.IsNullOrEmpty(fLastActivation))
			NeedsUpdate = MLicenseUpdate.IsUpdateNeeded(fLastActivation);
		} // if

		XmlNodeList reqDeactList = doc.GetElementsByTagName("require-deactivate");
		if(reqDeactList.Count > 0) {
		XmlNode reqDeactNode = reqDeactList[0];
		// Only "yes" or "true", in any letter case, sets the flag. Any other value leaves it as it
		// was, because this method never sets it back to false.
		if(reqDeactNode.InnerText.ToLower().Equals("yes") || reqDeactNode.InnerText.ToLower().Equals("true"))
			RequireDeactivate = true;
		} // if

		XmlNodeList reqBookUpdateList = doc.GetElementsByTagName("require-book-list-update");
		if(reqBookUpdateList.Count > 0) {
		XmlNode reqBookUpdateNode = reqBookUpdateList[0];
		if(reqBookUpdateNode.InnerText.ToLower().Equals("yes") || reqBookUpdateNode.InnerText.ToLower().Equals("true"))
			RequireBookListUpdate = true;
		} // if

		XmlNodeList timestampList = doc.GetElementsByTagName("timestamp");
		if(timestampList.Count > 0) {
		XmlNode timestampNode = timestampList[0];
		ServerTimestamp = timestampNode.InnerText;
		} // if

	} // if error
	} catch(Exception ex) {
	Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
	fErrorMessage = Brand.Instance.BrandName + " was unable to proces the app version information data sent by the server.";
	success = false;
	} // catch

	return success;
	} // DecodeResponse()
	#endregion


	#region Instance Fields

	HttpServiceCall fWebCall;
	String fLastActivation;
	String fErrorMessage;
	#endregion


	#region Class Fields

	const String fNoLicenseCheckUntilDatePrefName = "DelayLicenseCheckUntilDate";
	const int fDelayDays = 3;

	/// <summary>
	/// Static, so a successful check on one instance disables CanCheck for every instance.
	/// </summary>
	static bool fRunCheck = true;
	#endregion
	} // class LicenseCheck()
} // ns
