/*
 * Shows HTML content stored through a pluggable data provider, and lets the user edit, preview,
 * save or cancel it when editing is switched on for the session. CreateChildControls loads the
 * provider from app settings, applies any content ID remapping from the query string or session,
 * and builds the preview and editor panels. During a postback, button handlers change editorState
 * and pendingChange, and both are kept across requests in view state. OnPreRender then picks the
 * visible panel and closes the provider connection. Previewed but unsaved text is stored as its
 * own record under a prefixed ID until it is saved or cancelled. When editing is off, Render
 * writes the stored content directly.
 */
using System;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Data.SqlClient;
using System.Reflection;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.ComponentModel;

namespace ContentEditing
{
	/// <summary>
	/// Chooses the panel that OnPreRender shows: Edit shows the editor panel and ShowPreview shows
	/// the preview panel.
	/// </summary>
	public enum EditorStates
	{
		Edit,
		ShowPreview,
		ShowContent
	}

	[Description("Control that allows content to be stored and maintained in a database")]
	[Designer("ContentEditing.ContentEditorDesigner")]
	public class ContentEditor : CompositeControl
	{

		[Browsable(true)]
		[Category("Content")]
		[Description("Gets or sets unique identifier that identifies this control's content")]
		public string ContentId
		{
			get { return m_contentId; }
			set { m_contentId = value; }
		}
		
		/// <summary>
		/// When true, an ID taken from the query string is stored in the session table under this
		/// control's ID and reused on later requests that lack the query-string pair.
		/// </summary>
		[Browsable(true)]
		[Description("Gets or sets a value indicating whether a query string remapping of this control's content ID is saved across requests.")]
		[Category("Content")]
		public bool PreserveIdRemapping
		{
			get { return m_remappingPreservationEnabled; }
			set { m_remappingPreservationEnabled = value; }
		}
        
        /// <summary>
        /// The pending-change record ID is this prefix followed by ContentId; for example, "Home"
        /// becomes "PendingChange.Home".
        /// </summary>
        private const string PendingChangeContentIdPrefix = "PendingChange.";
        private const string ContentIdRemappingTable = "ContentIdRemappingTable";
        private const string EditingEnabledSessionVarName = "ContentEditor.EditingEnabled";
        private const string DataProviderAssemblySettingName = "ContentEditor.ContentDataProviderAssembly";
        private const string DataProviderTypeSettingName = "ContentEditor.ContentDataProviderType";
        private const string StyleSheetUrlSettingName = "ContentEditor.StyleSheetUrl";
        /// <summary>
        /// Either the long or the short name is accepted, and the first matching key in the query
        /// string is used.
        /// </summary>
        private const string ContentIdMappingsQueryStringVariableName = "ContentEditor_ContentIDMappings";
        private const string ShortContentIdMappingsQueryStringVariableName = "ids";
		
		private Panel previewContentPanel;
		private Panel previewOuterPanel;
		private Literal previewContent;
		private Label previewPanelDateCreatedLabel;
		private Label previewPanelDateModifiedLabel;
		private FreeTextBoxControls.FreeTextBox editorTextBox;
		private Panel editorTextPanel;
		private Button saveInPreviewButton;
		private Button cancelInPreviewButton;
		/// <summary>
		/// On a postback, LoadViewState overwrites this default.
		/// </summary>
		private EditorStates editorState = EditorStates.ShowPreview;
		
        /// <summary>
        /// True while a pending-change record exists for this content. It is kept across postbacks
        /// in view state.
        /// </summary>
        private bool pendingChange;
		/// <summary>
		/// Set only by the TextChanged event during the current postback. It is not stored in view
		/// state, so it never carries over to a later request.
		/// </summary>
		private bool textChanged;
		private IContentDataProvider contentDataProvider;
		private string m_contentId;
		private bool m_remappingPreservationEnabled;

		/// <summary>
		/// Any non-null value under the key counts as enabled.
		/// </summary>
		public static bool IsEditingEnabledForCurrentSession()
		{
			return (System.Web.HttpContext.Current.Session[EditingEnabledSessionVarName] != null);
		}

