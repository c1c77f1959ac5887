/*
 * Builds a SharePoint page that lists each installed licensed product with its license status, buy
 * ID and license details, with links to fetch a product key or upload a license file, and applies
 * uploads and buy-ID changes. OnLoad calls GenerateProductTable, which asks ClientLicensingTool
 * for product names and adds one row per installed product through GetOneProductRow. That method
 * calls itself for installed sub-products and records each file-upload box and buy-ID text box in
 * two lists. Postback click handlers run after Load, find their control in those lists by an ID
 * derived from GetProductDisplayName, and call into ProductLicensingInfo. Problems are reported
 * only through _lastError, which OnPreRender copies into the two error labels.
 */
namespace Sysabex.Utilities.Licensing.LicenseManagement
{
    using System;
    using System.Collections;
    using System.Globalization;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.HtmlControls;
    using System.Web.UI.WebControls;
    using Microsoft.SharePoint.WebPartPages;

    using Sysabex.Utilities.Licensing.ClientLicensing;

    /// <summary>
    /// Every control in the product list is rebuilt on each request in OnLoad, so the click
    /// handlers wired in GetOneProductRow exist again before ASP.NET raises postback events, which
    /// happens after Load.
    /// </summary>
    public class DPLicenseManagement : WebPartPage
    {
        /// <summary>
        /// Last error
        /// </summary>
        protected string _lastError = string.Empty;

        /// <summary>
        /// Product key for
        /// </summary>
        protected string _productKeyFor = string.Empty;

        /// <summary>
        /// File uploads
        /// </summary>
        protected ArrayList _fileUploads = new ArrayList();

        /// <summary>
        /// Text boxes
        /// </summary>
        protected ArrayList _textBoxes = new ArrayList();

        /// <summary>
        /// The phproducts field
        /// </summary>
        protected PlaceHolder phProducts;

        /// <summary>
        /// The phbottomtetx field
        /// </summary>
        protected PlaceHolder phBottomTetx;

        /// <summary>
        /// The tabproducts field
        /// </summary>
        protected HtmlTable tabProducts;

        /// <summary>
        /// The lblerrormessagetop field
        /// </summary>
        protected Label lblErrorMessageTop;

        /// <summary>
        /// The lblerrormessagebottom field
        /// </summary>
        protected Label lblErrorMessageBottom;

        /// <summary>
        /// Gets the name of the product display.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        /// <returns></returns>
        public static string GetProductDisplayName(string productName)
        {
            // Maps a stored product name to the title shown on the page. Callers also strip its
            // spaces to build control IDs, so names that share a display name also share an ID
            // suffix.
            string displayName = string.Empty;

            // Matching is done on the lower-cased name, so any casing of a listed name is
            // accepted. A null name throws here.
            switch (productName.ToLower())
            {
                case "workbox":
                    displayName = "Workbox";
                    break;

                // Two case labels share one branch, so the short and the long form of a name give
                // the same display name and the same control IDs.
                case "scp":
                case "sharepoint column protector":
                    displayName = "SharePoint Column Protector";
                    break;

                // As above, the short and long forms map to one display name.
                case "scppro":
                case "sharepoint column protector pro":
                    displayName = "SharePoint Column Protector 2007";
                    break;

                // Names are matched exactly after lower-casing, with no trimming, so a name with
                // surrounding spaces falls to the default branch.
                case "workbox2010":
                    displayName = "Sysabex Workbox 2010";
                    break;

                case "scppro2010":
                    displayName = "SharePoint Column Protector 2010";
                    break;

                // Any name not listed gives an empty string. Such a product then shows a blank
                // title, and its control IDs end with the bare prefix, e.g. "fuLicenseKey_".
                default:
                    displayName = string.Empty;
                    break;
            }

            return displayName;
        }

        /// <summary>
        /// Raises the <see cref="E:Load"/> event.
        /// </summary>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        protected override void OnLoad(EventArgs e)
        {
            // The base load runs first. The footer text is added only when GenerateProductTable
            // reports that at least one product is installed.
            base.OnLoad(e);
            try
            {
                // The controls are built here, not later, because the postback click handlers and
                // the upload and text-box lists they search exist only once these controls are
                // created, and ASP.NET raises those events after Load.
                if (this.GenerateProductTable())
                {
                    this.GenerateBottomText();
                }
            }
            catch (Exception exception)
            {
                // Errors other than ClientLicensingException, which GenerateProductTable handles
                // itself, end up here. Only the message text is kept, and OnPreRender shows it.
                this._lastError = exception.Message;
            }
        }

        /// <summary>
        /// Raises the <see cref="E:System.Web.UI.Control.PreRender"/> event.
        /// </summary>
        /// <param name="e">The <see cref="T:System.EventArgs"/> object that contains the event data.</param>
        protected override void OnPreRender(EventArgs e)
        {
            // Runs after the postback handlers, so errors set by LinkButton_Click,
            // UploadLicenseKey or ChangeBuyID are shown as well.
            base.OnPreRender(e);

            // Any exception while styling or filling the labels is ignored, and rendering
            // continues without the error text.
            try
            {
                // Both labels get the same red bold style and the same text, so an error appears
                // above and below the product list. With no error their text is empty.
                this.lblErrorMessageTop.Style.Add("font-weight", "bold");
                this.lblErrorMessageTop.Style.Add("color", "red");
                this.lblErrorMessageBottom.Style.Add("font-weight", "bold");
                this.lblErrorMessageBottom.Style.Add("color", "red");

                // Only the last value written to _lastError survives, so when several steps fail
                // during one request, only the last message is shown.
                this.lblErrorMessageTop.Text = this._lastError;
                this.lblErrorMessageBottom.Text = this._lastError;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Handles the Click event of the LinkButton control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void LinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // CommandArgument holds the stored product name set in GetOneProductRow, not the
                // display name. UploadLicenseKey maps it again to find the matching upload box.
                LinkButton lnkButton = sender as LinkButton;
                this.UploadLicenseKey(lnkButton.CommandArgument);
                // A redirect happens only when no error was recorded. With an error, this postback
                // renders as is, so OnPreRender can show the message.
                if (string.IsNullOrEmpty(this._lastError))
                {
                    // Redirecting to the same URL reloads the page as a new request. The product
                    // table was built in OnLoad before the upload ran, so without the reload the
                    // page would still show the old license state.
                    this.Response.Redirect(this.Page.Request.Url.AbsoluteUri);
                }
            }
            catch (Exception exception)
            {
                // Catches failures in the handler itself. For example, a sender that is not a
                // LinkButton makes the as-cast yield null, and reading CommandArgument then
                // throws.
                this._lastError = exception.Message;
            }
        }

