using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;

using System.Xml;

using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;
using static JalreRio.Bookshelf.Base.Constants;


namespace JalreRio.Bookshelf.ViewModel {
   /// <summary>
   /// Loads the pick lists offered by the server, exposes them as option groups
   /// and posts the user's selections back to the server.
   /// </summary>
   public class PickListViewModel : ViewModelBase {

        //Private Vars
       private HttpServiceCall fWebGet = null;
        private HttpServiceCall fWebPost = null;
        /// <summary>
        /// Guards LoadPickList against starting a second GET while one is in flight; it is set for
        /// both the load and the submit and cleared by each request's end, error or cancel handler.
        /// </summary>
        private bool fIsBusy = false;

        private ICommand fCancelPickListCommand = null;
        private ICommand fSubmitPickListCommand = null;

        /// <summary>
        /// Backing delegate for PickListLoaded, raised when the GET finishes whether or not groups
        /// were parsed.
        /// </summary>
        private event EventHandler<EventArgs> fPickListLoaded;
        /// <summary>
        /// This events is raised when the pick list request is completed
        /// </summary>
        public event EventHandler<EventArgs> PickListLoaded {
           add { fPickListLoaded += value; }
           remove { fPickListLoaded -= value; }
        }

        /// <summary>
        /// Backing delegate for PickListDone, the signal that the owner can close the pick list
        /// after a submit without an error, a cancel, or a load that produced no groups.
        /// </summary>
        private event EventHandler<EventArgs> fPickListDone;
        /// <summary>
        /// This events is raised when the pick list is finished with, submitted or canceled
        /// </summary>
        public event EventHandler<EventArgs> PickListDone {
           add { fPickListDone += value; }
           remove { fPickListDone -= value; }
        }

        public PickListViewModel () {

        }


        public ICommand CancelPickListCommand {
            get {
                if( fCancelPickListCommand == null ) {
                    fCancelPickListCommand = new RelayCommand(
                        param => CancelPickListCommandExecute()
                    );
                }
                return fCancelPickListCommand;
            }
        }

        /// <summary>
        /// Cancelling stops only a running submit; a running load is left to finish. PickListDone
        /// is raised either way, so the view closes even if nothing was posted.
        /// </summary>
        private void CancelPickListCommandExecute () {
            if( fWebPost != null && fWebPost.Busy ) {
                fWebPost.CancelAsyncTask();
            }
            if( fPickListDone != null ) {
                fPickListDone(this, System.EventArgs.Empty);
            }
        }


        public ICommand SubmitPickListCommand {
            get {
                if (fSubmitPickListCommand == null)
                {
                    fSubmitPickListCommand = new RelayCommand(
                        param => SubmitPickListCommandExecute(), 
                        param => CanSubmitPickList( )
                    );
                }
                return fSubmitPickListCommand;
            }
        }

        /// <summary>
        /// Disables the submit command while a post is running, so the same selections are not sent
        /// twice.
        /// </summary>
        private bool CanSubmitPickList () {
            if( fWebPost != null && fWebPost.Busy ) {
                return false;
            }
            return true;
        }

        private void SubmitPickListCommandExecute () {

            // The command can still be executed directly after CanExecute was last evaluated, so
            // the busy check is repeated here.
            if( fWebPost != null && fWebPost.Busy ) {
                return;
            }

            // With no network the command does nothing: IsBusy stays false and PickListDone is not
            // raised, so the list stays open for another try.
            if ( ((App)Application.Current).CheckNetwork(false) ) {

                this.IsBusy = true;
                this.ErrorMessage = string.Empty;


                //posting to the server
                String itemsChecked = CreatePostData();
                Trace.WriteLineIf(Constants.TSwitch.TraceVerbose, "Submit pick list with the following data:\n\n" + itemsChecked, Constants.Verbose);

                // The post uses the same address as the load; only the post body set below tells
                // the two requests apart.
                fWebPost = new HttpServiceCall( DORREZOServices.PickListsHREF );
                fWebPost.AsyncTaskError += new AsyncTask.AsyncTaskErrorHandler(this.OnSubmitPickListError);
                fWebPost.AsyncTaskSuccess += new EventHandler(this.OnSubmitPickListSuccess);
                // The end handler raises PickListDone, which closes the pick list once the post
                // has finished without an error.
                fWebPost.AsyncTaskEnd += new EventHandler(OnSubmitPickListDone);
                fWebPost.AsyncTaskCanceled += new EventHandler(OnSubmitPickListCanceled);
                fWebPost.HttpRequest.SetPostData( itemsChecked );
                fWebPost.Exec();
            }
        }

        #region Public properties

        #region IsBusy