		public static void EnableEditingForCurrentSession()
		{
			System.Web.HttpContext.Current.Session[EditingEnabledSessionVarName] =  true;
		}

		public static void DisableEditingForCurrentSession() 
		{
			System.Web.HttpContext.Current.Session.Remove(EditingEnabledSessionVarName);
		}
		
		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
		
			// OnPreRender runs after the postback click handlers, so editorState and pendingChange
			// already reflect the clicked button.
			if (IsEditingEnabledForCurrentSession())
			{
			    // Both panels are hidden first, so the switch below makes at most one of them
			    // visible.
			    editorTextPanel.Visible = false;
                previewOuterPanel.Visible = false;
			
			    // On the first request, the text box gets the pending change if one exists and
			    // otherwise the stored content. On postbacks it keeps the posted text.
			    if (!Page.IsPostBack)
			    {
				    editorState = EditorStates.ShowPreview;
				    editorTextBox.Text = InitialTextBoxContent(out pendingChange);
			    }
				
				// A pending change highlights the preview and shows the preview Save and Cancel
				// buttons, which let the user commit or discard it without opening the editor.
				if (this.pendingChange)
				{
					this.previewContentPanel.CssClass = "PreviewContentPanelRequiresSave";
					this.saveInPreviewButton.Visible = true;
					this.cancelInPreviewButton.Visible = true;
				}
				else
				{
					this.previewContentPanel.CssClass = "PreviewContentPanelNormal";
					this.saveInPreviewButton.Visible = false;
					this.cancelInPreviewButton.Visible = false;
				}

			    switch (editorState)
			    {
				    case EditorStates.Edit:
					    this.editorTextPanel.Visible = true;
					    break;
				    case EditorStates.ShowPreview:
					    this.previewContent.Text = editorTextBox.Text;
					    this.previewOuterPanel.Visible = true;
					    break;
			    }
			
			    AddLinkToStyleSheet();
			    // Closes the connection opened by the load and save helpers during this request.
			    CloseConnection();			
			}
		}
		
		#region Overridden Event Handlers
		
		/// <summary>
		/// Writes the editor text under the real ContentId, returns to preview, and then removes
		/// any pending-change record because it has now been saved.
		/// </summary>
		protected void SaveButton_Click(object sender, System.EventArgs e)
		{
			if (IsEditingEnabledForCurrentSession())
			{
				SaveContent(ContentId, editorTextBox.Text);
				this.editorState = EditorStates.ShowPreview;

				if (this.pendingChange)
				{
					this.pendingChange = false;
					DeleteContent(PendingChangeContentId());
				}
			}
		}

		/// <summary>
		/// When a pending change exists, the text box is reloaded from the pending record and that
		/// record is deleted. Otherwise the stored content is reloaded.
		/// </summary>
		protected void CancelButton_Click(object sender, System.EventArgs e)
		{
			if (IsEditingEnabledForCurrentSession())
			{
				if (this.pendingChange)
				{
					editorTextBox.Text = LoadContent(PendingChangeContentId());
					DeleteContent(PendingChangeContentId());
				}
				else
				{
					editorTextBox.Text = LoadContent(ContentId);
					this.pendingChange = false;
				}
				editorState = EditorStates.ShowPreview;
			}
		}

		protected void EditButton_Click(object sender, System.EventArgs e)
		{
			if (IsEditingEnabledForCurrentSession())
			{
				this.editorState = EditorStates.Edit;
			}
		}

        /// <summary>
        /// Commits the text without changing editorState, so the control stays in preview.
        /// </summary>
        protected void SaveInPreviewButton_Click(object sender, System.EventArgs e)
        {
            if (IsEditingEnabledForCurrentSession())
            {
                SaveContent(ContentId, editorTextBox.Text);
				
				if (this.pendingChange)
                {
                    this.pendingChange = false;
                    DeleteContent(PendingChangeContentId());
                }
			}
		}

