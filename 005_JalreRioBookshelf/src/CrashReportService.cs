/*
 * Records unhandled exceptions to crash.log in the user data folder, and on a later
 * CheckForErrorReport offers to send that log to the brand's crash address. Both static exception
 * handlers pass to HandleError, which builds message and stack text for ExitOnError. Unless
 * FilterOnError matches, ExitOnError shows a crash box, rewrites the log with a header and a hash
 * of the error, and exits for dispatcher errors. CheckForErrorReport decides whether the log is
 * new and from this version, shows CrashReportDialog with an instance as data context, and posts
 * on a background delegate. PostCompleted handles the result, and the static fields carry the post
 * outcome between them. The CrashLogTimestamp preference keeps one log from being offered twice.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Windows;
using System.Windows.Threading;
using JalreRio.Bookshelf.View;

namespace JalreRio.Bookshelf
{
    /// <summary>
    /// Instances are made only in CheckForErrorReport, as the crash dialog's data context, since
    /// the constructor is private.
    /// </summary>
    public class CrashReportService : JalreRio.Mvvm.ViewModelBase
    {
        /// <summary>
        /// Built once from UserDataFolder when the type is first used. Every read, write and delete
        /// below works on this one path.
        /// </summary>
        private static string CRASH_LOG = JalreRio.Bookshelf.Base.MOFileRef.UserDataFolder + @"\crash.log";

        /// <summary>
        /// Raised with a null sender when the check is over: by CheckForErrorReport when no post
        /// starts, otherwise by PostCompleted.
        /// </summary>
        public static event EventHandler<EventArgs> CheckForErrorReportCompleted;
        /// <summary>
        /// Set by DoPostCrashReport during the background post and read by PostCompleted once the
        /// post has returned.
        /// </summary>
        private static bool fLastPostReportSuccessful = false;
        private static string fLastPostReportMessage;

        private string fUserMessage = null;
        private string fCrashInfo = null;      

        private CrashReportService()
        {
        }

        /// <summary>
        /// The getter returns the trimmed text, or an empty string if none was set. The setter
        /// ignores null, empty and unchanged values, so set text cannot be cleared back to empty.
        /// </summary>
        public string UserMessage
        {
            get
            {
                if (!string.IsNullOrEmpty(fUserMessage))
                    return fUserMessage.Trim();

                return string.Empty;
            }
            set
            {
                if (!string.IsNullOrEmpty(value) && !value.Equals(fUserMessage))
                {
                    fUserMessage = value;
                    OnPropertyChanged("UserMessage");
                }
            }
        }
                         
        /// <summary>
        /// The text that is posted: a leading line break, then the user's message and a row of
        /// asterisks if there is one, then the log. For example, the message "it froze" gives
        /// "\r\nit froze\r\n**********\r\n\r\n" followed by the log text.
        /// </summary>
        public string CrashReport
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("\r\n");
                bool bAddDivider = false;
                    
                if (this.UserMessage.Length > 0)
                {
                    sb.Append(this.UserMessage);
                    sb.Append("\r\n");
                    bAddDivider = true;
                }

                if(bAddDivider)
                    sb.Append("**********\r\n\r\n");
                                        
                sb.Append(this.CrashInfo);
                return sb.ToString();
            }
        }

        /// <summary>
        /// Reads crash.log on first use and caches it. If the read fails, the error is traced, null
        /// is returned, and the next get tries again.
        /// </summary>
        public string CrashInfo
        {
            get
            {
                if (fCrashInfo == null)
                {
                    try
                    {
                        using (StreamReader reader = new StreamReader(CRASH_LOG))
                        {
                            fCrashInfo = reader.ReadToEnd();
                        }
                    }
                    catch (Exception ex)
                    {
                        Trace.WriteLineIf(Base.Constants.TSwitch.TraceError, ex.Message + "\n" + ex.StackTrace, Base.Constants.Exceptions);                        
                    }
                }

                return fCrashInfo;
            }
        }

        /// <summary>
        /// True only when the log's Version entry equals the running build's VersionText. A missing
        /// "Version: {" marker or closing brace gives false.
        /// </summary>
        public bool ReportCurrent
        {
            get
            {
                try
                {
                    int iOffset = CrashInfo.IndexOf("Version: {");
                    if (iOffset < 0)
                        return false;

                    // Skips the 10 characters of "Version: {". So for "Version: {1.0}" the text
                    // compared is "1.0".
                    iOffset += 10;
                    int iEnd = CrashInfo.IndexOf('}', iOffset);
                    if (iEnd < 0)
                        return false;

                    string version = CrashInfo.Substring(iOffset, iEnd - iOffset);
                    return version.Equals(Base.Constants.VersionText);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Dispatcher handler. It marks the exception handled so WPF does not rethrow it, then has
        /// HandleError report it and shut the application down.
        /// </summary>
        public static void TheUnhandledExceptionHandler(object sender, DispatcherUnhandledExceptionEventArgs ea)
        {
            ea.Handled = true;
            Exception ex = ea.Exception;
            HandleError(ex, true);
        }

        /// <summary>
        /// AppDomain handler. ExceptionObject may not be an Exception, which gives null here.
        /// Shutdown is false, so ExitOnError reports and records the crash but does not call
        /// ExitApplication.
        /// </summary>
        public static void OnCurrentDomainUnhandledException(object sender, System.UnhandledExceptionEventArgs ea)
        {
            Exception ex = ea.ExceptionObject as Exception;
            HandleError(ex, false);
        }

        /// <summary>
        /// The message passed on is "Type: Message". The trace holds an SEH error code when there
        /// is one, the stack, then the inner exception's type, message and stack. A null exception,
        /// or any failure while formatting, still reaches ExitOnError with empty strings, so the
        /// exit path always runs.
        /// </summary>
        private static void HandleError(Exception e, bool shutdown)
        {
            try
            {
                if (e != null)
                {
                    StringBuilder sb = new StringBuilder();

                    SEHException se = e as SEHException;
                    if (se != null)
                    {                        
                        // Hex of the raw code, so an ErrorCode of -2147467259 is written as "Error
                        // Code: 0x80004005".
                        sb.Append("Error Code: 0x"); sb.Append(se.ErrorCode.ToString("X")); sb.Append("\n");
                    }

                    sb.Append(e.StackTrace);
                    if (e.InnerException != null)
                    {
                        sb.Append("\n\n"); sb.Append("Inner Exception encountered.\n");
                        sb.Append(e.InnerException.GetType()); sb.Append(": "); sb.Append(e.InnerException.Message); sb.Append("\n");
                        sb.Append(e.InnerException.StackTrace);
                    }
                    ExitOnError(e.GetType() + ": " + e.Message, sb.ToString(), shutdown);
                }
                else
                {
                    ExitOnError(string.Empty, string.Empty, shutdown);
                }
            }
            catch (Exception)
            {
                // just in case it happens to be here - make sure we exit
                ExitOnError(string.Empty, string.Empty, shutdown);
            }
        }

        private delegate void NotifyErrorDelegate(string msg, string caption);
        private delegate void NotifySuccessDelegate();

        /// <summary>
        /// Three separately guarded stages, so a failure in one still lets the next run: tell the
        /// user, write the crash log, then exit when shutdown is true. A filtered error returns
        /// after tracing, which skips the box, the log and the exit.
        /// </summary>
        private static void ExitOnError(string msg, string trace, bool shutdown)
        {
            try
            {
                if (msg == null)
                {
                    msg = "Error message unknown";
                }
                if (trace == null)
                {
                    trace = "Stack trace missing";
                }

                Trace.WriteLineIf(Base.Constants.TSwitch.TraceError, msg + "\n" + trace, Base.Constants.Exceptions);
                
                if (FilterOnError(msg, trace))
                {
                    Trace.WriteLineIf(Base.Constants.TSwitch.TraceError, "    ----> Potential crash error filtered.", Base.Constants.Exceptions);
                    return;
                }
               
                // AppCrashMessage is a format string taking brand name, version, message and trace
                // as arguments 0 to 3.
                MessageBox.Show(string.Format(Base.UIAssets.GetString("AppCrashMessage"),
                                                Base.Brand.Instance.BrandName , Base.Constants.VersionText, msg, trace),
                                Base.UIAssets.GetString("AppCrashTitle"),
                                MessageBoxButton.OK, MessageBoxImage.Hand, MessageBoxResult.OK);
            }
            catch (Exception)
            {
                // we are terminating, ignore all errors
            }

            try
            {
                // The old log is removed first. Any attributes other than Normal, such as
                // read-only, are reset so Delete can succeed.
                if (File.Exists(CRASH_LOG))
                {
                    if ((File.GetAttributes(CRASH_LOG) & FileAttributes.Normal) != FileAttributes.Normal)
                        File.SetAttributes(CRASH_LOG, FileAttributes.Normal);

                    File.Delete(CRASH_LOG);
                }

                // The ID is made once and kept in the preferences, so every report from this
                // install carries the same ID.
                string id = Base.MViewerPrefs.Instance.GetStringValue("CrashReportID", string.Empty);
                if (id.Equals(string.Empty))
                {
                    id = Guid.NewGuid().ToString();
                    Base.MViewerPrefs.Instance.SetValue("CrashReportID", id);
                }

                // The hash of message plus trace groups identical crashes. SHA-1 gives 20 bytes,
                // written as 40 uppercase hex digits. If hashing throws, the decimal text of the
                // string's GetHashCode is used instead.
                string hash;
                try
                {
                    // create a unique string for the crash
                    SHA1Managed sha = new SHA1Managed();
                    byte[] input = Encoding.ASCII.GetBytes(msg + trace);
                    byte[] hashBytes = sha.ComputeHash(input);

                    StringBuilder sb = new StringBuilder(hashBytes.Length * 2);
                    foreach (byte b in hashBytes)
                        sb.Append(b.ToString("X2"));
                    hash = sb.ToString();
                }
                catch (Exception)
                {
                    hash = (msg + trace).GetHashCode().ToString();
                }

                // ReportCurrent later searches this file for "Version: {...}", and GetDescription
                // searches the posted text for "Error details: {...}". Those markers must keep
                // their exact spelling and braces.
                using (StreamWriter sw = new StreamWriter(CRASH_LOG))
                {
                    sw.Write("Crash Report: "); sw.Write(DateTime.Now); sw.WriteLine(string.Empty);
                    sw.Write("Report ID: "); sw.Write(id); sw.WriteLine(string.Empty);
                    sw.Write("Operating System: "); sw.Write(Base.MOSVersion.Platform); sw.WriteLine(string.Empty);
                    sw.Write("Processor: "); sw.Write(Base.SystemProfile.ProcessorName); sw.Write(" "); sw.Write(Base.SystemProfile.ProcessorCount); sw.Write(" core(s)"); sw.WriteLine(string.Empty);
                    sw.Write("Application: "); sw.Write(Base.Brand.Instance.BrandName); sw.WriteLine(string.Empty);
                    sw.Write("Version: {"); sw.Write(Base.Constants.VersionText); sw.Write("}"); sw.WriteLine(string.Empty);

                    // Book URLs are listed only on the dispatcher path: one heading before the
                    // first URL, then each primary ContentWindow's URL. A window whose URL fails
                    // is skipped.
                    if (shutdown)
                    {
                        try
                        {
                            bool bFirst = true;
                            foreach (Window w in System.Windows.Application.Current.Windows)
                            {
                                ContentWindow cw = w as ContentWindow;
                                if ((cw != null) && cw.IsPrimary)
                                {
                                    try
                                    {
                                        if (bFirst)
                                        {
                                            sw.WriteLine("Book URL(s):");
                                            bFirst = false;
                                        }

                                        sw.WriteLine(cw.URL);
                                    }
                                    catch (Exception)
                                    {
                                        // ignore if it fails
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // ignore if it fails
                        }
                    }

                    sw.WriteLine(string.Empty);
                    sw.Write("Error details: {"); sw.Write(hash); sw.Write("}"); sw.WriteLine(string.Empty);
                    sw.WriteLine(string.Empty);
                    
                    sw.Write(msg);
                    sw.WriteLine(string.Empty);
                    sw.Write(trace);
              
                    sw.Flush();
                }
            }
            catch (Exception)
            {
                // we are terminating, ignore all errors
            }

            try
            {
                // Only dispatcher errors end the application from here.
                if (shutdown)
                    ((App)App.Current).ExitApplication(true);
            }
            catch (Exception)
            {
                // no more failsafes, just killing the app
            }
        }

        /// <summary>
        /// Certain errors are caused by .NET or the OS and cannot be acted on by the application.
        /// This routine intercepts such errors before they are displayed to the user, so that
        /// they can be ignored instead of being reported as crashes.
        /// </summary>
        private static bool FilterOnError(string msg, string trace)
        {
            // Null text is never filtered. Each rule below matches fixed substrings in the "Type:
            // Message" text or in the trace, and any match returns true.
            if ((trace == null) || (msg == null))
                return false;

            if (msg.Contains("ResourceReferenceKeyNotFoundException"))
            {
                if (msg.Contains("DynamicMenuDataItemStyle") || msg.Contains("DynamicMenuSeparatorItemStyle"))
                    return true;
            }

            if (msg.Contains("ArgumentNullException") && trace.Contains("AutomationInteropProvider"))
                return true;
                        
            if (trace.Contains("NetworkInterface.InternalGetIsNetworkAvailable"))
                return true;

            if (trace.Contains("PrinterSettings.FastDeviceCapabilities"))
                return true;

            if (trace.Contains("StandardPrintController.OnEndPage") && msg.Contains("file waiting to be printed"))
                return true;

            return false;
        }

        /// <summary>
        /// Looks for a log left by an earlier run. A post is considered only when the log exists
        /// and SystemProfile reports a network IP. It is skipped when the stored CrashLogTimestamp
        /// equals the log's write time in ticks, lies between 1 and 99, or cannot be parsed. The
        /// completion event fires at the end unless a post was started, in which case PostCompleted
        /// fires it.
        /// </summary>
        public static void CheckForErrorReport()
        {
            bool bFireEvent = true;
            try
            {                
                bool bPostCrash = false;
                if (File.Exists(CRASH_LOG) && Base.SystemProfile.HasNetworkIP)
                {
                    bPostCrash = true;

                    Base.MViewerPrefs prefs = Base.MViewerPrefs.Instance;

                    DateTime crashTime = File.GetLastWriteTime(CRASH_LOG);
                    long crashTicks = crashTime.Ticks;

                    if (prefs.ValueExists("CrashLogTimestamp"))
                    {
                        try
                        {
                            // the timestamp is used to prevent reporting the same error over
                            // and over if a crash occurs on every start                            
                            string tstamp = prefs.GetStringValue("CrashLogTimestamp", string.Empty);
                            long prevTicks = long.Parse(tstamp);

                            if (crashTicks == prevTicks || (prevTicks < 100 && prevTicks > 0))
                                bPostCrash = false;
                        }
                        catch (Exception)
                        {
                            bPostCrash = false;
                        }
                    }

                    if (bPostCrash)
                    {
                        CrashReportService crs = new CrashReportService();
                        
                        // A log from another version is dropped without asking: its time is stored
                        // and the file deleted. Returning here also skips the completion event
                        // below.
                        if (!crs.ReportCurrent)
                        {
                            // if there is an old report, we are willing to be rid of it
                            // before the user has a chance to send it                            
                            prefs.SetValue("CrashLogTimestamp", crashTicks.ToString());
                            try
                            {
                                File.Delete(CRASH_LOG);
                            }
                            catch (Exception)
                            {
                            }
                            return;
                        }

                        // pop a dialog to ask the user if they want to report the error
                        // the dialog is purely modal and the user has a chance to explain
                        // in more detail what caused the error
                        CrashReportDialog crd = new CrashReportDialog();
                        crd.DataContext = crs;
                        bool? result = crd.ShowDialog();
                                                
                        // if the user said no, or just cancelled, mark it as posted and delete it
                        if ((result != true) || (result == false))
                        {
                            prefs.SetValue("CrashLogTimestamp", crashTicks.ToString());
                            try
                            {
                                File.Delete(CRASH_LOG);
                            }
                            catch (Exception)
                            {
                            }                            
                        }
                        else
                        {
                            // give the user a little space before the next dialog 
                            // (which would appear if the post fails)                        
                            bFireEvent = false;
                            // BeginInvoke runs DoPostCrashReport on a thread-pool thread so the
                            // upload does not hold the UI. PostCompleted is called when it
                            // finishes.
                            PostCrashReportDelegate pcrd = new PostCrashReportDelegate(DoPostCrashReport);                        
                            pcrd.BeginInvoke(crs.CrashReport, new AsyncCallback(PostCompleted), null);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLineIf(Base.Constants.TSwitch.TraceError, ex.Message + "\n" + ex.StackTrace, Base.Constants.Exceptions);                
            }
                        
            if (bFireEvent)
            {
                if (CheckForErrorReportCompleted != null)
                    CheckForErrorReportCompleted(null, EventArgs.Empty);
            }
        }

        private delegate void PostCrashReportDelegate(string report);
        /// <summary>
        /// Posts the report and a short description as form fields, with the application's user
        /// agent, to Brand.CrashHREF. The outcome goes into the static fields rather than a return
        /// value. A response whose "Success" is found after position 0 counts as sent. A
        /// WebException stores a message formatted by App, and any other error stores its full
        /// text.
        /// </summary>
        public static void DoPostCrashReport(string report)
        {            
            try
            {
                NameValueCollection nvc = new NameValueCollection(4);

                string description = GetDescription(report);

                nvc.Add("ScoutUserName", "Jordan Sample");
                nvc.Add("ScoutProject", "Crashes");
                nvc.Add("ScoutArea", "Windows");
                nvc.Add("Description", description);
                nvc.Add("Extra", report);

                WebClient client = new WebClient();
                client.Headers.Add("User-Agent", HttpServiceCall.USER_AGENT);

                byte[] responsebytes = client.UploadValues(Base.Brand.Instance.CrashHREF, "POST", nvc);

                string response = Encoding.UTF8.GetString(responsebytes);
                Trace.WriteLineIf(Base.Constants.TSwitch.TraceInfo, "Upload crash report response:\n" + response, Base.Constants.Info);

                if (response.IndexOf("Success") > 0)
                {
                    fLastPostReportSuccessful = true;
                    fLastPostReportMessage = response;                        
                }
                else
                {
                    fLastPostReportSuccessful = false;
                    fLastPostReportMessage = response;
                }
            }
            catch (WebException we)
            {
                string infoString = ((App)Application.Current).FormatWebExceptionMessage(we);    
    
                Trace.WriteLineIf(Base.Constants.TSwitch.TraceError, "Unable to send crash report.\n" + we.Message + "\n" + we.StackTrace, Base.Constants.Exceptions);

                fLastPostReportSuccessful = false;
                fLastPostReportMessage = infoString;                
            }
            catch (Exception anyex)
            {
                fLastPostReportSuccessful = false;
                fLastPostReportMessage = anyex.ToString();                
            }        
        }

        /// <summary>
        /// Builds "VersionText OSVersion hash", taking the hash between "Error details: {" (16
        /// characters, hence +16) and the next "}". For example, version 1.0 on OS 10.0.19045.0
        /// with hash AB12 gives "1.0 10.0.19045.0 AB12".
        /// </summary>
        private static string GetDescription(string report)
        {
            // Error details: {hash}
            int offset = report.IndexOf("Error details: {");
            offset += 16;
            int end = report.IndexOf('}', offset);
            string hash = report.Substring(offset, end - offset);

            StringBuilder sb = new StringBuilder(Base.Constants.VersionText);
            sb.Append(" ");
            sb.Append(Environment.OSVersion.Version.ToString());
            sb.Append(" ");
            sb.Append(hash);
            return sb.ToString();
        }

        /// <summary>
        /// On success it stores the log's write time and deletes the log. On failure it asks the
        /// user, and a No answer does the same so the log is not offered again. A Yes leaves the
        /// log and timestamp as they were, so the next CheckForErrorReport offers it again. Either
        /// way the completion event fires last.
        /// </summary>
        private static void PostCompleted(IAsyncResult result)
        {
            Trace.WriteLineIf(JalreRio.Bookshelf.Base.Constants.TSwitch.TraceInfo, fLastPostReportMessage, Base.Constants.Info);
            if (fLastPostReportSuccessful)
            {
                // update the timestamp to prevent continual posting
                DateTime crashTime = File.GetLastWriteTime(CRASH_LOG);
                long crashTicks = crashTime.Ticks;
                Base.MViewerPrefs.Instance.SetValue("CrashLogTimestamp", crashTicks.ToString());
                
                // remove the crash file just to cleanup
                try
                {
                    File.Delete(CRASH_LOG);
                }
                catch (Exception)
                {
                }
            }
            else
            {
                string msg = String.Format(Base.UIAssets.GetString("CrashReportSendFailed"), Base.Brand.Instance.BrandName);
                MessageBoxResult mbr = MessageBox.Show(msg, Base.UIAssets.GetString("CrashReportFailedTitle"), MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (mbr == MessageBoxResult.No)
                {
                    // if they say no, mark it as posted and delete it
                    DateTime crashTime = File.GetLastWriteTime(CRASH_LOG);
                    long crashTicks = crashTime.Ticks;
                    Base.MViewerPrefs.Instance.SetValue("CrashLogTimestamp", crashTicks.ToString());
                    try
                    {
                        File.Delete(CRASH_LOG);
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            if (CheckForErrorReportCompleted != null)
                CheckForErrorReportCompleted(null, EventArgs.Empty);
        }
    }
}