        /// <summary>
        /// Returns true if an async request is underway loading pick list items.
        /// </summary>
        public Boolean IsBusy {
            get { return fIsBusy; }
            private set {
                if( value != fIsBusy ) {
                    fIsBusy = value;
                    this.OnPropertyChanged( "IsBusy" );
                }
            }
        }

        #endregion

        #region HasPickList

        /// <summary>
        /// Returns true if pick list items were loaded.
        /// </summary>
        private bool fHasPickList = false;
        public bool HasPickList {
            get { return fHasPickList; }
            private set {
                if( value != fHasPickList ) {
                    fHasPickList = value;
                    this.OnPropertyChanged( "HasPickList" );
                }
            }
        }

        #endregion

        #region ErrorMessage

        private string fErrorMessage = null;
        /// <summary>
        /// Returns true if an error message is set.
        /// </summary>
        public Boolean HasError {
            // ErrorMessage never returns null, so Equals is safe here; an empty string means no
            // error.
            get {
                return !ErrorMessage.Equals( string.Empty );
            }
        }
        /// <summary>
        /// ErrorMessage is empty when there is no error reported getting the pick list curently.
        /// </summary>
        public String ErrorMessage {
            get {
                return fErrorMessage == null ? string.Empty : fErrorMessage;
            }
            private set {
                // A null value is ignored; a submit resets the message to empty.
                if( value != null && !value.Equals(fErrorMessage) ) {
                    fErrorMessage = value;
                    this.OnPropertyChanged("ErrorMessage");
                    this.OnPropertyChanged("HasError");
                }
            }
        }

        #endregion

        #region PickListGroups

        private ReadOnlyCollection<PickListGroupViewModel> fPickListGroups = null;
        public ReadOnlyCollection<PickListGroupViewModel> PickListGroups {
            get {
                // Created lazily as an empty list, so bindings and CreatePostData can enumerate it
                // before any load has completed.
                if (fPickListGroups == null)
                {
                    fPickListGroups = new ReadOnlyCollection<PickListGroupViewModel>(new List<PickListGroupViewModel>());
                }
                return fPickListGroups;
            }
            private set {
                fPickListGroups = value;
                this.OnPropertyChanged("PickListGroups");
            }
        }

        #endregion

        #endregion

        #region Event Handlers

        /// <summary>
        /// Runs only on success; the end handler clears IsBusy afterwards, so PickListGroups and
        /// HasPickList are already set when PickListLoaded fires.
        /// </summary>
        private void OnLoadPickListSuccess( object sender, EventArgs e ) {
            this.InitializePickList( fWebGet.HttpRequest.ResponseString );
        }
        private void OnLoadPickListError( object sender, Exception ex ) {
            this.IsBusy = false;
            this.ErrorMessage = ex.Message;
        }

        private void OnLoadPickListDone( object sender, EventArgs e ) {
            this.IsBusy = false;
            if (fPickListLoaded != null)
            {
                fPickListLoaded(this, System.EventArgs.Empty);
            }
            // With no groups there is nothing to show, so the owner is told the pick list is
            // finished right after it is told the load ended. An error response or a parse failure
            // also lands here.
            if( !HasPickList && fPickListDone != null )
            {
                fPickListDone(this, System.EventArgs.Empty);
            }
        }


        private void OnSubmitPickListCanceled (object sender, EventArgs e ) {
            this.IsBusy = false;
        }

        private void OnSubmitPickListError( object sender, Exception ex ) {
            this.IsBusy = false;
            this.ErrorMessage = ex.Message;
        }

        /// <summary>
        /// The answer's library (the chosen titles) is queued for download; an error answer sets
        /// ErrorMessage. This runs before the end handler.
        /// </summary>
        private void OnSubmitPickListSuccess( object sender, EventArgs e ) {
            this.IsPickListAccepted( fWebPost.HttpRequest.ResponseString );
        }

        /// <summary>
        /// Completion closes the list, after OnSubmitPickListSuccess has read the answer; an error
        /// (the answer's or the request's) keeps it open with its message, to submit again or cancel.
        /// </summary>
        private void OnSubmitPickListDone( object sender, EventArgs e ) {
            this.IsBusy = false;
            
            if (fPickListDone != null && !this.HasError) {
                fPickListDone(this, System.EventArgs.Empty);
            }
        }

        #endregion

        /// <summary>
        /// This is the method that invoke an async download
        /// </summary>
        public void LoadPickList() {

            // A second call while busy is ignored; it does not queue another request.
            if( !this.IsBusy ) {
                this.IsBusy = true;

                fWebGet = new HttpServiceCall( DORREZOServices.PickListsHREF );
                fWebGet.AsyncTaskError += new AsyncTask.AsyncTaskErrorHandler(this.OnLoadPickListError);
                fWebGet.AsyncTaskSuccess += new EventHandler(this.OnLoadPickListSuccess);
                fWebGet.AsyncTaskEnd += new EventHandler(this.OnLoadPickListDone);
                fWebGet.Start();
            }
        }