        /// <summary>
        /// Reverts the text box to the stored content and discards any pending-change record.
        /// </summary>
        protected void CancelInPreviewButton_Click(object sender, System.EventArgs e)
        {
            if (IsEditingEnabledForCurrentSession())
            {
                this.editorTextBox.Text = LoadContent(ContentId);
				
			    if (this.pendingChange)
			    {
				    this.pendingChange = false;
                    DeleteContent(PendingChangeContentId());
			    }
            }
        }
		
		protected void EditorTextBox_TextChanged(object sender, EventArgs e)
		{
		    this.textChanged = true;
		}

		/// <summary>
		/// The text is written under the pending-change ID only when TextChanged fired on this
		/// postback. Previewing unchanged text writes nothing.
		/// </summary>
		protected void PreviewButton_Click(object sender, EventArgs e)
		{
			if (IsEditingEnabledForCurrentSession())
			{
				this.editorState = EditorStates.ShowPreview;

                if (this.textChanged)
                {
                    SaveContent(PendingChangeContentId(), editorTextBox.Text);
				    this.pendingChange = true;
                }
			}
		}

		#endregion
		
		#region Protected Members

		/// <summary>
		/// Assembly.Load throws if the configured assembly is missing. CreateInstance returns null
		/// for an unknown type, and the cast also gives null for a type that does not implement
		/// IContentDataProvider, so the null check covers both cases.
		/// </summary>
		protected override void CreateChildControls()
		{

			//instantiate an instance of the data provider type
			System.Reflection.Assembly assemblyFile;
    		assemblyFile = Assembly.Load(System.Configuration.ConfigurationManager.AppSettings[DataProviderAssemblySettingName]);
            
			string contentDataProviderTypeName = System.Configuration.ConfigurationManager.AppSettings[DataProviderTypeSettingName];
			contentDataProvider = assemblyFile.CreateInstance(contentDataProviderTypeName) as IContentDataProvider;
			
			if (contentDataProvider == null)
			{
				throw new System.ApplicationException(string.Format("Failed to create instance of {0} from assembly {1}", contentDataProviderTypeName, assemblyFile.FullName));
			}

			// Must run before the ID labels below are created, because they copy ContentId when
			// they are built.
			ReassignContentId();

			// When editing is off, no child controls are created, and Render writes the raw
			// content instead.
			if (IsEditingEnabledForCurrentSession())
			{
				Label previewContentIdLabel = new Label();
				previewContentIdLabel.CssClass = "ContentAttributeLabelValue";
				previewContentIdLabel.Text = ContentId;
				
				previewPanelDateCreatedLabel = new Label();
				previewPanelDateCreatedLabel.CssClass = "ContentAttributeLabelValue";
				previewPanelDateModifiedLabel = new Label();
				previewPanelDateModifiedLabel.CssClass = "ContentAttributeLabelValue";
				
				Label idLabel = new Label();
				idLabel.Text = "Id: ";
				idLabel.CssClass = "ContentAttributeLabelText";
				
				Label createdLabel = new Label();
				createdLabel.Text = "  Created: ";
				createdLabel.CssClass = "ContentAttributeLabelText";
				
				Label modifiedLabel = new Label();
				modifiedLabel.Text = "  Modified: ";
				modifiedLabel.CssClass = "ContentAttributeLabelText";

				// The preview panel holds the ID, created and modified labels, an inner panel with
				// the content literal, and then the Edit, Save and Cancel buttons.
				previewOuterPanel = new Panel();
				previewContentPanel = new Panel();
				previewContentPanel.CssClass = "PreviewContentPanelNormal";
				previewOuterPanel.Controls.Add(idLabel);
				previewOuterPanel.Controls.Add(previewContentIdLabel);
				previewOuterPanel.Controls.Add(createdLabel);
				previewOuterPanel.Controls.Add(previewPanelDateCreatedLabel);
				previewOuterPanel.Controls.Add(modifiedLabel);
				previewOuterPanel.Controls.Add(previewPanelDateModifiedLabel);
				previewOuterPanel.Controls.Add(previewContentPanel);

				previewContent = new Literal();
				previewContentPanel.Controls.Add(previewContent);
				
				Button editButton = new Button();
				editButton.CssClass = "ContentEditorButton";
				editButton.Text = "Edit";
				previewOuterPanel.Controls.Add(editButton);

				saveInPreviewButton = new Button();
				saveInPreviewButton.CssClass = "ContentEditorButton";
				saveInPreviewButton.Text = "Save";
				previewOuterPanel.Controls.Add(saveInPreviewButton);
				saveInPreviewButton.Click += new EventHandler(SaveInPreviewButton_Click);

				cancelInPreviewButton = new Button();
				cancelInPreviewButton.CssClass = "ContentEditorButton";
				cancelInPreviewButton.Text = "Cancel";
				previewOuterPanel.Controls.Add(cancelInPreviewButton);
				cancelInPreviewButton.Click += new EventHandler(CancelInPreviewButton_Click);

				editButton.Click += new EventHandler(EditButton_Click);

				Button saveButton = new Button();
				saveButton.CssClass = "ContentEditorButton";
				Button cancelButton = new Button();
				cancelButton.CssClass = "ContentEditorButton";
				Button previewButton = new Button();
				previewButton.CssClass = "ContentEditorButton";

				saveButton.Text = "Save";
				cancelButton.Text = "Cancel";
				previewButton.Text = "Preview";

				Label editorContentIdLabel = new Label();
				editorContentIdLabel.Text = ContentId;
				editorContentIdLabel.CssClass = "ContentAttributeLabelValue";
				
                // The editor panel holds the ID label, the text box and the Save, Cancel and
                // Preview buttons.
                editorTextPanel = new System.Web.UI.WebControls.Panel();			
				editorTextBox = new FreeTextBoxControls.FreeTextBox();

				editorTextPanel.CssClass = "EditorTextPanel";
				editorTextBox.TextChanged += new EventHandler(EditorTextBox_TextChanged);
				
				editorTextPanel.Controls.Add(editorContentIdLabel);
				editorTextPanel.Controls.Add(editorTextBox);
				editorTextPanel.Controls.Add(saveButton);
				editorTextPanel.Controls.Add(cancelButton);
				editorTextPanel.Controls.Add(previewButton);
				
				previewButton.Click += new EventHandler(PreviewButton_Click);
				saveButton.Click += new EventHandler(SaveButton_Click);
				cancelButton.Click += new EventHandler(CancelButton_Click);

				this.Controls.Add(previewOuterPanel);
				this.Controls.Add(editorTextPanel);
			}
			
			base.CreateChildControls();
		}
		
