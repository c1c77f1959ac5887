/*
 * One row of the column permission grid, rendered as a header, an item or an alternating item
 * according to a mode held in a hidden field. DataBind copies a ColumnPermission into the
 * placeholder for that mode and stores the column ID and read-only flag in hidden fields. After a
 * postback, the read-only properties rebuild the row's values from those fields and from that
 * mode's people editors. In header mode, the set-all editors get a reference to this control and
 * the client IDs of the page's hidden fields that list every row's textboxes. Those IDs come
 * either from view state or from a search three levels up the control tree.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using Sysabex.SharePointColumnProtectorPro.Business;
using Sysabex.SharePointColumnProtectorPro.WebControls;
using Microsoft.SharePoint.WebControls;
using MSUserControl = System.Web.UI.UserControl;
using WMHiddenField = System.Web.UI.WebControls.HiddenField;
using Common = Sysabex.SharePointColumnProtectorPro.Common;

namespace Sysabex.SharePointColumnProtectorPro.UserControls
{
	public class ColumnPermissionItem : MSUserControl
	{
		/// <summary>
		/// Bound data for the row, set by the page just before DataBind. It is a plain field, so it
		/// is empty again on postback, and the properties below read the controls instead.
		/// </summary>
		private Business.ColumnPermission _fContentTypeColumn;
		protected Common.SCPLogger logger = new Common.SCPLogger("ColumnPermissionItem");

		protected WMHiddenField hidColumnId;
		protected WMHiddenField hidMode;
		protected WMHiddenField hidReadOnly;
		protected System.Web.UI.WebControls.PlaceHolder phHeader;
		protected EncodedLiteral litSetAllHeader;
		protected EncodedLiteral litSetAllHeaderDescription;
		protected System.Web.UI.WebControls.PlaceHolder phEditHeader;
		protected EncodedLiteral litEditHeader;
		protected FMPeopleEditor perAllowEditHeader;
		protected EncodedLiteral litDispHeader;
		protected FMPeopleEditor perAllowDispHeader;
		protected EncodedLiteral litDisAllowHeader;
		protected FMPeopleEditor perDisAllowHeader;
		protected EncodedLiteral litDisAllowBottomHeader;
		protected EncodedLiteral litColumnNameHeader;
		protected EncodedLiteral litEditBottomHeader;
		protected EncodedLiteral litDispBottomHeader;
		protected System.Web.UI.WebControls.Panel Panel3;
		protected EncodedLiteral EncodedLiteral8;
		protected FMPeopleEditor FMPeopleEditor3;
		protected EncodedLiteral EncodedLiteral9;
		protected System.Web.UI.WebControls.PlaceHolder phItem;
		protected EncodedLiteral litColumnName;
		protected System.Web.UI.WebControls.PlaceHolder phEditItem;
		protected FMPeopleEditor perAllowEdit;
		protected FMPeopleEditor perAllowDisp;
		protected System.Web.UI.WebControls.Panel Panel1;
		protected FMPeopleEditor perDisAllow;
		protected System.Web.UI.WebControls.PlaceHolder phAlternatingItem;
		protected EncodedLiteral litAlternatingColumnName;
		protected System.Web.UI.WebControls.PlaceHolder phEditAlternatingItem;
		protected FMPeopleEditor perAlternatingAllowEdit;
		protected FMPeopleEditor perAlternatingAllowDisp;
		protected System.Web.UI.WebControls.Panel Panel2;
		protected FMPeopleEditor perAlternatingDisAllow;

		public string RequestMode
		{
			get
			{
				// Searches the ancestor three levels up; if no hidMode field is found there, the
				// cast result is null and reading Value throws.
				WMHiddenField requestMode = (WMHiddenField)this.Parent.Parent.Parent.FindControl("hidMode");
				return requestMode.Value;
			}
		}

		/// <summary>
		/// The mode is kept as the enum name in hidMode, so it survives postbacks. Enum.Parse
		/// throws when the field is empty or holds an unknown name, and every getter that switches
		/// on Mode then fails.
		/// </summary>
		public Business.ColumnPermissionItemMode Mode
		{
			get { return (Business.ColumnPermissionItemMode)Enum.Parse(typeof(Business.ColumnPermissionItemMode), hidMode.Value); }
			set { hidMode.Value = value.ToString(); }
		}

        /// <summary>
        /// A view-state value takes precedence. Without one, the getter falls back to finding the
        /// page's hidden field three parents up and returning its client ID.
        /// </summary>
        public string DisplayClientIDItems
        {
            get
            {
                    object clientID = this.ViewState["DisplayClientIDItemsKey"];
                    if (clientID == null)
                    {
                        // Hidden field are on parent page but it is needed to have client sites 
                        return ((System.Web.UI.WebControls.HiddenField)this.Parent.Parent.Parent.FindControl("hidDisplayClientIDItems")).ClientID;
                    }
                    return (string)clientID;
            }

            set
            {
                // Only the first assignment is kept; later values are ignored while view state
                // already holds one.
                if (this.ViewState["DisplayClientIDItemsKey"] == null)
                {
                    this.ViewState["DisplayClientIDItemsKey"] = value;
                }
            }

        }

        public string DenyClientIDItems
        {
            get
            {
                    object clientID = this.ViewState["DenyClientIDItemsKey"];
                    if (clientID == null)
                    {
                        // Hidden field are on parent page but it is needed to have client sites 
                        return ((System.Web.UI.WebControls.HiddenField)this.Parent.Parent.Parent.FindControl("hidDenyClientIDItems")).ClientID;
                    }
                    return (string)clientID;
            }

            set
            {
                if (this.ViewState["DenyClientIDItemsKey"] == null)
                {
                    this.ViewState["DenyClientIDItemsKey"] = value;
                }
            }

        }

        /// <summary>
        /// Same pattern as DisplayClientIDItems, for the hidden field that lists the edit
        /// textboxes.
        /// </summary>
        public string EditorClientIDItems
        {
            get
            {
                    object clientID = this.ViewState["EditorClientIDItemsKey"];
                    if (clientID == null)
                    {
                        // Hidden field are on parent page but it is needed to have client sites 
                        return ((System.Web.UI.WebControls.HiddenField)this.Parent.Parent.Parent.FindControl("hidEditorClientIDItems")).ClientID;
                    }
                    return (string)clientID;
            }
            set
            {
                if (this.ViewState["EditorClientIDItemsKey"] == null)
                {
                    this.ViewState["EditorClientIDItemsKey"] = value;
                }
            }
        }

        /// <summary>
        /// The page joins these textbox IDs into its hidden fields, one entry per row, using the
        /// item or alternating variant according to the row type.
        /// </summary>
        public string DispItemTextBoxClientID
        {
            get { return perAllowDisp.TextBoxClientID; }
        }

        public string DispAlternatingItemTextBoxClientID
        {
            get { return perAlternatingAllowDisp.TextBoxClientID; }
        }

		public string EditItemTextBoxClientID
		{
			get { return perAllowEdit.TextBoxClientID; }
		}

		public string EditAlternatingItemTextBoxClientID
		{
			get { return perAlternatingAllowEdit.TextBoxClientID; }
		}

        public string DenyItemTextBoxClientID
        {
            get { return perDisAllow.TextBoxClientID; }
        }

        public string DenyAlternatingItemTextBoxClientID
        {
            get { return perAlternatingDisAllow.TextBoxClientID; }
        }

        /// <summary>
        /// Returns the edit accounts from the editor of the current mode. Header mode, or any other
        /// mode, yields null.
        /// </summary>
        public string CommaSeparatedEditValue
        {
            get
            {
                switch (Mode)
                {
                    case Business.ColumnPermissionItemMode.Item:
                        return perAllowEdit.CommaSeparatedAccounts;
                    case Business.ColumnPermissionItemMode.AlternatingItem:
                        return perAlternatingAllowEdit.CommaSeparatedAccounts;
                }
                return null;
            }
        }

        public string CommaSeparatedDispValue
        {
            get
            {
                switch (Mode)
                {
                    case Business.ColumnPermissionItemMode.Item:
                        return perAllowDisp.CommaSeparatedAccounts;
                    case Business.ColumnPermissionItemMode.AlternatingItem:
                        return perAlternatingAllowDisp.CommaSeparatedAccounts;
                }
                return null;
            }
        }

        public string CommaSeparatedDenyValue
        {
            get
            {
                switch (Mode)
                {
                    case Business.ColumnPermissionItemMode.Item:
                        return perDisAllow.CommaSeparatedAccounts;
                    case Business.ColumnPermissionItemMode.AlternatingItem:
                        return perAlternatingDisAllow.CommaSeparatedAccounts;
                }
                return null;
            }
        }

        /// <summary>
        /// Read from the literal filled by DataBind, so after postback it depends on the literal's
        /// state being restored.
        /// </summary>
        public string ColumnName
        {
            get
            {
                switch (Mode)
                {
                    case Business.ColumnPermissionItemMode.Item:
                        return litColumnName.Text;
                    case Business.ColumnPermissionItemMode.AlternatingItem:
                        return litAlternatingColumnName.Text;
                }
                return null;
            }
        }

        public Guid ColumnId
        {
            // The Guid constructor throws when the field is empty or not a valid GUID, for example
            // on a row that was never bound with data.
            get { return new Guid(hidColumnId.Value); }
        }

        /// <summary>
        /// Each heading is written twice, once in the top label and once in the bottom label.
        /// </summary>
        public string EditHeader
        {
            set
            {
                litEditHeader.Text = value;
                litEditBottomHeader.Text = value;
            }
        }

        public string DispHeader
        {
            set
            {
                litDispHeader.Text = value;
                litDispBottomHeader.Text = value;
            }
        }
        public string DisAllowHeader
        {
            set
            {
                litDisAllowHeader.Text = value;
                litDisAllowBottomHeader.Text = value;
            }
        }
		
		public string SetAllHeader
		{
			set { litSetAllHeader.Text = value; }
		}

		public string SetAllDescription
		{
			set { litSetAllHeaderDescription.Text = value; }
		}
		
		public bool ReadOnly
        {
            // Boolean.Parse accepts the "True" or "False" written by DataBind and throws on an
            // empty value.
            get { return Boolean.Parse(hidReadOnly.Value); }
        }

        /// <summary>
        /// All three placeholders are hidden first, so a row bound without a ColumnPermission
        /// renders nothing; then only the placeholder for the current mode is shown. Errors are
        /// logged, not rethrown.
        /// </summary>
        public override void DataBind()
        {
            try
            {
                base.DataBind();
                phAlternatingItem.Visible = false;
                phHeader.Visible = false;
                phItem.Visible = false;

                if (ColumnPermission == null) return;

                // Saved in hidden fields so that ColumnId and ReadOnly can be read on postback,
                // when ColumnPermission is no longer set.
                hidColumnId.Value = ColumnPermission.ColumnID.ToString();
                hidReadOnly.Value = ColumnPermission.ReadOnly.ToString();
                switch (this.Mode)
                {
                    case Business.ColumnPermissionItemMode.Item:
                        phItem.Visible = true;
                        perAllowDisp.CommaSeparatedAccounts = ColumnPermission.DisplayCommaSeparatedAccounts;
                        perAllowEdit.CommaSeparatedAccounts = ColumnPermission.EditCommaSeparatedAccounts;
                        perDisAllow.CommaSeparatedAccounts = ColumnPermission.DenyCommaSeparatedAccounts;
                        litColumnName.Text = ColumnPermission.ColumnName;
                        break;
                    case Business.ColumnPermissionItemMode.Header:
                        phHeader.Visible = true;
                        // The header editors get their mode and owner here and again in OnLoad, so
                        // both the bind pass and postbacks without binding configure them.
                        perAllowDispHeader.Mode = Sysabex.SharePointColumnProtectorPro.WebControls.FMPeopleEditorMode.Display;
                        perAllowDispHeader.ColumnPermissionItem = this;
                        perAllowEditHeader.Mode = Sysabex.SharePointColumnProtectorPro.WebControls.FMPeopleEditorMode.Edit;
                        perAllowEditHeader.ColumnPermissionItem = this;
                        litColumnNameHeader.Text = ColumnPermission.ColumnName;
                        break;
                    case Business.ColumnPermissionItemMode.AlternatingItem:
                        phAlternatingItem.Visible = true;
                        perAlternatingAllowDisp.CommaSeparatedAccounts = ColumnPermission.DisplayCommaSeparatedAccounts;
                        perAlternatingAllowEdit.CommaSeparatedAccounts = ColumnPermission.EditCommaSeparatedAccounts;
                        perAlternatingDisAllow.CommaSeparatedAccounts = ColumnPermission.DenyCommaSeparatedAccounts;
                        litAlternatingColumnName.Text = ColumnPermission.ColumnName;
                        break;
                } // end of switch
            }
            catch (Exception ex)
            {
                logger.Unexpected("DataBind error:", ex);
            }
        }

		/// <summary>
		/// Runs on every request, including postbacks where DataBind is not called, so the display
		/// and edit set-all editors always know their mode and owning row before the base load
		/// runs.
		/// </summary>
		protected override void OnLoad(EventArgs e)
		{
			perAllowDispHeader.Mode = Sysabex.SharePointColumnProtectorPro.WebControls.FMPeopleEditorMode.Display;
			perAllowDispHeader.ColumnPermissionItem = this;
			perAllowEditHeader.Mode = Sysabex.SharePointColumnProtectorPro.WebControls.FMPeopleEditorMode.Edit;
			perAllowEditHeader.ColumnPermissionItem = this;
			base.OnLoad(e);
		}

        /// <summary>
        /// In header mode, the set-all editors get the hidden-field client IDs at pre-render, after
        /// the page has assigned them while binding. Both edit placeholders are hidden for
        /// read-only columns whatever the mode. If ReadOnly fails to parse, the catch logs the
        /// error and leaves the placeholders as they were.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            try
            {
                base.OnPreRender(e);
                switch (Mode)
                {
                    case Business.ColumnPermissionItemMode.Header:
                        perAllowEditHeader.ClientIDItems = EditorClientIDItems;
                        perAllowDispHeader.ClientIDItems = DisplayClientIDItems;
                        perDisAllowHeader.ClientIDItems = DenyClientIDItems;
                        break;
                }
                phEditAlternatingItem.Visible = !ReadOnly;
                phEditItem.Visible = !ReadOnly;
            }
            catch (Exception ex)
            {
                logger.Unexpected("On Pre Render error:", ex);
            }

        }

        

        /// <summary>
        /// Plain field-backed property; DataBind reads it through this getter to decide whether the
        /// row has anything to show.
        /// </summary>
        public ColumnPermission ColumnPermission
        {
            get { return _fContentTypeColumn; }
            set { _fContentTypeColumn = value; }
        }


	}
}