        /// <summary>
        /// Method processes xml from the pick lists api result. Assumes a nonlibrary results
        /// containing all data necessary to render the pick list options.
        /// </summary>
        /// <param name="inXML">xml returned from a successful http request to get the pick list API</param>
        private void InitializePickList( string inXML ) {
            try {

                //check the xml
                Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Get pick list response:\n\n" + inXML, Constants.Info);

                //Stop here if there is no xml, why even be here then?
                if (inXML == null || inXML.Equals(string.Empty))
                {
                    return;
                }

                List<PickListGroupViewModel> groups = new List<PickListGroupViewModel>();

                //Load the response
                XmlDocument  doc = new XmlDocument ();
                // Without a resolver, external DTDs and entities in the server response are not
                // fetched while parsing.
                doc.XmlResolver = null;
                doc.LoadXml( inXML );

                //Check The Document For any Return Messeges
                XmlNode root = doc.DocumentElement;
                // The root name picks the branch: "error-response" sets ErrorMessage, "pick-lists"
                // builds groups, and any other root leaves groups empty so HasPickList stays
                // false.
                if( root.Name.Equals("error-response") ) {

                    //Get the error code
                    XmlNodeList errorCodeEls = doc.GetElementsByTagName( "error-code" );
                    // errorCode is read but not used; only the error text reaches the user.
                    XmlNode errorCode = errorCodeEls[0];

                    //Get the error text
                    XmlNodeList errorNameEls = doc.GetElementsByTagName( "error-text" );
                    // If the error response has no error-text element this is null, and the catch
                    // below shows the generic message instead.
                    XmlNode errorText = errorNameEls[0];
                    Trace.WriteLineIf(Constants.TSwitch.TraceError, "Unable to complete pick list retrieval. Server error messege is: " + errorText.InnerText, Constants.Exceptions);

                    //Log an error let the user know
                    this.ErrorMessage = errorText.InnerText;
                } else if( root.Name.Equals("pick-lists") ) {
                    //The nodelist should contain 1 or more items
                    XmlNodeList pickListEls= doc.GetElementsByTagName( "pick-list" );
                    for (int i = 0; i < pickListEls.Count; i++)
                    {
                        XmlElement pickListEl = (XmlElement)pickListEls[i];
                        String groupId = pickListEl.GetAttribute("id");
                        String groupLabel = pickListEl.GetAttribute("label");
                        PickListGroupViewModel pickListGroup;
                        // Both branches build the group the same way, so an empty label produces a
                        // group with an empty label.
                        if (groupLabel != null && !groupLabel.Equals(string.Empty))
                        {
                             pickListGroup = new PickListGroupViewModel(groupLabel, groupId);//Make a new pick list group
                        }
                        else
                        {
                            pickListGroup = new PickListGroupViewModel( groupLabel, groupId ); 
                        }
                       
                        XmlNodeList pickListItemEls = pickListEl.ChildNodes;
                        //The nodelist should contain 1 or more items
                        for (int j = 0; j < pickListItemEls.Count; j++)
                        {
                            // Every child node is cast to XmlElement, so a comment or text node
                            // inside a pick-list throws and the whole list fails through the
                            // catch.
                            XmlElement pickListItemEl = (XmlElement)pickListItemEls[j];
                            String id = pickListItemEl.GetAttribute("id");
                            String name = pickListItemEl.GetAttribute("name");
                            String defaultSelected = pickListItemEl.GetAttribute("default");

                            // The group's child count, not an attribute, sets the control type:
                            // two or more items become radio options and one item becomes a check
                            // box. For example, 3 items give 3 radios and 1 item gives 1 check
                            // box.
                            if (pickListItemEls.Count > 1)
                            {//make it a radio
                                bool selected = false;
                                // Only the exact lowercase value "yes" preselects an item; a
                                // missing attribute reads as empty and leaves it unselected.
                                if (defaultSelected != null && defaultSelected.Equals("yes"))
                                {
                                    selected = true;
                                }
                                pickListGroup.AddRadioOptionItem(name, id, selected);
                            }
                            else
                            {
                                bool selected = false;
                                if (defaultSelected != null && defaultSelected.Equals("yes"))
                                {
                                    selected = true;
                                }//make it a check box
                                pickListGroup.AddCheckBoxOptionItem( name, id, selected );
                            }
                        }
                        
                        groups.Add(pickListGroup);
                    }
                }
                //hook it up
                if (groups.Count > 0)
                {
                    // HasPickList is raised before PickListGroups changes, so listeners bound to
                    // HasPickList may briefly see the old empty collection.
                    HasPickList = true;
                    PickListGroups = new ReadOnlyCollection<PickListGroupViewModel>(groups);
                }
            } catch( Exception ex ) {
                Trace.WriteLineIf(Constants.TSwitch.TraceError, ex.ToString() + "\n" + ex.StackTrace, Constants.Exceptions);
                // Any parse or shape error, including a null error node or a bad cast, shows one
                // localized message. Groups built before the failure are thrown away.
                ErrorMessage = UIAssets.GetString("PickListException");
            }
        }