		/// <summary>
		/// When editing is off, the content is loaded and written here, and the connection is
		/// closed in the same call. A missing record writes an empty string.
		/// </summary>
		protected override void Render(HtmlTextWriter writer)
		{
			if (IsEditingEnabledForCurrentSession())
			{
				base.Render(writer);
			}
			else
			{
				writer.Write(LoadContent(ContentId));
				CloseConnection();
			}
		}
		
		/// <summary>
		/// Both fields are placed into ViewState before the base class serializes it, so they are
		/// included in the saved state.
		/// </summary>
		protected override object SaveViewState()
		{
			if (IsEditingEnabledForCurrentSession())
			{
				ViewState["ContentEditor.PendingChange"] = pendingChange;
				ViewState["ContentEditor.EditorState"] = editorState;
			}

			return base.SaveViewState();
		}
		
		/// <summary>
		/// Values of an unexpected type are ignored, so the fields keep their defaults.
		/// </summary>
		protected override void LoadViewState(object savedState)
		{
			base.LoadViewState(savedState);
				
			if (IsEditingEnabledForCurrentSession())
			{
			    object editorStateViewStateVar = ViewState["ContentEditor.EditorState"];
    			
			    if (editorStateViewStateVar != null)
			    {
				    if (editorStateViewStateVar is EditorStates)
				    {
					    editorState = (EditorStates) editorStateViewStateVar;
				    }
			    }

			    object pendingChangeViewStateVar = ViewState["ContentEditor.PendingChange"];
			
			    if (pendingChangeViewStateVar != null)
			    {
				    if (pendingChangeViewStateVar is bool)
				    {
					    pendingChange = (bool) pendingChangeViewStateVar;
				    }
			    }
			}
		}
		