        /// <summary>
        /// Updates the buy id link button_ click.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
        private void UpdateBuyIDLinkButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Same pattern as LinkButton_Click: the product name travels in CommandArgument.
                LinkButton lnkButton = sender as LinkButton;
                // Reads the new value from the buy-ID text box registered for this product and
                // stores it (see ChangeBuyID).
                this.ChangeBuyID(lnkButton.CommandArgument);
                if (string.IsNullOrEmpty(this._lastError))
                {
                    // Reloads on success so the display label shows the stored buy ID.
                    this.Response.Redirect(this.Page.Request.Url.AbsoluteUri);
                }
            }
            catch (Exception exception)
            {
                // Any exception is kept as plain message text for OnPreRender.
                this._lastError = exception.Message;
            }
        }

        /// <summary>
        /// Generates the bottom text.
        /// </summary>
        private void GenerateBottomText()
        {
            // Builds a four-row footer table: a support link, the status legend, the license
            // legend, and the starred buy-ID note that matches the asterisk after the buy-ID
            // caption in GetOneProductRow.
            HtmlTable bottomTable = new HtmlTable();
            bottomTable.Style.Add("width", "100%");
            bottomTable.Style.Add("margin-top", "25px");

            bottomTable.CellPadding = 0;
            bottomTable.CellSpacing = 0;

            // Each row is added and then addressed by its fixed index 0 to 3, so the add order and
            // the indexes must stay in step.
            bottomTable.Rows.Add(new HtmlTableRow());
            bottomTable.Rows[0].Cells.Add(new HtmlTableCell());
            bottomTable.Rows[0].Cells[0].Align = "left";
            bottomTable.Rows[0].Cells[0].VAlign = "left";
            bottomTable.Rows[0].Cells[0].Style.Add("text-align", "left");
            bottomTable.Rows[0].Cells[0].Attributes.Add("class", "ms-descriptiontext");

            // All footer texts come from the global resource class of this module. An exception
            // from a lookup propagates to OnLoad, which records its message.
            string helpLink = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_dpwebsupporttitle").ToString();
            string webLink = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_dpwebsupport").ToString();
            // The title text serves both as the tooltip and as the link text. target _blank opens
            // the support address in a new window.
            bottomTable.Rows[0].Cells[0].InnerHtml = string.Format("<a href=\"{0}\" title=\"{1}\" target=\"_blank\">{2}</a>", webLink, helpLink, helpLink);

            bottomTable.Rows.Add(new HtmlTableRow());
            bottomTable.Rows[1].Cells.Add(new HtmlTableCell());
            bottomTable.Rows[1].Cells[0].Style.Add("text-align", "left");
            bottomTable.Rows[1].Cells[0].Style.Add("padding-top", "25px");
            bottomTable.Rows[1].Cells[0].Attributes.Add("class", "ms-descriptiontext");

            // The status and license legends reuse the resource keys that label the status and
            // license captions in each product block.
            string statusTitle = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_status").ToString();
            string statusDescription = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_statusdescription").ToString();
            bottomTable.Rows[1].Cells[0].InnerHtml = string.Format("<b>{0}</b>&nbsp;-&nbsp;{1}", statusTitle, statusDescription);

            bottomTable.Rows.Add(new HtmlTableRow());
            bottomTable.Rows[2].Cells.Add(new HtmlTableCell());
            bottomTable.Rows[2].Cells[0].Style.Add("text-align", "left");
            bottomTable.Rows[2].Cells[0].Attributes.Add("class", "ms-descriptiontext");

            // The legend uses the same description text that GetOneProductRow shows as the tooltip
            // of the license caption.
            string licenseTitle = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_license").ToString();
            string licenseDescription = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licensedescription").ToString();

            bottomTable.Rows[2].Cells[0].InnerHtml = string.Format("<b>{0}</b>&nbsp;-&nbsp;{1}", licenseTitle, licenseDescription);

            bottomTable.Rows.Add(new HtmlTableRow());
            bottomTable.Rows[3].Cells.Add(new HtmlTableCell());
            bottomTable.Rows[3].Cells[0].Align = "left";
            bottomTable.Rows[3].Cells[0].VAlign = "left";
            bottomTable.Rows[3].Cells[0].Style.Add("text-align", "left");
            bottomTable.Rows[3].Cells[0].Style.Add("padding-top", "30px");
            bottomTable.Rows[3].Cells[0].Attributes.Add("class", "ms-descriptiontext");
            // InnerText, unlike the InnerHtml used in the rows above, HTML-encodes the resource
            // text.
            bottomTable.Rows[3].Cells[0].InnerText = string.Format("* {0}", HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_buyiddescription").ToString());

            // The footer goes into its own placeholder from the page markup, so it can render
            // apart from the product list.
            this.phBottomTetx.Controls.Add(bottomTable);
        }

        /// <summary>
        /// Generates the product table.
        /// </summary>
        /// <returns>True: At least one Sysabex product is installed.
        /// False: Not one Sysabex product is installed</returns>
        private bool GenerateProductTable()
        {
            // Stays false unless the tool reports an installed product.
            bool anyInstalled = false;

            // A new table is assigned to this field, and only this new table is added to
            // phProducts.
            this.tabProducts = new HtmlTable();
            this.tabProducts.CellPadding = 0;
            this.tabProducts.CellSpacing = 0;
            this.tabProducts.Style.Add("width", "100%");

            try
            {
                // InstalledProductsCount decides between listing products and showing a single
                // message row. The loop still checks Installed for each name.
                if (ClientLicensingTool.InstalledProductsCount > 0)
                {
                    // Set before the loop, so the method returns true even if a licensing
                    // exception stops the loop partway.
                    anyInstalled = true;

                    HtmlTableRow productRow;
                    // Each name is resolved to its licensing info in turn. Names whose product is
                    // not installed are skipped.
                    string[] allProductNames = ClientLicensingTool.GetProductNames();
                    ProductLicensingInfo productLicensingInfo = null;

                    foreach (string productName in allProductNames)
                    {
                        // Check if the product is installed
                        productLicensingInfo = ClientLicensingTool.GetProductLicensingInfo(productName);
                        // A product that is not installed adds no row.
                        if (!productLicensingInfo.Installed)
                        {
                            continue;
                        }

                        /////////////////////////////////////////////////////////////////////////////
                        // The product is installed. Display product info
                        /////////////////////////////////////////////////////////////////////////////
                        productRow = this.GetOneProductRow(productLicensingInfo, false);
                        // Each row wraps a complete nested block for one product, including its
                        // installed sub-products.
                        this.tabProducts.Rows.Add(productRow);
                    }
                }
                else
                {
                    // No Sysabex product is installed
                    anyInstalled = false;
                    // Here the table has exactly one row, so index 0 addresses it.
                    this.tabProducts.Rows.Add(new HtmlTableRow());
                    this.tabProducts.Rows[0].Cells.Add(new HtmlTableCell());
                    this.tabProducts.Rows[0].Cells[0].Align = "left";
                    this.tabProducts.Rows[0].Cells[0].VAlign = "top";
                    this.tabProducts.Rows[0].Cells[0].Attributes.Add("class", "ms-descriptiontext");
                    this.tabProducts.Rows[0].Cells[0].Style.Add("padding-top", "4px");
                    this.tabProducts.Rows[0].Cells[0].Style.Add("padding-bottom", "70px");
                    // InnerText encodes the resource message.
                    this.tabProducts.Rows[0].Cells[0].InnerText = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_nothinginstalled").ToString();
                }

                // Reached only if no licensing exception occurred. On such an exception nothing
                // from this call is added to the page.
                this.phProducts.Controls.Add(this.tabProducts);
            }
            catch (ClientLicensingException cle)
            {
                // A licensing exception is turned into a localized message by its error code. The
                // return value still reflects anyInstalled, so OnLoad can add the footer after a
                // failure inside the loop.
                this._lastError = this.GetErrorMessage(cle.ErrorCode);
            }

            return anyInstalled;
        }

        /// <summary>
        /// Gets a HTML table row, containing one Sysabex product with its information.
        /// </summary>
        /// <param name="productLicensingInfo">The product licensing info.</param>
        /// <param name="isSubModule">if set to <c>true</c> [is sub module].</param>
        /// <returns></returns>
        private HtmlTableRow GetOneProductRow(ProductLicensingInfo productLicensingInfo, bool isSubModule)
        {
            // The returned row gets exactly one cell, productRow1Cell, which is added at the end
            // and holds productTable.
            HtmlTableRow productRow = new HtmlTableRow();
            // productID is the display name with spaces removed. It suffixes every control ID in
            // this block and is passed to the client scripts. Example: a display name "Column
            // Tool" gives productID "ColumnTool" and the row ID "product_ColumnTool".
            string productID = GetProductDisplayName(productLicensingInfo.ProductName).Replace(" ", string.Empty);
            productRow.ID = string.Format("product_{0}", productID);

            // The inner block starts with three fixed rows: the heading bar, the license-info
            // caption and the details. A modules caption and the sub-product rows may be appended
            // later.
            HtmlTable productTable = new HtmlTable();
            productTable.Style.Add("width", "100%");
            productTable.CellSpacing = 0;
            productTable.CellPadding = 0;

            productTable.Rows.Add(new HtmlTableRow());
            productTable.Rows.Add(new HtmlTableRow());
            productTable.Rows.Add(new HtmlTableRow());

            ///////////////////////////////////////////////////////////////
            // Head of product description
            ///////////////////////////////////////////////////////////////
            HtmlTableCell spaceCell = new HtmlTableCell();
            // The heading cell widths, 1%, 39%, 15%, 20%, 5% and 20%, add up to 100% of the
            // heading bar.
            spaceCell.Align = "left";
            spaceCell.VAlign = "middle";
            spaceCell.Attributes.Add("class", "ms-toolbar");
            spaceCell.Style.Add("width", "1%");
            // A blank image 1 pixel wide and 18 high keeps the heading bar at least 18 pixels
            // tall.
            spaceCell.InnerHtml = "<IMG alt=\"\" src=\"/_layouts/images/blank.gif\" width=\"1\" height=\"18\">";

            HtmlTableCell productNameCell = new HtmlTableCell();
            productNameCell.Align = "left";
            productNameCell.VAlign = "middle";
            productNameCell.Attributes.Add("class", "ms-toolbar");
            productNameCell.Style.Add("width", "39%");
            // The product title is the mapped display name, so an unmapped name shows an empty
            // bold title.
            productNameCell.InnerHtml = string.Format("<b>{0}</b>", GetProductDisplayName(productLicensingInfo.ProductName));

            HtmlTableCell versionCell = new HtmlTableCell();
            versionCell.Align = "left";
            versionCell.VAlign = "middle";
            versionCell.Attributes.Add("class", "ms-toolbar");
            versionCell.Style.Add("width", "15%");
            versionCell.Style.Add("padding-left", "15px");
            string versionTitle = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_version").ToString();
            // The version is shown exactly as ProductLicensingInfo reports it.
            versionCell.InnerHtml = string.Format("{0}: {1}", versionTitle, productLicensingInfo.Version);

            HtmlTableCell statusCell = new HtmlTableCell();
            statusCell.Align = "right";
            statusCell.VAlign = "middle";
            statusCell.Attributes.Add("class", "ms-toolbar");
            statusCell.Style.Add("width", "20%");
            statusCell.Style.Add("text-align", "right");
            string labelStatus = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_statusdescription").ToString();
            string labelStatusCap = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_status").ToString();
            // The status caption shows its longer description as a hover tooltip.
            statusCell.InnerHtml = string.Format("<div title='{0}' style='display: inline;'>{1}</div>&nbsp;",
                                        labelStatus, labelStatusCap);

            HtmlTableCell statusIcon = new HtmlTableCell();
            statusIcon.Align = "left";
            statusIcon.VAlign = "middle";
            statusIcon.Style.Add("width", "5%");
            statusIcon.Attributes.Add("class", "ms-toolbar");
            string imgAltValid = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_statusvalidalt").ToString();
            // Starts with the valid icon, and the same resource text is used for alt and title.
            string imgCodeValid = string.Format("<img alt=\"{0}\" title=\"{1}\" src=\"/_layouts/images/IMNON.PNG\"  />", imgAltValid, imgAltValid);

            // The red icon replaces it only when the product is not Valid and TrialPeriod is 0 or
            // more. A product with TrialPeriod -1 keeps the valid icon even when Valid is false.
            if (!productLicensingInfo.Valid && productLicensingInfo.TrialPeriod > -1)
            {
                imgAltValid = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_statusnotvalidalt").ToString();
                imgCodeValid = string.Format("<img alt=\"{0}\" title=\"{1}\" src=\"/_layouts/images/IMNDND.PNG\"  />", imgAltValid, imgAltValid);
            }

            statusIcon.InnerHtml = imgCodeValid;

            HtmlTableCell installDateCell = new HtmlTableCell();
            installDateCell.Attributes.Add("class", "ms-toolbar");
            installDateCell.Align = "right";
            installDateCell.VAlign = "middle";
            installDateCell.Style.Add("width", "20%");
            installDateCell.Style.Add("padding-right", "5px");
            string installDateTitle = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_installdate").ToString();
            // The install date uses the short date pattern "d" of the current culture.
            installDateCell.InnerHtml = string.Format("{0}&nbsp;{1}", installDateTitle, productLicensingInfo.InstallDate.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat));

            HtmlTable headingDescriptionTable = new HtmlTable();
            headingDescriptionTable.CellSpacing = 0;
            headingDescriptionTable.CellPadding = 0;
            headingDescriptionTable.Attributes.Add("class", "ms-toolbar");
            headingDescriptionTable.Style.Add("width", "100%");

            // The heading bar is one row whose six cells are added in display order: spacer, name,
            // version, status caption, status icon and install date.
            headingDescriptionTable.Rows.Add(new HtmlTableRow());
            headingDescriptionTable.Rows[0].Cells.Add(spaceCell);
            headingDescriptionTable.Rows[0].Cells.Add(productNameCell);
            headingDescriptionTable.Rows[0].Cells.Add(versionCell);
            headingDescriptionTable.Rows[0].Cells.Add(statusCell);
            headingDescriptionTable.Rows[0].Cells.Add(statusIcon);
            headingDescriptionTable.Rows[0].Cells.Add(installDateCell);

            /////////////////////////////////////////////////////////////////////
            // License info
            /////////////////////////////////////////////////////////////////////
            productTable.Rows[0].Cells.Add(new HtmlTableCell());
            // Row 0 of the block holds the heading bar as a nested table.
            productTable.Rows[0].Cells[0].Controls.Add(headingDescriptionTable);

            productTable.Rows[1].Cells.Add(new HtmlTableCell());
            productTable.Rows[1].Cells[0].Align = "left";
            productTable.Rows[1].Cells[0].VAlign = "middle";
            productTable.Rows[1].Cells[0].Style.Add("text-align", "left");
            productTable.Rows[1].Cells[0].Style.Add("padding-left", "20px");
            productTable.Rows[1].Cells[0].Style.Add("padding-top", "4px");
            productTable.Rows[1].Cells[0].Style.Add("background-image", "none");
            // Sub-product blocks get a white background on their caption and details rows.
            // Top-level blocks stay transparent.
            if (isSubModule)
            {
                productTable.Rows[1].Cells[0].Style.Add("background-color", "white");
            }
            else
            {
                productTable.Rows[1].Cells[0].Style.Add("background-color", "transparent");
            }
            productTable.Rows[1].Cells[0].Style.Add("border-top", "none 0px black;");
            productTable.Rows[1].Cells[0].Style.Add("border-bottom", "none 0px black;");
            productTable.Rows[1].Cells[0].Attributes.Add("class", "ms-linksectionheader");
            // The license-info caption is inserted as HTML from the resource.
            productTable.Rows[1].Cells[0].InnerHtml = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licenseinfo").ToString();

            productTable.Rows[2].Cells.Add(new HtmlTableCell());
            productTable.Rows[2].Cells[0].Align = "left";
            productTable.Rows[2].Cells[0].VAlign = "top";
            productTable.Rows[2].Cells[0].Style.Add("padding-left", "35px");
            productTable.Rows[2].Cells[0].Style.Add("padding-top", "4px");
            productTable.Rows[2].Cells[0].Style.Add("padding-bottom", "10px");
            productTable.Rows[2].Cells[0].Style.Add("background-image", "none");
            if (isSubModule)
            {
                productTable.Rows[2].Cells[0].Style.Add("background-color", "white");
            }
            else
            {
                productTable.Rows[2].Cells[0].Style.Add("background-color", "transparent");
            }
            productTable.Rows[2].Cells[0].Style.Add("border-top", "none 0px black;");
            productTable.Rows[2].Cells[0].Attributes.Add("class", "ms-linksectionheader");

            // A two-column layout: 40% for the license facts (productInfo) and 60% for the
            // product-key, upload and activation actions (rightTable).
            HtmlTable licenseInfoTable = new HtmlTable();
            licenseInfoTable.CellPadding = 0;
            licenseInfoTable.CellSpacing = 0;
            licenseInfoTable.Style.Add("width", "100%");
            licenseInfoTable.Rows.Add(new HtmlTableRow());
            licenseInfoTable.Rows[0].Cells.Add(new HtmlTableCell());
            licenseInfoTable.Rows[0].Cells.Add(new HtmlTableCell());
            licenseInfoTable.Rows[0].Cells[0].Align = "left";
            licenseInfoTable.Rows[0].Cells[0].VAlign = "top";
            licenseInfoTable.Rows[0].Cells[0].Style.Add("text-align", "left");
            licenseInfoTable.Rows[0].Cells[0].Style.Add("width", "40%");
            licenseInfoTable.Rows[0].Cells[0].Style.Add("padding-top", "10px");
            licenseInfoTable.Rows[0].Cells[1].Align = "left";
            licenseInfoTable.Rows[0].Cells[1].VAlign = "top";
            licenseInfoTable.Rows[0].Cells[1].Style.Add("text-align", "left");
            licenseInfoTable.Rows[0].Cells[1].Style.Add("width", "60%");
            licenseInfoTable.Rows[0].Cells[1].Style.Add("padding-top", "10px");
            // The details row of the block holds this layout table.
            productTable.Rows[2].Cells[0].Controls.Add(licenseInfoTable);

            // Building business text for licence status and product key / orderid
            int row = 0;
            // row holds the index of the last row added to productInfo. Each optional row below
            // adds a row and increments row before filling its cells, so indexes stay contiguous.
            HtmlTable productInfo = new HtmlTable();
            productInfo.CellPadding = 0;
            productInfo.CellSpacing = 0;
            productInfo.Style.Add("width", "100%");
            productInfo.Rows.Add(new HtmlTableRow());
            productInfo.Rows[row].Cells.Add(new HtmlTableCell());
            productInfo.Rows[row].Cells.Add(new HtmlTableCell());
            productInfo.Rows[row].Cells[0].Align = "left";
            productInfo.Rows[row].Cells[0].VAlign = "middle";
            productInfo.Rows[row].Cells[0].Style.Add("text-align", "left");
            productInfo.Rows[row].Cells[0].Style.Add("width", "155px");
            productInfo.Rows[row].Cells[0].Attributes.Add("class", "ms-descriptiontext");
            string licenseStatusDescription = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licensedescription").ToString();
            // The license caption shows the license description as a tooltip.
            productInfo.Rows[row].Cells[0].InnerHtml = string.Format("<div title='{0}'><b>{1}</b></div>",
                                             licenseStatusDescription, HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_license").ToString());

            string buyTitle = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_dpwebpartnerstitle").ToString();
            string buyAddress = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_dpwebpartners").ToString();
            // The default status is "not valid" with the red icon and a buy link. The chain below
            // overrides it, and the first matching branch wins.
            string licenseValidMessage = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licensenotvalidalt").ToString();
            string licenseValidLink = string.Format(
                                        "<img alt=\"{0}\" title=\"{1}\" src=\"/_layouts/images/IMNDND.PNG\" />&nbsp;&nbsp;{2}&nbsp;&nbsp;<a href=\"{3}\" title=\"{4}\" target=\"_blank\">{5}</a>", 
                                        licenseValidMessage, licenseValidMessage, licenseValidMessage, buyAddress, buyTitle, buyTitle);

            // A valid license key takes precedence over every trial state: valid icon, no buy
            // link.
            if (productLicensingInfo.ValidLicense)
            {
                licenseValidMessage = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licensevalidalt").ToString();
                licenseValidLink = string.Format(
                                        "<img alt=\"{0}\" title=\"{1}\" src=\"/_layouts/images/IMNON.PNG\" />&nbsp;&nbsp;{2}", 
                                        licenseValidMessage, licenseValidMessage, licenseValidMessage);
            }
            else if (productLicensingInfo.TrialPeriod > 0 && productLicensingInfo.Valid)
            {
                // Reached when there is no valid key but the product is Valid with trial days
                // left. Example: TrialPeriod 12 with Valid true gives the trial message, the busy
                // icon and a buy link.
                licenseValidMessage = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licensevalidtrialalt").ToString();
                licenseValidLink = string.Format(
                                        "<img alt=\"{0}\" title=\"{1}\" src=\"/_layouts/images/IMNBUSY.PNG\" />&nbsp;&nbsp;{2}&nbsp;&nbsp;<a href=\"{3}\" title=\"{4}\" target=\"_blank\">{5}</a>", 
                                        licenseValidMessage, licenseValidMessage, licenseValidMessage, buyAddress, buyTitle, buyTitle);
            }
            else if (productLicensingInfo.TrialPeriod == 0 && string.IsNullOrEmpty(productLicensingInfo.LicenseKey))
            {
                // TrialPeriod 0 with no license key shows the expired message with the red icon.
                licenseValidMessage = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licenseexpiredalt").ToString();
                licenseValidLink = string.Format(
                                        "<img alt=\"{0}\" title=\"{1}\" src=\"/_layouts/images/IMNDND.PNG\" />&nbsp;&nbsp;{2}&nbsp;&nbsp;<a href=\"{3}\" title=\"{4}\" target=\"_blank\">{5}</a>", 
                                        licenseValidMessage, licenseValidMessage, licenseValidMessage, buyAddress, buyTitle, buyTitle);
            }
            else if (productLicensingInfo.TrialPeriod == -1 && string.IsNullOrEmpty(productLicensingInfo.LicenseKey))
            {
                // TrialPeriod -1 with no license key shows the free-use message with the busy icon
                // and a buy link.
                licenseValidMessage = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licensefree").ToString();
                licenseValidLink = string.Format(
                                        "<img alt=\"{0}\" title=\"{1}\" src=\"/_layouts/images/IMNBUSY.PNG\" />&nbsp;&nbsp;{2}&nbsp;&nbsp;<a href=\"{3}\" title=\"{4}\" target=\"_blank\">{5}</a>", 
                                        licenseValidMessage, licenseValidMessage, licenseValidMessage, buyAddress, buyTitle, buyTitle);
            }
            else if (productLicensingInfo.LicenseAttributes.DaysToLicenseExpire.HasValue)
            {
                // Reached in all remaining cases. Only a DaysToLicenseExpire of exactly 0 switches
                // to the second expired message. Any other value, or none, leaves the default
                // not-valid text.
                if (productLicensingInfo.LicenseAttributes.DaysToLicenseExpire.Value == 0)
                {
                    licenseValidMessage = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licenseexpiredalt1").ToString();
                    licenseValidLink = string.Format(
                                        "<img alt=\"{0}\" title=\"{1}\" src=\"/_layouts/images/IMNDND.PNG\" />&nbsp;&nbsp;{2}&nbsp;&nbsp;<a href=\"{3}\" title=\"{4}\" target=\"_blank\">{5}</a>", 
                                        licenseValidMessage, licenseValidMessage, licenseValidMessage, buyAddress, buyTitle, buyTitle);
                }
            }

            productInfo.Rows[row].Cells[1].Style.Add("text-align", "left");
            productInfo.Rows[row].Cells[1].Align = "left";
            productInfo.Rows[row].Cells[1].VAlign = "middle";
            productInfo.Rows[row].Cells[1].Attributes.Add("class", "ms-descriptiontext");
            // The chosen markup is inserted as HTML into the second column of the status row.
            productInfo.Rows[row].Cells[1].InnerHtml = licenseValidLink;

            ///////////////////////////////////////////////////////////
            // BuyID
            ///////////////////////////////////////////////////////////
            Panel displayPanel = new Panel();
            // Both panels are always created and added to the buy-ID row. They are filled and
            // given IDs only when ProductKeyAvailable is true; otherwise they stay empty.
            Panel editPanel = new Panel();
            if (productLicensingInfo.ProductKeyAvailable)
            {
                Label lblBuyID = new Label();
                lblBuyID.ID = string.Format("lblbuyID_{0}", productID);
                // The display label and the text box start with the same stored buy ID.
                lblBuyID.Text = productLicensingInfo.BuyID.ToString();
                lblBuyID.Style.Add("margin-left", "2px");

                TextBox txtBuyID = new TextBox();
                txtBuyID.ID = string.Format("txtBuyID_{0}", productID);
                // MaxLength 6 limits typed input to six characters. The onkeypress script
                // verifyDigit filters keys on the client, and ChangeBuyID still parses the value
                // with int.TryParse.
                txtBuyID.MaxLength = 6;
                txtBuyID.Text = productLicensingInfo.BuyID.ToString();
                txtBuyID.Attributes.Add("class", "ms-input");
                txtBuyID.Style.Add("text-align", "right");
                txtBuyID.Style.Add("width", "55px");
                txtBuyID.Attributes.Add("onkeypress", "return verifyDigit(event);");
                // Registered so that ChangeBuyID can find this box on postback by its ID
                // "txtBuyID_" plus productID.
                this._textBoxes.Add(txtBuyID);

                displayPanel.ID = string.Format("pnDisplayBuyID_{0}", productID);
                displayPanel.Style.Add("text-align", "left");

                editPanel.ID = string.Format("pnChangeBuyID_{0}", productID);
                editPanel.Style.Add("text-align", "left");
                // The edit panel starts hidden and the display panel shows the label. The IDs
                // carry productID, the same value passed to the client scripts.
                editPanel.Style.Add("display", "none");

                displayPanel.Controls.Add(lblBuyID);
                editPanel.Controls.Add(txtBuyID);
            }

            HtmlAnchor aCancelUpdateBuyID = new HtmlAnchor();
            aCancelUpdateBuyID.ID = string.Format("aCancelUpdateID_{0}", productID);
            aCancelUpdateBuyID.HRef = "javascript:doNothing()";
            aCancelUpdateBuyID.Attributes.Add("onclick", string.Format("cancelChangeBuyID('{0}', this.id);", productID));
            aCancelUpdateBuyID.Style.Add("margin-left", "10px");
            aCancelUpdateBuyID.Title = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_cancelchangebuyid").ToString();
            aCancelUpdateBuyID.InnerText = aCancelUpdateBuyID.Title;

            // Always show the BuyId
            productInfo.Rows.Add(new HtmlTableRow());
            // row becomes 1: the buy-ID row always follows the status row, whether or not its
            // panels were filled.
            row++;
            productInfo.Rows[row].Cells.Add(new HtmlTableCell());
            productInfo.Rows[row].Cells.Add(new HtmlTableCell());
            productInfo.Rows[row].Cells[0].Align = "left";
            productInfo.Rows[row].Cells[0].VAlign = "middle";
            productInfo.Rows[row].Cells[0].Style.Add("text-align", "left");
            productInfo.Rows[row].Cells[0].Style.Add("width", "155px");
            productInfo.Rows[row].Cells[0].Style.Add("padding-top", "7px");
            productInfo.Rows[row].Cells[0].Attributes.Add("class", "ms-descriptiontext");
            string buyidDescription = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_buyiddescription").ToString();
            // The asterisk after the caption points to the starred note in the footer built by
            // GenerateBottomText.
            productInfo.Rows[row].Cells[0].InnerHtml = string.Format("<div style='display: inline;' title='{0}'><b>{1}*</b>", 
                                                            buyidDescription, HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_buyid").ToString());

            productInfo.Rows[row].Cells[1].Style.Add("text-align", "left");
            productInfo.Rows[row].Cells[1].Align = "left";
            productInfo.Rows[row].Cells[1].VAlign = "middle";
            productInfo.Rows[row].Cells[1].Style.Add("padding-top", "7px");
            productInfo.Rows[row].Cells[1].Attributes.Add("class", "ms-descriptiontext");
            // The display and edit panels share one cell.
            productInfo.Rows[row].Cells[1].Controls.Add(displayPanel);
            productInfo.Rows[row].Cells[1].Controls.Add(editPanel);

            // The trial row appears only when there is no license key and TrialPeriod is 0 or
            // more. Example: TrialPeriod 12 shows "12" followed by the days label.
            if (string.IsNullOrEmpty(productLicensingInfo.LicenseKey) && productLicensingInfo.TrialPeriod > -1)
            {
                productInfo.Rows.Add(new HtmlTableRow());
                row++;
                productInfo.Rows[row].Cells.Add(new HtmlTableCell());
                productInfo.Rows[row].Cells.Add(new HtmlTableCell());
                productInfo.Rows[row].Cells[0].Align = "left";
                productInfo.Rows[row].Cells[0].VAlign = "middle";
                productInfo.Rows[row].Cells[0].Style.Add("text-align", "left");
                productInfo.Rows[row].Cells[0].Style.Add("width", "155px");
                productInfo.Rows[row].Cells[0].Style.Add("padding-top", "7px");
                productInfo.Rows[row].Cells[0].Attributes.Add("class", "ms-descriptiontext");
                string labelTrial = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_trial").ToString();
                productInfo.Rows[row].Cells[0].InnerHtml = string.Format("<b>{0}</b>", labelTrial);

                productInfo.Rows[row].Cells[1].Style.Add("text-align", "left");
                productInfo.Rows[row].Cells[1].Style.Add("padding-left", "2px");
                productInfo.Rows[row].Cells[1].Style.Add("padding-top", "7px");
                productInfo.Rows[row].Cells[1].Align = "left";
                productInfo.Rows[row].Cells[1].VAlign = "middle";
                productInfo.Rows[row].Cells[1].Attributes.Add("class", "ms-descriptiontext");
                string labelTrialDays = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_trialdays").ToString();
                // TrialPeriod is printed as a plain integer, so a value of 0 shows "0".
                productInfo.Rows[row].Cells[1].InnerHtml = string.Format("{0}&nbsp;{1}", productLicensingInfo.TrialPeriod.ToString(), labelTrialDays);
            }

            // The license-detail rows (type, FEWs, CALs, valid-to) appear only when the license
            // has a type other than None. Each adds one row and increments row.
            if (productLicensingInfo.LicenseAttributes.LicenseType != LicenseType.None)
            {
                productInfo.Rows.Add(new HtmlTableRow());
                row++;
                productInfo.Rows[row].Cells.Add(new HtmlTableCell());
                productInfo.Rows[row].Cells.Add(new HtmlTableCell());
                productInfo.Rows[row].Cells[0].Align = "left";
                productInfo.Rows[row].Cells[0].VAlign = "middle";
                productInfo.Rows[row].Cells[0].Style.Add("text-align", "left");
                productInfo.Rows[row].Cells[0].Style.Add("width", "155px");
                productInfo.Rows[row].Cells[0].Style.Add("padding-top", "7px");
                productInfo.Rows[row].Cells[0].Attributes.Add("class", "ms-descriptiontext");
                string licenseType = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licensetype").ToString();
                productInfo.Rows[row].Cells[0].InnerHtml = string.Format("<b>{0}</b>", licenseType);

                productInfo.Rows[row].Cells[1].Style.Add("text-align", "left");
                productInfo.Rows[row].Cells[1].Style.Add("padding-left", "2px");
                productInfo.Rows[row].Cells[1].Style.Add("padding-top", "7px");
                productInfo.Rows[row].Cells[1].Align = "left";
                productInfo.Rows[row].Cells[1].VAlign = "middle";
                productInfo.Rows[row].Cells[1].Attributes.Add("class", "ms-descriptiontext");
                // The type label is looked up by a key built from the enum member name, so each
                // LicenseType other than None needs its own resource entry.
                string strLicense = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", string.Format("dplicenesemanagement_licensetype_{0}", productLicensingInfo.LicenseAttributes.LicenseType.ToString())).ToString();
                productInfo.Rows[row].Cells[1].InnerHtml = strLicense;

                // The FEWs row appears only for a positive count.
                if (productLicensingInfo.LicenseAttributes.FEWs > 0)
                {
                    productInfo.Rows.Add(new HtmlTableRow());
                    row++;
                    productInfo.Rows[row].Cells.Add(new HtmlTableCell());
                    productInfo.Rows[row].Cells.Add(new HtmlTableCell());
                    productInfo.Rows[row].Cells[0].Align = "left";
                    productInfo.Rows[row].Cells[0].VAlign = "middle";
                    productInfo.Rows[row].Cells[0].Style.Add("text-align", "left");
                    productInfo.Rows[row].Cells[0].Style.Add("width", "155px");
                    productInfo.Rows[row].Cells[0].Style.Add("padding-top", "7px");
                    productInfo.Rows[row].Cells[0].Attributes.Add("class", "ms-descriptiontext");
                    string licenseFEWs = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licensefews").ToString();
                    productInfo.Rows[row].Cells[0].InnerHtml = string.Format("<b>{0}</b>", licenseFEWs);

                    productInfo.Rows[row].Cells[1].Style.Add("text-align", "left");
                    productInfo.Rows[row].Cells[1].Style.Add("padding-left", "2px");
                    productInfo.Rows[row].Cells[1].Style.Add("padding-top", "7px");
                    productInfo.Rows[row].Cells[1].Align = "left";
                    productInfo.Rows[row].Cells[1].VAlign = "middle";
                    productInfo.Rows[row].Cells[1].Attributes.Add("class", "ms-descriptiontext");
                    // The cell first shows the FEWs count from the license attributes.
                    productInfo.Rows[row].Cells[1].InnerHtml = productLicensingInfo.LicenseAttributes.FEWs.ToString();

                    int actualServerCount = 0;
                    int maxAllowedCount = 0;
                    // ServerExceeded reports whether the limit is exceeded and returns the actual
                    // and allowed counts. Only the actual count is shown. Example: a cell reading
                    // "2" with an actual count of 3 becomes "2&nbsp; - Exceeded! Actual server
                    // number is 3".
                    bool fEWExceeded = productLicensingInfo.ServerExceeded(out actualServerCount, out maxAllowedCount);
                    if (fEWExceeded)
                    {
                        productInfo.Rows[row].Cells[1].InnerHtml = productInfo.Rows[row].Cells[1].InnerHtml + "&nbsp; - Exceeded! Actual server number is " + actualServerCount;
                    }
                }

                // The CALs row appears only for a positive count.
                if (productLicensingInfo.LicenseAttributes.CALs > 0)
                {
                    productInfo.Rows.Add(new HtmlTableRow());
                    row++;
                    productInfo.Rows[row].Cells.Add(new HtmlTableCell());
                    productInfo.Rows[row].Cells.Add(new HtmlTableCell());
                    productInfo.Rows[row].Cells[0].Align = "left";
                    productInfo.Rows[row].Cells[0].VAlign = "middle";
                    productInfo.Rows[row].Cells[0].Style.Add("text-align", "left");
                    productInfo.Rows[row].Cells[0].Style.Add("width", "155px");
                    productInfo.Rows[row].Cells[0].Style.Add("padding-top", "7px");
                    productInfo.Rows[row].Cells[0].Attributes.Add("class", "ms-descriptiontext");
                    string licenseCALs = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licensecals").ToString();
                    productInfo.Rows[row].Cells[0].InnerHtml = string.Format("<b>{0}</b>", licenseCALs);

                    productInfo.Rows[row].Cells[1].Style.Add("text-align", "left");
                    productInfo.Rows[row].Cells[1].Style.Add("padding-left", "2px");
                    productInfo.Rows[row].Cells[1].Style.Add("padding-top", "7px");
                    productInfo.Rows[row].Cells[1].Align = "left";
                    productInfo.Rows[row].Cells[1].VAlign = "middle";
                    productInfo.Rows[row].Cells[1].Attributes.Add("class", "ms-descriptiontext");
                    // If CAL management reports errors, the cell shows the error text. Its {0}
                    // placeholder receives the CAL management page link with this product's name
                    // as pid.
                    if (productLicensingInfo.GetCalManagement().Errors())
                    {
                        string errorMessage = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_calserrors").ToString();
                        productInfo.Rows[row].Cells[1].InnerHtml = string.Format(errorMessage, "DPManageCals.aspx?pid=" + productLicensingInfo.ProductName);
                    }
                    else
                    {
                        int calCount = 0;
                        int maxAllowedCalCount = 0;
                        // Example: 50 CALs in the license with 52 counted and the limit exceeded
                        // gives "50 (52 <in use> <exceeded>) Manage »". When not exceeded, the
                        // exceeded text is empty and only a space remains before the closing
                        // bracket.
                        bool caleExceeded = productLicensingInfo.GetCalManagement().CalExceeded(out calCount, out maxAllowedCalCount);
                        string exceededMessage = string.Empty;
                        if (caleExceeded)
                        {
                            exceededMessage = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_calnumberexceeded").ToString();
                        }

                        // The Manage link carries the product name unencoded in the pid query
                        // value.
                        productInfo.Rows[row].Cells[1].InnerHtml = string.Format("{0} ({1} {2} {3})&nbsp;{4}",
                            productLicensingInfo.LicenseAttributes.CALs.ToString(), calCount, HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_calsinuse").ToString(), exceededMessage, "<a href=\"DPManageCals.aspx?pid=" + productLicensingInfo.ProductName + "\">Manage<span>&nbsp;»</span></a>");
                    }
                }

                // The valid-to row appears only when the license has an end date.
                if (productLicensingInfo.LicenseAttributes.ValidTo.HasValue)
                {
                    productInfo.Rows.Add(new HtmlTableRow());
                    row++;
                    productInfo.Rows[row].Cells.Add(new HtmlTableCell());
                    productInfo.Rows[row].Cells.Add(new HtmlTableCell());
                    productInfo.Rows[row].Cells[0].Align = "left";
                    productInfo.Rows[row].Cells[0].VAlign = "middle";
                    productInfo.Rows[row].Cells[0].Style.Add("text-align", "left");
                    productInfo.Rows[row].Cells[0].Style.Add("width", "155px");
                    productInfo.Rows[row].Cells[0].Style.Add("padding-top", "7px");
                    productInfo.Rows[row].Cells[0].Attributes.Add("class", "ms-descriptiontext");
                    string licenseValidTo = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_licensevalidto").ToString();
                    productInfo.Rows[row].Cells[0].InnerHtml = string.Format("<b>{0}</b>", licenseValidTo);

                    productInfo.Rows[row].Cells[1].Style.Add("text-align", "left");
                    productInfo.Rows[row].Cells[1].Style.Add("padding-left", "2px");
                    productInfo.Rows[row].Cells[1].Style.Add("padding-top", "7px");
                    // A date no more than seven days from now, or already past, is shown in bold
                    // red. Example: a ValidTo six days ahead is red; eight days ahead is normal.
                    if (productLicensingInfo.LicenseAttributes.ValidTo.Value <= DateTime.Now.AddDays(7))
                    {
                        productInfo.Rows[row].Cells[1].Style.Add("font-weight", "bold");
                        productInfo.Rows[row].Cells[1].Style.Add("color", "red");
                    }

                    productInfo.Rows[row].Cells[1].Align = "left";
                    productInfo.Rows[row].Cells[1].VAlign = "middle";
                    productInfo.Rows[row].Cells[1].Attributes.Add("class", "ms-descriptiontext");
                    // Shown with the current culture's short date pattern, like the install date.
                    productInfo.Rows[row].Cells[1].InnerHtml = productLicensingInfo.LicenseAttributes.ValidTo.Value.ToString("d", CultureInfo.CurrentCulture.DateTimeFormat);
                }
            }

            // The finished facts table fills the left column.
            licenseInfoTable.Rows[0].Cells[0].Controls.Add(productInfo);

            // The action table has one row with two cells: product-key download on the left,
            // license upload on the right. A second row for activation is added below.
            HtmlTable rightTable = new HtmlTable();
            rightTable.CellSpacing = 0;
            rightTable.CellSpacing = 0;
            rightTable.Rows.Add(new HtmlTableRow());
            rightTable.Rows[0].Cells.Add(new HtmlTableCell());
            rightTable.Rows[0].Cells.Add(new HtmlTableCell());
            rightTable.Rows[0].Cells[0].Align = "left";
            rightTable.Rows[0].Cells[0].VAlign = "top";
            rightTable.Rows[0].Cells[0].Style.Add("padding-left", "10px");
            rightTable.Rows[0].Cells[0].Style.Add("padding-right", "10px");
            rightTable.Rows[0].Cells[1].Align = "left";
            rightTable.Rows[0].Cells[1].VAlign = "top";
            rightTable.Rows[0].Cells[1].Style.Add("padding-left", "10px");
            rightTable.Rows[0].Cells[1].Style.Add("padding-right", "10px");
            licenseInfoTable.Rows[0].Cells[1].Controls.Add(rightTable);

            ///////////////////////////////////////////////////////////
            // Get product key
            ///////////////////////////////////////////////////////////
            string getPK = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_getproductkey").ToString();
            HtmlAnchor aDownloadPK = new HtmlAnchor();
            aDownloadPK.ID = string.Format("aGetPK_{0}", productID);
            aDownloadPK.Style.Add("font-weight", "bold");
            aDownloadPK.Style.Add("font-size", "9pt");
            // The product key is fetched from the download page, with the product name
            // HTML-encoded in the pkfor query value.
            aDownloadPK.HRef = string.Format("dpfiledownload.aspx?pkfor={0}", HttpUtility.HtmlEncode(productLicensingInfo.ProductName));
            aDownloadPK.InnerHtml = string.Format("</div><img alt=\"{0}\" src=\"/_layouts/images/UNDO.GIF\" style=\"position: relative; top: 2px; border-width: 0px;\" />&nbsp;{1}", getPK, getPK);
            aDownloadPK.Title = getPK;
            // The download link sits in the left action cell.
            rightTable.Rows[0].Cells[0].Controls.Add(aDownloadPK);


            ///////////////////////////////////////////////////////////
            // Set license key
            ///////////////////////////////////////////////////////////
            string licenseKeyUpload = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_setlicensekey").ToString();
            HtmlAnchor aSetLicenseKey = new HtmlAnchor();
            aSetLicenseKey.ID = string.Format("aSetLK_{0}", productID);
            aSetLicenseKey.Style.Add("font-weight", "bold");
            aSetLicenseKey.Style.Add("font-size", "9pt");
            // javascript:doNothing() keeps the anchor from navigating. Its onclick calls
            // uploadLicense with productID and this anchor's ID.
            aSetLicenseKey.HRef = "javascript:doNothing()";
            aSetLicenseKey.Attributes.Add("onclick", string.Format("uploadLicense('{0}', this.id);", productID));
            aSetLicenseKey.InnerHtml = string.Format("<img alt=\"{0}\" src=\"/_layouts/images/sendOtherLoc.gif\" style=\"position: relative; top: 2px; border-width: 0px;\" />&nbsp;{1}", licenseKeyUpload, licenseKeyUpload);
            aSetLicenseKey.Title = licenseKeyUpload;
            rightTable.Rows[0].Cells[1].Controls.Add(aSetLicenseKey);

            // The upload panel starts hidden. It shares the right action cell with the set-license
            // link.
            Panel uploadPanel = new Panel();
            uploadPanel.ID = string.Format("pnUploadLicense_{0}", productID);
            uploadPanel.Style.Add("text-align", "right");
            uploadPanel.Style.Add("display", "none");
            uploadPanel.Style.Add("margin-left", "15px");
            uploadPanel.Style.Add("border-left", "solid 1px gray");
            uploadPanel.Style.Add("padding-left", "5px");

            HtmlTable uploadTable = new HtmlTable();
            uploadTable.CellPadding = 0;
            uploadTable.CellSpacing = 0;

            // Four single-cell rows: caption, file box, description and the cancel/upload links.
            // They are addressed by fixed indexes 0 to 3.
            uploadTable.Rows.Add(new HtmlTableRow());
            uploadTable.Rows.Add(new HtmlTableRow());
            uploadTable.Rows.Add(new HtmlTableRow());
            uploadTable.Rows.Add(new HtmlTableRow());
            uploadTable.Rows[0].Cells.Add(new HtmlTableCell());
            uploadTable.Rows[1].Cells.Add(new HtmlTableCell());
            uploadTable.Rows[2].Cells.Add(new HtmlTableCell());
            uploadTable.Rows[3].Cells.Add(new HtmlTableCell());
            uploadTable.Rows[0].Cells[0].Align = "left";
            uploadTable.Rows[0].Cells[0].Attributes.Add("class", "ms-descriptiontext");
            uploadTable.Rows[0].Cells[0].VAlign = "middle";
            uploadTable.Rows[0].Cells[0].Style.Add("text-align", "left");
            uploadTable.Rows[0].Cells[0].Style.Add("font-weight", "bold");
            uploadTable.Rows[1].Cells[0].Align = "right";
            uploadTable.Rows[1].Cells[0].Attributes.Add("class", "ms-descriptiontext");
            uploadTable.Rows[1].Cells[0].VAlign = "middle";
            uploadTable.Rows[1].Cells[0].Style.Add("text-align", "right");
            uploadTable.Rows[1].Cells[0].Style.Add("padding-top", "10px");
            uploadTable.Rows[2].Cells[0].Align = "right";
            uploadTable.Rows[2].Cells[0].Attributes.Add("class", "ms-descriptiontext");
            uploadTable.Rows[2].Cells[0].VAlign = "middle";
            uploadTable.Rows[2].Cells[0].Style.Add("text-align", "right");
            uploadTable.Rows[3].Cells[0].Align = "right";
            uploadTable.Rows[3].Cells[0].Attributes.Add("class", "ms-descriptiontext");
            uploadTable.Rows[3].Cells[0].VAlign = "middle";
            uploadTable.Rows[3].Cells[0].Style.Add("text-align", "right");
            uploadTable.Rows[3].Cells[0].Style.Add("padding-top", "5px");

            // The caption joins the upload text with the product's display name.
            uploadTable.Rows[0].Cells[0].InnerHtml = string.Format("{0} {1}", HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_uploadlicensefor").ToString(), GetProductDisplayName(productLicensingInfo.ProductName));

            FileUpload uploadLicenseKey = new FileUpload();
            uploadLicenseKey.ID = string.Format("fuLicenseKey_{0}", productID);
            uploadTable.Rows[1].Cells[0].Controls.Add(uploadLicenseKey);
            // Registered so that UploadLicenseKey can find this box on postback by the ID
            // "fuLicenseKey_" plus productID.
            this._fileUploads.Add(uploadLicenseKey);

            Label lblDescription = new Label();
            lblDescription.ID = string.Format("lblLicenseUploadDescription_{0}", productID);
            lblDescription.CssClass = "ms-descriptiontext";
            lblDescription.Style.Add("font-size", "7pt");
            lblDescription.Style.Add("margin-right", "10px");
            lblDescription.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_uploadlicensedescription").ToString();
            // Each "?" in the description resource is replaced by productID. Example: "a?b" with
            // productID "AbCd" gives "aAbCdb". The same text becomes the upload box tooltip.
            lblDescription.Text = lblDescription.Text.Replace("?", productID);
            uploadLicenseKey.ToolTip = lblDescription.Text;
            uploadTable.Rows[2].Cells[0].Controls.Add(lblDescription);

            HtmlAnchor aCancelLicense = new HtmlAnchor();
            aCancelLicense.ID = string.Format("aCancelLK_{0}", productID);
            aCancelLicense.HRef = "javascript:doNothing()";
            aCancelLicense.InnerText = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_canceluploadlicense").ToString();
            aCancelLicense.Title = aCancelLicense.InnerText;
            // The cancel link runs the client script calcelUploadLicense with productID and its
            // own ID, and does not post back.
            aCancelLicense.Attributes.Add("onclick", string.Format("calcelUploadLicense('{0}', this.id);", productID));
            aCancelLicense.Style.Add("margin-right", "20px");
            aCancelLicense.Style.Add("font-weight", "bold");
            uploadTable.Rows[3].Cells[0].Controls.Add(aCancelLicense);

            LinkButton lnkUploadLicense = new LinkButton();
            lnkUploadLicense.ID = string.Format("lnkUploadLicense_{0}", productID);
            // The click handler is attached on every request, because the control is rebuilt in
            // OnLoad. ASP.NET raises the click only if a control with this same ID exists when
            // postback events run.
            lnkUploadLicense.Click += new EventHandler(this.LinkButton_Click);
            // CommandArgument carries the product name, not productID. LinkButton_Click passes it
            // on to UploadLicenseKey.
            lnkUploadLicense.CommandArgument = productLicensingInfo.ProductName;
            lnkUploadLicense.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_uploadlicense").ToString();
            lnkUploadLicense.ToolTip = lnkUploadLicense.Text;
            lnkUploadLicense.Style.Add("font-weight", "bold");
            uploadTable.Rows[3].Cells[0].Controls.Add(lnkUploadLicense);

            uploadPanel.Controls.Add(uploadTable);
            rightTable.Rows[0].Cells[1].Controls.Add(uploadPanel);

            rightTable.Rows.Add(new HtmlTableRow());
            rightTable.Rows[1].Cells.Add(new HtmlTableCell());
            // The second row spans both action columns and holds the activation link when one is
            // shown.
            rightTable.Rows[1].Cells[0].ColSpan = 2;
            rightTable.Rows[1].Cells[0].Height = "50px";
            rightTable.Rows[1].Cells[0].VAlign = "middle";
            rightTable.Rows[1].Cells[0].Align = "center";

            ///////////////////////////////////////////////////////////
            // Activate automatically
            ///////////////////////////////////////////////////////////
            string twitterLink = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dpcompany").ToString();
            // The activation link is added unless the dpcompany resource equals the compared
            // value. The link passes the URL-encoded product name as pid.
            if (twitterLink != "Braravio")
            {
                HyperLink lnkActivateOnline = new HyperLink();
                lnkActivateOnline.Style.Add("font-weight", "bold");
                lnkActivateOnline.Style.Add("font-size", "9pt");
                lnkActivateOnline.NavigateUrl = "DPLicenseRegister.aspx?pid=" + HttpUtility.UrlEncode(productLicensingInfo.ProductName);
                lnkActivateOnline.Text = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_activatelicenseauto").ToString();
                rightTable.Rows[1].Cells[0].Controls.Add(lnkActivateOnline);
            }

            ///////////////////////////////////////////////////////////
            // Process subproducts
            ///////////////////////////////////////////////////////////
            string[] subProducts = ClientLicensingTool.GetSubProductNames(productLicensingInfo.ProductName);
            // Installed sub-products are rendered as nested blocks through a recursive call with
            // isSubModule true, so sub-products of sub-products are handled the same way.
            ProductLicensingInfo subProductLicensingInfo = null;
            // Ensures the modules caption row is added once, before the first installed
            // sub-product, and not at all when none is installed.
            bool firstSubProduct = true;

            foreach (string subProduct in subProducts)
            {
                subProductLicensingInfo = ClientLicensingTool.GetProductLicensingInfo(subProduct);
                // Sub-products that are not installed add nothing, not even the modules caption.
                if (!subProductLicensingInfo.Installed)
                {
                    continue;
                }

                // Subproduct is installed. Display it.
                productTable.Rows[productTable.Rows.Count - 1].Cells[0].Style.Add("border-bottom", "none 0px black;");
                // Before this check, the bottom border of productTable's current last row is
                // cleared, so the appended rows join it without a line.
                if (firstSubProduct)
                {
                    HtmlTableCell cellModulesH = new HtmlTableCell();
                    cellModulesH.Align = "left";
                    cellModulesH.VAlign = "middle";
                    cellModulesH.Style.Add("text-align", "left");
                    cellModulesH.Style.Add("padding-left", "20px");
                    cellModulesH.Style.Add("padding-top", "3px");
                    cellModulesH.Style.Add("padding-bottom", "5px");
                    cellModulesH.Style.Add("background-image", "none");
                    cellModulesH.Style.Add("border-bottom", "none 0px black;");
                    cellModulesH.Attributes.Add("class", "ms-linksectionheader");
                    cellModulesH.InnerHtml = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_modules").ToString();

                    HtmlTableRow rowModulesH = new HtmlTableRow();
                    rowModulesH.Cells.Add(cellModulesH);
                    rowModulesH.Attributes.Add("class", "ms-alternating");
                    // The caption row uses the same ms-alternating class as the sub-product rows
                    // that follow it.
                    productTable.Rows.Add(rowModulesH);
                    firstSubProduct = false;
                }

                // The returned row has exactly one cell, productRow1Cell from the recursive call,
                // so Cells[0] below restyles that wrapper cell for nesting.
                HtmlTableRow subProductRow = this.GetOneProductRow(subProductLicensingInfo, true);
                subProductRow.Attributes.Add("class", "ms-alternating");
                subProductRow.Cells[0].Align = "left";
                subProductRow.Cells[0].VAlign = "middle";
                subProductRow.Cells[0].Style.Add("text-align", "left");
                subProductRow.Cells[0].Style.Add("padding-left", "20px");
                subProductRow.Cells[0].Style.Add("background-image", "none");
                subProductRow.Cells[0].Style.Add("border-top", "none 0px black;");
                subProductRow.Cells[0].Attributes.Add("class", "ms-linksectionheader");
                productTable.Rows.Add(subProductRow);
            }

            // The single wrapper cell for productTable. Top-level blocks get 40px bottom padding;
            // sub-product blocks get 10px plus 5px right padding.
            HtmlTableCell productRow1Cell = new HtmlTableCell();
            productRow1Cell.Align = "left";
            productRow1Cell.VAlign = "top";
            if (isSubModule)
            {
                productRow1Cell.Style.Add("padding-bottom", "10px");
            }
            else
            {
                productRow1Cell.Style.Add("padding-bottom", "40px");
            }

            productRow1Cell.Style.Add("padding-left", "10px");
            if (isSubModule)
            {
                productRow1Cell.Style.Add("padding-right", "5px");
            }

            productRow.Cells.Add(productRow1Cell);
            productRow1Cell.Controls.Add(productTable);
            
            // Returns a one-cell row. GenerateProductTable adds it to tabProducts; for
            // sub-products, the parent call adds it to its own productTable.
            return productRow;
        }

        /// <summary>
        /// Uploads the license key.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        private void UploadLicenseKey(string productName)
        {
            // An empty product name does nothing, not even the CAL steps at the end.
            if (!string.IsNullOrEmpty(productName))
            {
                try
                {
                    string licenseKey = string.Empty;

                    // Records whether any registered upload box matched. The boxes were registered
                    // by GetOneProductRow during OnLoad of this same request.
                    bool uploadComponetFound = false;
                    for (int i = 0; i < this._fileUploads.Count; i++)
                    {
                        // The expected ID is rebuilt from the product name exactly as
                        // GetOneProductRow builds it, so the two must stay in step.
                        if ((this._fileUploads[i] as FileUpload).ID == string.Format("fuLicenseKey_{0}", GetProductDisplayName(productName).Replace(" ", string.Empty)))
                        {
                            uploadComponetFound = true;
                            // With no file chosen, the loop ends with licenseKey empty, which
                            // later reports the empty-license error.
                            if (!(this._fileUploads[i] as FileUpload).HasFile)
                            {
                                break;
                            }
                            else
                            {
                                string fileName = (this._fileUploads[i] as FileUpload).FileName;
                                // Only names ending with ".dpsec" are accepted. This EndsWith is
                                // case-sensitive, so "key.DPSEC" is refused.
                                if (fileName.EndsWith(".dpsec"))
                                {
                                    // The file bytes are decoded as UTF-16 little-endian
                                    // (Encoding.Unicode), and the whole text is taken as the key.
                                    string fileContent = System.Text.Encoding.Unicode.GetString((this._fileUploads[i] as FileUpload).FileBytes);
                                    licenseKey = fileContent;
                                    break;
                                }
                                else
                                {
                                    // A wrong extension returns at once, skipping the CAL steps at
                                    // the end of the method.
                                    this._lastError = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_errorwrongfile").ToString();
                                    return;
                                }
                            }
                        }
                    }

                    // No box with the expected ID was registered, e.g. when the name maps to a
                    // different display name. The method returns before the CAL steps.
                    if (!uploadComponetFound)
                    {
                        this._lastError = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_errorfileupload").ToString();
                        return;
                    }

                    // An empty decoded file is treated like a missing file.
                    if (!string.IsNullOrEmpty(licenseKey))
                    {
                        ProductLicensingInfo productLicensingInfo = ClientLicensingTool.GetProductLicensingInfo(productName);
                        // A false result from SetLicenseKey is reported as a wrong-license error.
                        bool success = productLicensingInfo.SetLicenseKey(licenseKey, true);

                        if (!success)
                        {
                            this._lastError = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_errorwronglicense").ToString();
                        }
                    }
                    else
                    {
                        this._lastError = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_erroremptylicense").ToString();
                    }
                }
                catch (ClientLicensingException cle)
                {
                    // Licensing exceptions map to a localized message by error code; other
                    // exceptions become the generic upload error. Both continue to the CAL steps
                    // below.
                    this._lastError = this.GetErrorMessage(cle.ErrorCode);
                }
                catch (Exception)
                {
                    this._lastError = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_errorfileupload").ToString();
                }

                // Proceed CAL management
                ProductLicensingInfo pli = ClientLicensingTool.GetProductLicensingInfo(productName);
                // Reached after success and after the errors caught above, but not after the early
                // returns. The product info is fetched anew, and its CAL management is updated.
                // Exceptions here propagate to LinkButton_Click.
                pli.GetCalManagement().UpdateCalManagementAfterLicenseChange();

                // verify userlist is correct
                LicenseJobTimerControler.Block();
                // Verification runs between LicenseJobTimerControler.Block and Unblock. Any
                // exception from it is ignored, so Unblock is always reached once Block has
                // returned.
                try
                {
                    pli.GetCalManagement().VerifyUserListIsCorrect();
                }
                catch (Exception)
                {
                }

                LicenseJobTimerControler.Unblock();
            }
        }

        /// <summary>
        /// Changes the buy ID.
        /// </summary>
        /// <param name="productName">Name of the product.</param>
        private void ChangeBuyID(string productName)
        {
            // An empty product name does nothing.
            if (!string.IsNullOrEmpty(productName))
            {
                try
                {
                    // Stays empty if no registered text box matches, as when the product had no
                    // product key available. int.TryParse then fails and the invalid buy-ID error
                    // is set.
                    string strBuyID = string.Empty;
                    
                    for (int i = 0; i < this._textBoxes.Count; i++)
                    {
                        // The same ID rule as in GetOneProductRow: "txtBuyID_" plus the display
                        // name without spaces.
                        if ((this._textBoxes[i] as TextBox).ID == string.Format("txtBuyID_{0}", GetProductDisplayName(productName).Replace(" ", string.Empty)))
                        {
                            strBuyID = (this._textBoxes[i] as TextBox).Text;
                            break;
                        }
                    }

                    int buyIDValue = 0;
                    // Parsing uses the default integer style, which allows a leading sign and
                    // surrounding spaces. Example: "123456" is stored, while "12a" or an empty box
                    // sets the not-valid message.
                    bool convertValid = int.TryParse(strBuyID, out buyIDValue);
                    if (convertValid)
                    {
                        ProductLicensingInfo productLicensingInfo = ClientLicensingTool.GetProductLicensingInfo(productName);
                        // SetBuyID receives the parsed integer. The page itself sets no range
                        // beyond the six-character box.
                        productLicensingInfo.SetBuyID(buyIDValue);
                    }
                    else
                    {
                        this._lastError = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_notvalidbuyid").ToString();
                    }
                }
                catch (ClientLicensingException cle)
                {
                    // Licensing exceptions map to a localized message by error code.
                    this._lastError = this.GetErrorMessage(cle.ErrorCode);
                }
                catch (Exception)
                {
                    // Any other exception is reported with the generic buy-ID update error.
                    this._lastError = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "dplicenesemanagement_errorupdateorderid").ToString();
                }
            }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <param name="errorCode">The error code.</param>
        /// <returns></returns>
        private string GetErrorMessage(int errorCode)
        {
            // If any lookup or formatting below throws, the empty string is returned. Callers then
            // store an empty _lastError, which shows no message.
            string errorMessage = string.Empty;

            try
            {
                // Example: error code 12 gives the key "licensingerror_12" and the message "<text>
                // <code label>: 12", with three spaces before the label.
                string errorMessageKey = string.Format("licensingerror_{0}", errorCode.ToString());
                string errorMessageCode = HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", "licensingerror_errorcode").ToString();
                errorMessage = string.Format("{0}   {1}: {2}",
                    HttpContext.GetGlobalResourceObject("Sysabex.Utilities.Licensing.LicenseManagement", errorMessageKey).ToString(), errorMessageCode, errorCode.ToString());
            }
            catch
            {
            }

            return errorMessage;
        }
    }
}