        //Method Makes Post Data Info
        private string CreatePostData () {

            //Create Document
            XmlDocument postDoc = new XmlDocument();
            XmlDeclaration xmldecl;
            xmldecl = postDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            XmlElement rootEl = postDoc.CreateElement("pick-lists");
            // DocumentElement is still null at this point, so the declaration is simply appended
            // and ends up ahead of the root added next.
            postDoc.InsertBefore(xmldecl, postDoc.DocumentElement);
            postDoc.AppendChild(rootEl);

            // Every group is posted even when nothing in it is selected; such a group becomes an
            // empty pick-list element carrying only its id.
            foreach (PickListGroupViewModel group in PickListGroups)
            {
                //make a pick list node
                XmlElement pickListEl = postDoc.CreateElement("pick-list");
                pickListEl.SetAttribute("id", group.ID);
                foreach (OptionViewModel<String> vm in group.RadioOptions)
                {
                    if (vm.IsSelected)
                    {
                        XmlElement radioEl = postDoc.CreateElement("asset");
                        radioEl.SetAttribute("id", vm.GetValue());
                        pickListEl.AppendChild(radioEl);
                    }
                }
                foreach (OptionViewModel<String> vm in group.CheckBoxOptions)
                {
                    if (vm.IsSelected)
                    {
                        XmlElement chkBoxEl = postDoc.CreateElement("asset");
                        chkBoxEl.SetAttribute("id", vm.GetValue());
                        pickListEl.AppendChild(chkBoxEl);
                    }
                }
                rootEl.AppendChild(pickListEl);
            }

            //trim off the junk
            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                using (XmlTextWriter tr = new XmlTextWriter(ms, System.Text.Encoding.UTF8))
                {
                    tr.Formatting=Formatting.Indented;
                    postDoc.Save(tr);
                    // The stream is rewound so the reader starts at the first byte. The reader can
                    // strip the UTF-8 preamble the writer emits, and Trim removes any trailing
                    // whitespace.
                    ms.Position = 0;
                    using (System.IO.StreamReader sr = new System.IO.StreamReader(ms))
                    {
                        // Extract the text from the StreamReader.
                        String xmlString = sr.ReadToEnd();
                        // The string is returned before the writer is disposed; Save has already
                        // written the document to the stream by then.
                        return xmlString.Trim();
                    }
                }
            }
        }


        private bool IsPickListAccepted( string inXML )
        {
            bool isAccepted = true;
            Trace.WriteLineIf(Constants.TSwitch.TraceInfo, "Pick list accepted response:\n\n" + inXML, Constants.Info);
            
            if (inXML != null && !inXML.Equals(string.Empty))
            {
                //Load the response
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.LoadXml(inXML);

                //Check The Document For any Return Messeges
                XmlNode root = doc.DocumentElement;
                // A root of "library" is queued for download as a whole. Any other root is scanned
                // one level deep for library children, so several libraries in one response are
                // each added.
                if (root.Name.Equals("error-response"))
                {
                    // Only an error response makes this return false; an empty, null or
                    // unrecognized response counts as accepted.
                    isAccepted = false;
                    //Get the error code
                    XmlNodeList errorCodeEls = doc.GetElementsByTagName("error-code");
                    XmlNode errorCode = errorCodeEls[0];

                    //Get the error text
                    XmlNodeList errorNameEls = doc.GetElementsByTagName("error-text");
                    XmlNode errorText = errorNameEls[0];
                    Trace.WriteLineIf(Constants.TSwitch.TraceError, "Unable to complete pick list selection. Server error messege is: " + errorText.InnerText, Constants.Exceptions);

                    //Log an error let the user know
                    this.ErrorMessage = errorText.InnerText;

                }
                else if (root.Name.Equals("library"))
                {//Success and the response has a library to add.
                    MAssetDownload.Instance.AddDownloadsFromXML(root.OuterXml);
                }
                else if (root.HasChildNodes)
                {
                    foreach (XmlNode node in root.ChildNodes)
                    {
                        if (node.Name.Equals("library"))
                        {
                            MAssetDownload.Instance.AddDownloadsFromXML(node.OuterXml);
                        }
                    }
                }
            }

            return isAccepted;
        }

    } //End PickListViewModel
} //End JalreRio.Bookshelf.ViewModel