		#endregion

		#region Private Members
	
		/// <summary>
		/// Returns null when the provider finds no record. The date labels are refreshed only for
		/// the real ContentId, never for the pending-change record.
		/// </summary>
		private string TryLoadContent(string contentId)
		{
			DateTime dateModified;
			DateTime dateCreated;
			
			string htmlContent =  contentDataProvider.TryLoadContent(contentId, out dateModified, out dateCreated);
			
			if (htmlContent != null)
			{
				if (contentId != PendingChangeContentId())
				{
					UpdateDateModifiedLabel(dateModified.ToString());
					UpdateDateCreatedLabel(dateCreated.ToString());	
				}
				return htmlContent;
				
			}
			return null;

		}
		
		/// <summary>
		/// Guarded because the date labels exist only when CreateChildControls ran with editing
		/// enabled.
		/// </summary>
		private void UpdateDateModifiedLabel(string newDate)
		{
			if (IsEditingEnabledForCurrentSession())
			{
				previewPanelDateModifiedLabel.Text = newDate;
			}
		}

		private void UpdateDateCreatedLabel(string newDate)
		{
			if (IsEditingEnabledForCurrentSession())
			{
				previewPanelDateCreatedLabel.Text = newDate;
			}
		}
		
		/// <summary>
		/// Opens the connection and turns a missing record into an empty string.
		/// </summary>
		private string LoadContent(string contentId)
		{
			
			OpenConnection();
			
			string htmlContent = TryLoadContent(contentId);
			
			if (htmlContent != null)
			{
				return htmlContent;

			}
			
			return string.Empty;
						
		}

		/// <summary>
		/// Prefers the pending-change record over stored content, and reports through the out flag
		/// which of the two it returned.
		/// </summary>
		private string InitialTextBoxContent(out bool pendingChangeLoaded)
		{
			OpenConnection();

			string initialContent = TryLoadContent(this.PendingChangeContentId());
			if (initialContent == null)
			{
				initialContent = LoadContent(ContentId);
				pendingChangeLoaded = false;
				return initialContent;
			}
			pendingChangeLoaded = true;
			return initialContent;
		}
		
		/// <summary>
		/// The provider returns the creation time, which is shown only when the record is the real
		/// content.
		/// </summary>
		private void InsertContent(string contentId, string htmlContent)
		{
			// insert the new record
			
			DateTime dateCreated = contentDataProvider.InsertContent(contentId, htmlContent);
			
			if (contentId != PendingChangeContentId())
			{
				UpdateDateCreatedLabel(dateCreated.ToString());	
			}
		}

        private void DeleteContent(string contentId)
		{
			contentDataProvider.DeleteContent(contentId);
		}

		/// <summary>
		/// The provider returns the modification time, which is shown only when the record is the
		/// real content.
		/// </summary>
		private void UpdateContent(string contentId, string htmlContent)
		{
			
			DateTime dateModified = contentDataProvider.UpdateContent(contentId, htmlContent);
			
			if (contentId != PendingChangeContentId())
			{
				UpdateDateModifiedLabel(dateModified.ToString());	
			}
		}
		
		/// <summary>
		/// Inserts or updates depending on whether a record exists. The existence check through
		/// TryLoadContent also refreshes the date labels for the real ID.
		/// </summary>
		private void SaveContent(string contentId, string htmlContent)
		{

			OpenConnection();
			
			if (TryLoadContent(contentId) == null)
			{
				// Create a new record
				InsertContent(contentId, htmlContent);
			}
			else
			{
				// Update existing record
				UpdateContent(contentId, htmlContent);			
			}
		}

		private void OpenConnection()
		{
			contentDataProvider.OpenConnection();
		}

		private void CloseConnection()
		{
			contentDataProvider.CloseConnection();
		}
		
		/// <summary>
		/// Does nothing when the setting is absent. The exact Href comparison means several editors
		/// on one page add only one link. This method requires a server-side page header.
		/// </summary>
		private void AddLinkToStyleSheet()
		{
			string styleSheetUrl = System.Configuration.ConfigurationManager.AppSettings[StyleSheetUrlSettingName];
    				
			if (styleSheetUrl == null)
			{
				return;
			}
    		
			bool linkToStyleSheetAlreadyOnPage = false;
    				
			foreach (Control control in Page.Header.Controls)
			{
				// is it an Html Link?
				if (control is HtmlLink)
				{		
					// if the current control is a link to the stylesheet then we have found a link to the stylesheet
					if (((HtmlLink) control).Attributes["Href"] == styleSheetUrl)
					{
						linkToStyleSheetAlreadyOnPage = true;			
					}
				}
			}
			
			if (!linkToStyleSheetAlreadyOnPage)
			{
				HtmlLink styleSheetLink = new HtmlLink();
				styleSheetLink.Href = styleSheetUrl;
				styleSheetLink.Attributes["rel"] = "stylesheet";
				styleSheetLink.Attributes["type"] = "text/css";
				styleSheetLink.Attributes["media"] = "all";
				Page.Header.Controls.Add(styleSheetLink);
			}
		}
		
		/// <summary>
		/// Example: with ?ids=Header,HomeHeader,Footer,HomeFooter, the control whose ID is "Footer"
		/// gets ContentId "HomeFooter". An odd number of values throws.
		/// </summary>
		private void ReassignContentId()
		{
			System.Collections.Specialized.NameValueCollection queryVariables = System.Web.HttpContext.Current.Request.QueryString;
			string[] rawMappingValues = null;
			
			foreach (string paramName in queryVariables.AllKeys)
			{
				if (paramName == ContentIdMappingsQueryStringVariableName || paramName == ShortContentIdMappingsQueryStringVariableName)
				{
					rawMappingValues = queryVariables[paramName].Split(',');
					
					if ((rawMappingValues.Length % 2) != 0)
					{
						throw new ArgumentException("Odd number of content id mapping values found. Pairs must comma delimited and specified as 'current id','new id'");
					}
					
					break;
				}
			}
			
			bool matchFound = false;
			
			if (rawMappingValues != null)
			{
				// Values are read in pairs of current ID and new ID, with whitespace trimmed. The
				// first pair that matches this control's ID wins.
				for (int i = 0; i < rawMappingValues.Length; i += 2)
				{
					if (this.ID == rawMappingValues[i].Trim())
					{
						this.ContentId = rawMappingValues[i+1].Trim();
						if (PreserveIdRemapping)
						{
							GetContentIdMappingTable()[this.ID] = this.ContentId;
						}
						matchFound = true;
						break;
					}
				}
			}
			
			// Without a match in the query string, a mapping saved on an earlier request is used.
			if (!matchFound && PreserveIdRemapping)
			{
				string preservedRemappedValue;
				
				if (GetContentIdMappingTable().TryGetValue(this.ID, out preservedRemappedValue))
				{
					this.ContentId = preservedRemappedValue;
				}
			}
		}
		
		/// <summary>
		/// Creates the dictionary on first use. All editors in the session share it, keyed by
		/// control ID.
		/// </summary>
		private System.Collections.Generic.IDictionary<string, string> GetContentIdMappingTable()
		{
			System.Collections.Generic.IDictionary<string, string> mappingTable = System.Web.HttpContext.Current.Session[ContentIdRemappingTable] as System.Collections.Generic.IDictionary<string, string>;
			
			if (mappingTable == null)
			{
				mappingTable = new System.Collections.Generic.Dictionary<string, string>();
				System.Web.HttpContext.Current.Session[ContentIdRemappingTable] = mappingTable;
			}
			
			return mappingTable;
		}

		private string PendingChangeContentId()
		{
			return PendingChangeContentIdPrefix + ContentId;
		}
		
		#endregion

	}
}
