/*
 * Sends workflow e-mail with attachments fetched from FTP URLs, HTTP URLs or local file paths. It
 * also defines a state machine workflow that carries typed data fields and a license gate. The
 * mail activity reads its sender, recipients, subject, body and a delimited attachment list from
 * workflow properties, builds one MailMessage, and sends it through the SmtpClient returned by its
 * overridable Server property; it then writes back which attachments were attached and which
 * failed. A subclass overrides Server and Priority so the SMTP host, port, delivery method, SSL,
 * timeout and credentials come from its own properties instead of the SharePoint web application.
 * A CodeDom serializer maps the state machine's WorkflowFields collection to public fields of the
 * generated type and back, and the state machine's Execute runs license checks before handing
 * control to the base workflow.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.ComponentModel.Design.Serialization;
using System.Collections;
using System.Linq;
using System.Security.Permissions;
using System.Workflow.Activities;
using System.Workflow.ComponentModel;
using System.Workflow.ComponentModel.Design;
using System.Workflow.ComponentModel.Compiler;
using System.Workflow.ComponentModel.Serialization;
using System.CodeDom;

using Strings = System.Collections.Specialized.StringCollection;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Sysabex.WorkBox.Common;

namespace Sysabex.WorkBox.Activities
{
    #region SendMailWithAttachmentsActivity
    /// <summary>
    /// Workflow activity that assembles and sends a single mail message. Every input and output is
    /// a dependency property so it can be bound in the designer, and the work happens in
    /// ExecuteBody under elevated privileges.
    /// </summary>
    [WBSharePointLogger( WBLogSource.ShareLogger, WBLogLevel.TraceUnhandledException, "w3wp.exe" )]
    [WBMailLogger( "workflow.errors@mailer.example", WBLogSource.ShareLogger, WBLogLevel.FatalUnhandledException )]
    [DisplayName( "Send Mail With Attachments" )]
    public class WBSendMailWithAttachmentsActivity : WBActivityBase
    {
        #region Properties
        /// <summary>
        /// Backing stores for the activity's bindable properties. The getters below cast the stored
        /// value directly, so each property must hold the type it was registered with.
        /// </summary>
        public static DependencyProperty SenderProperty = DependencyProperty.Register( "Sender", typeof( string ), typeof( WBSendMailWithAttachmentsActivity ) );
        public static DependencyProperty RecipientsProperty = DependencyProperty.Register( "Recipients", typeof( string ), typeof( WBSendMailWithAttachmentsActivity ) );
        public static DependencyProperty SubjectProperty = DependencyProperty.Register( "Subject", typeof( string ), typeof( WBSendMailWithAttachmentsActivity ) );
        public static DependencyProperty BodyProperty = DependencyProperty.Register( "Body", typeof( string ), typeof( WBSendMailWithAttachmentsActivity ) );
        public static DependencyProperty AttachmentsProperty = DependencyProperty.Register( "Attachments", typeof( string ), typeof( WBSendMailWithAttachmentsActivity ) );
        public static DependencyProperty AttachmentSplitterProperty = DependencyProperty.Register( "AttachmentSplitter", typeof( string ), typeof( WBSendMailWithAttachmentsActivity ) );
        public static DependencyProperty RecipientSplitterProperty = DependencyProperty.Register( "RecipientSplitter", typeof( string ), typeof( WBSendMailWithAttachmentsActivity ) );
        public static DependencyProperty AttachmentsDoneProperty = DependencyProperty.Register( "AttachmentsDone", typeof( string ), typeof( WBSendMailWithAttachmentsActivity ) );
        public static DependencyProperty AttachmentsFailedProperty = DependencyProperty.Register( "AttachmentsFailed", typeof( string ), typeof( WBSendMailWithAttachmentsActivity ) );
        public static DependencyProperty HtmlBodyProperty = DependencyProperty.Register( "HtmlBody", typeof( bool ), typeof( WBSendMailWithAttachmentsActivity ) );

        /// <summary>
        /// Output set by ExecuteBody when at least one recipient parsed: the source strings of the
        /// attachments that were added, joined with AttachmentSplitter.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public string AttachmentsDone
        {
            get { return (string)GetValue( WBSendMailWithAttachmentsActivity.AttachmentsDoneProperty ); }
            set { SetValue( WBSendMailWithAttachmentsActivity.AttachmentsDoneProperty, value ); }
        }

        /// <summary>
        /// When true the body is sent as HTML; ExecuteBody copies it to MailMessage.IsBodyHtml.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public bool HtmlBody
        {
            get { return (bool)GetValue( WBSendMailWithAttachmentsActivity.HtmlBodyProperty ); }
            set { SetValue( WBSendMailWithAttachmentsActivity.HtmlBodyProperty, value ); }
        }

        /// <summary>
        /// Output counterpart of AttachmentsDone. It lists entries that were not recognised as an
        /// FTP URL, an HTTP URL or an existing file, or that threw while being read.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public string AttachmentsFailed
        {
            get { return (string)GetValue( WBSendMailWithAttachmentsActivity.AttachmentsFailedProperty ); }
            set { SetValue( WBSendMailWithAttachmentsActivity.AttachmentsFailedProperty, value ); }
        }
        #endregion

        #region CTOR
        /// <summary>
        /// Sets the default delimiters so that an instance nobody configures splits attachments on
        /// "*" and recipients on ";".
        /// </summary>
        public WBSendMailWithAttachmentsActivity()
            : base()
        {
            this.AttachmentSplitter = "*";
            this.RecipientSplitter = ";";
        }
        #endregion

        #region Activity Input Properties
        /// <summary>
        /// Delimiter between entries of Attachments. AttachmentListToString also uses it to join
        /// the Done and Failed outputs, so those outputs can be split with the same value.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public string AttachmentSplitter
        {
            get { return (string)GetValue( WBSendMailWithAttachmentsActivity.AttachmentSplitterProperty ); }
            set { SetValue( WBSendMailWithAttachmentsActivity.AttachmentSplitterProperty, value ); }
        }

        /// <summary>
        /// Delimiter for Recipients; empty pieces between consecutive delimiters are dropped before
        /// each piece is parsed.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public string RecipientSplitter
        {
            get { return (string)GetValue( WBSendMailWithAttachmentsActivity.RecipientSplitterProperty ); }
            set { SetValue( WBSendMailWithAttachmentsActivity.RecipientSplitterProperty, value ); }
        }

        /// <summary>
        /// A blank or unparsable sender makes ExecuteBody fall back to the web application's
        /// outbound sender address.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public string Sender
        {
            get { return (string)base.GetValue( WBSendMailWithAttachmentsActivity.SenderProperty ); }
            set { SetValue( WBSendMailWithAttachmentsActivity.SenderProperty, value ); }
        }

        /// <summary>
        /// Delimited list of addresses. Each piece may use parentheses in place of angle brackets,
        /// as handled by GetMailAddress, and a piece that fails to parse is skipped with a trace
        /// entry.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public string Recipients
        {
            get { return (string)GetValue( WBSendMailWithAttachmentsActivity.RecipientsProperty ); }
            set { SetValue( WBSendMailWithAttachmentsActivity.RecipientsProperty, value ); }
        }

        [ValidationOption( ValidationOption.Required )]
        public string Subject
        {
            get { return (string)GetValue( WBSendMailWithAttachmentsActivity.SubjectProperty ); }
            set { SetValue( WBSendMailWithAttachmentsActivity.SubjectProperty, value ); }
        }

        [ValidationOption( ValidationOption.Required )]
        public string Body
        {
            get { return (string)GetValue( WBSendMailWithAttachmentsActivity.BodyProperty ); }
            set { SetValue( WBSendMailWithAttachmentsActivity.BodyProperty, value ); }
        }

        [ValidationOption( ValidationOption.Required )]
        public string Attachments
        {
            get { return (string)GetValue( WBSendMailWithAttachmentsActivity.AttachmentsProperty ); }
            set { SetValue( WBSendMailWithAttachmentsActivity.AttachmentsProperty, value ); }
        }
        #endregion

        #region Mail usage
        /// <summary>
        /// Builds a new SmtpClient on every read, using the outbound mail server configured for the
        /// web application of the current site, port 25 and network delivery. Subclasses override
        /// it to supply their own server.
        /// </summary>
        protected virtual System.Net.Mail.SmtpClient Server
        {
            get
            {
                WBLogger.TraceInfo( this, "Connecting to site and acquireing smtp configuration." );
                SPSite _site = __Context.Site;
                SPWebApplication _webApp = _site.WebApplication;
                string _serverName = _webApp.OutboundMailServiceInstance.Server.Address;

                return new System.Net.Mail.SmtpClient()
                {
                    Host = _serverName,
                    Port = 25,
                    DeliveryMethod = System.Net.Mail.SmtpDeliveryMethod.Network,
                };
            }
        }

        /// <summary>
        /// The base activity always reports normal priority and ignores assignments.
        /// WBCustomSendMailActivity overrides both accessors to keep a configurable value.
        /// </summary>
        public virtual System.Net.Mail.MailPriority Priority
        {
            get { return System.Net.Mail.MailPriority.Normal; }
            set { }
        }

        /// <summary>
        /// Lets addresses use parentheses where MailAddress expects angle brackets, so "Name
        /// (address)" becomes "Name &lt;address&gt;" before parsing. An address MailAddress cannot
        /// parse throws, and the callers catch that to log the address and skip it.
        /// </summary>
        protected System.Net.Mail.MailAddress GetMailAddress( string address )
        {
            string _address = address.Replace( '(', '<' ).Replace( ')', '>' );

            return new System.Net.Mail.MailAddress( _address );
        }

        /// <summary>
        /// Joins the list with AttachmentSplitter, placing the delimiter only between items. With
        /// "*" the list a, b, c gives "a*b*c"; one item gives that item alone, and an empty list
        /// gives an empty string.
        /// </summary>
        protected string AttachmentListToString( List<string> l )
        {
            StringBuilder _attachmentsDone = new StringBuilder();
            int x = 0;
            foreach ( string _attachment in l )
            {
                // x counts the items already written, so no delimiter is placed before the first
                // one.
                if ( x > 0 )
                    _attachmentsDone.Append( AttachmentSplitter );

                _attachmentsDone.Append( _attachment );

                x++;
            }

            return _attachmentsDone.ToString();
        }

        /// <summary>
        /// Builds the message in this order: sender, priority, subject, body, recipients, then
        /// attachments, and sends it only when at least one recipient parsed. Everything runs in an
        /// elevated block wrapped by WBLogger.TryCatchMailException. The method returns Closed once
        /// that block returns, so the activity completes synchronously.
        /// </summary>
        protected override ActivityExecutionStatus ExecuteBody( ActivityExecutionContext context )
        {
            SPSecurity.RunWithElevatedPrivileges(
                new SPSecurity.CodeToRunElevated( delegate()
                    {
                        WBLogger.TryCatchMailException( this, delegate()
                        {
                            List<string> _attachmentsDone = new List<string>();
                            List<string> _attachmentsFailed = new List<string>();

                            WBLogger.TraceInfo( this, "Starting send mail activity." );

                            // The client is obtained once per execution, before the message is
                            // built, so the SMTP configuration is read a single time.
                            System.Net.Mail.SmtpClient _mailServer = this.Server;

                            WBLogger.TraceInfo( this, "Preparing message." );

                            System.Net.Mail.MailMessage _msg = new System.Net.Mail.MailMessage();
                            System.Net.Mail.MailAddress _sender = null;

                            // A sender that is null or only whitespace is not parsed at all, which
                            // leads to the fallback below.
                            if ( Sender != null && Sender.Trim().Length > 0 )
                            {
                                try
                                {
                                    _sender = this.GetMailAddress( Sender.Trim() );
                                }
                                catch
                                {
                                    // A malformed sender is only logged; _sender stays null, so
                                    // the web application's address is used instead.
                                    WBLogger.TraceInfo( this, "Incorrect sender mail format {0}.", Sender );
                                }
                            }

                            if ( _sender != null )
                                _msg.From = _sender;
                            else
                            {
                                // The fallback sender is the web application's outbound sender
                                // address. If that value cannot be parsed, the MailAddress
                                // constructor throws here, outside any local catch.
                                SPSite _site = __Context.Site;
                                SPWebApplication _webApp = _site.WebApplication;
                                System.Net.Mail.MailAddress _from = new System.Net.Mail.MailAddress( _webApp.OutboundMailSenderAddress );
                                _msg.From = _from;
                                WBLogger.TraceInfo( this, "Using Share Point Services OutboundMailSenderAddress as the sender address \"{0}\".", _webApp.OutboundMailSenderAddress );
                            }

                            // Read through the virtual property, so the subclass's configured
                            // priority is applied here.
                            _msg.Priority = Priority;

                            // Subject and Body are assigned only when non-empty; otherwise the
                            // MailMessage keeps its defaults and a trace entry records the gap.
                            if ( !String.IsNullOrEmpty( Subject ) )
                                _msg.Subject = Subject;
                            else
                                WBLogger.TraceInfo( this, "Sending mail with empty Subject." );

                            _msg.IsBodyHtml = HtmlBody;

                            if ( !String.IsNullOrEmpty( Body ) )
                                _msg.Body = Body;
                            else
                                WBLogger.TraceInfo( this, "Sending mail with empty Body." );


                            // RemoveEmptyEntries drops empty pieces, such as the one after a
                            // trailing delimiter. A piece made only of spaces survives the split,
                            // trims to empty and then fails to parse, so the catch below logs it
                            // like any other bad address.
                            string[] _recipients = Recipients.Split( new string[] { RecipientSplitter }, StringSplitOptions.RemoveEmptyEntries );
                            foreach ( string _recipient in _recipients )
                            {
                                try
                                {
                                    System.Net.Mail.MailAddress _to = this.GetMailAddress( _recipient.Trim() );
                                    _msg.To.Add( _to );
                                }
                                catch
                                {
                                    WBLogger.TraceInfo( this, "Incorrect recipient mail format {0}.", _recipient.Trim() );
                                }
                            }

                            // With no valid recipient nothing is sent, and AttachmentsDone and
                            // AttachmentsFailed keep their previous values.
                            if ( _msg.To.Count > 0 )
                            {
                                // x numbers the fallback names "undefined_N.dat" used for HTTP
                                // URLs that carry no file name.
                                int x = 0;

                                string[] _attachments = Attachments.Split( new string[] { AttachmentSplitter }, StringSplitOptions.RemoveEmptyEntries );

                                foreach ( string _attachment in _attachments )
                                {
                                    // Each attachment has its own try block, so one unreadable
                                    // source is recorded as failed without stopping the others or
                                    // the send.
                                    try
                                    {
                                        WBLogger.TraceInfo( this, "Preocessing attachment \"" + _attachment + "\"." );

                                        System.IO.Stream _atchmtStream = null;
                                        // Default name, kept only for HTTP URLs whose path ends in
                                        // "/"; every other handled branch replaces it.
                                        string _attachmentName = "undefined_" + x + ".dat";
                                        // _handled makes the three source checks mutually
                                        // exclusive, in the order FTP, HTTP, file. Its value then
                                        // decides between attaching the entry and reporting it as
                                        // failed.
                                        bool _handled = false;

                                        // FTP URLs are read through FtpWebRequest with its default
                                        // method, and the attachment is named after the text
                                        // following the last "/".
                                        if ( _attachment.ToLower().StartsWith( "ftp://" ) )
                                        {
                                            _handled = true;

                                            _attachmentName = _attachment.Substring( _attachment.LastIndexOf( "/" ) + 1 );
                                            System.Net.FtpWebRequest _ftpRq = (System.Net.FtpWebRequest)System.Net.WebRequest.Create( _attachment );
                                            _atchmtStream = _ftpRq.GetResponse().GetResponseStream();
                                        }

                                        if ( !_handled && _attachment.ToLower().StartsWith( "http://" ) )
                                        {
                                            _handled = true;

                                            // The query string is cut off before naming, so a URL
                                            // ending in /docs/report.pdf?v=2 yields report.pdf.
                                            // The request below still uses the full URL, query
                                            // included.
                                            string _tmp_att = _attachment;
                                            if ( _tmp_att.Contains( "?" ) )
                                                _tmp_att = _tmp_att.Substring( 0, _tmp_att.IndexOf( "?" ) );

                                            // A path ending in "/" has no file name, so the
                                            // default name stays and x advances for the next such
                                            // URL. The first of these is named undefined_0.dat and
                                            // the second undefined_1.dat.
                                            if ( _tmp_att.EndsWith( "/" ) )
                                            {
                                                x++;
                                            }
                                            else
                                                _attachmentName = _tmp_att.Substring( _tmp_att.LastIndexOf( "/" ) + 1 );

                                            System.Net.HttpWebRequest _httpRq = (System.Net.HttpWebRequest)System.Net.WebRequest.Create( _attachment );
                                            _atchmtStream = _httpRq.GetResponse().GetResponseStream();
                                        }

                                        // Any entry that is neither URL form is treated as a local
                                        // path and used only when the file exists. FileInfo.Name
                                        // supplies the name without its directory.
                                        if ( !_handled && System.IO.File.Exists( _attachment ) )
                                        {
                                            _handled = true;
                                            System.IO.FileInfo _atchFL = new System.IO.FileInfo( _attachment );
                                            _attachmentName = _atchFL.Name;
                                            _atchmtStream = _atchFL.OpenRead();
                                        }

                                        // Copies the source into a MemoryStream byte by byte and
                                        // then closes the source. This releases the network
                                        // response or file handle before sending and gives the
                                        // attachment its own seekable stream.
                                        if ( _handled )
                                        {
                                            System.IO.MemoryStream _msStream = new System.IO.MemoryStream();
                                            int _b = -1;
                                            while ( ( _b = _atchmtStream.ReadByte() ) != -1 )
                                            {
                                                _msStream.WriteByte( (byte)_b );
                                            }
                                            _atchmtStream.Close();

                                            // Rewinds the copy; without this the Attachment would
                                            // start reading at the end and send an empty file.
                                            _msStream.Seek( 0, System.IO.SeekOrigin.Begin );

                                            System.Net.Mail.Attachment _mailAtt = new System.Net.Mail.Attachment( _msStream, _attachmentName );
                                            _msg.Attachments.Add( _mailAtt );

                                            // The original entry text, not the derived name, is
                                            // recorded, so the output lists match the input
                                            // entries.
                                            _attachmentsDone.Add( _attachment );
                                        }
                                        else
                                        {
                                            // Unrecognised entries are reported as failed without
                                            // throwing.
                                            WBLogger.TraceInfo( this, "Attachment \"{0}\" not handled.", _attachment );
                                            _attachmentsFailed.Add( _attachment );
                                        }
                                    }
                                    catch ( Exception ex )
                                    {
                                        // Errors from the request, the response or the file read
                                        // land here, so a bad URL or a missing remote file only
                                        // moves that entry to the failed list.
                                        WBLogger.TraceInfo( this, "Failed to process attachment \"{0}\", error message \"{1}\".", _attachment, ex.Message );
                                        _attachmentsFailed.Add( _attachment );
                                    }
                                }

                                // The outputs are written before Send, so they reflect attachment
                                // processing even if the send then throws.
                                this.AttachmentsDone = this.AttachmentListToString( _attachmentsDone );
                                this.AttachmentsFailed = this.AttachmentListToString( _attachmentsFailed );

                                WBLogger.TraceInfo( this, "Sending message." );

                                _mailServer.Send( _msg );

                                WBLogger.TraceInfo( this, "Message sent successfully." );
                            }
                            else
                                WBLogger.TraceInfo( this, "Recipients count 0. Message sending aborted." );
                        } );
                    } ) );

            return ActivityExecutionStatus.Closed;
        }
        #endregion

    }
    #endregion

    #region CustomSendMailActivity
    /// <summary>
    /// Variant of the mail activity whose SMTP client and priority come entirely from its own
    /// properties instead of SharePoint's outbound mail settings; recipient and attachment handling
    /// is inherited unchanged.
    /// </summary>
    [WBSharePointLogger( WBLogSource.ShareLogger, WBLogLevel.TraceUnhandledException, "w3wp.exe" )]
    [WBMailLogger( "workflow.errors@mailer.example", WBLogSource.ShareLogger, WBLogLevel.FatalUnhandledException )]
    [DisplayName( "Custom Send Mail With Attachments" )]
    public sealed class WBCustomSendMailActivity : WBSendMailWithAttachmentsActivity
    {
        #region Properties
        /// <summary>
        /// Delivery method and priority are stored as int and converted back in their getters. An
        /// unset value therefore reads as 0, and undefined numbers can be mapped to defaults.
        /// </summary>
        public static DependencyProperty SmtpServerAddressProperty = DependencyProperty.Register( "SmtpServerAddress", typeof( string ), typeof( WBCustomSendMailActivity ) );
        public static DependencyProperty SmtpServerPortProperty = DependencyProperty.Register( "SmtpServerPort", typeof( int ), typeof( WBCustomSendMailActivity ) );
        public static DependencyProperty SmtpDeliveryMethodProperty = DependencyProperty.Register( "SmtpDeliveryMethod", typeof( int ), typeof( WBCustomSendMailActivity ) );
        public static DependencyProperty PriorityProperty = DependencyProperty.Register( "Priority", typeof( int ), typeof( WBCustomSendMailActivity ) );
        public static DependencyProperty UseSslProperty = DependencyProperty.Register( "UseSsl", typeof( bool ), typeof( WBCustomSendMailActivity ) );
        public static DependencyProperty PickupDirectoryLocationProperty = DependencyProperty.Register( "PickupDirectoryLocation", typeof( string ), typeof( WBCustomSendMailActivity ) );
        public static DependencyProperty TimeoutProperty = DependencyProperty.Register( "Timeout", typeof( int ), typeof( WBCustomSendMailActivity ) );
        public static DependencyProperty UseDefaultCredentialsProperty = DependencyProperty.Register( "UseDefaultCredentials", typeof( bool ), typeof( WBCustomSendMailActivity ) );
        public static DependencyProperty UserProperty = DependencyProperty.Register( "User", typeof( string ), typeof( WBCustomSendMailActivity ) );
        public static DependencyProperty PasswordProperty = DependencyProperty.Register( "Password", typeof( string ), typeof( WBCustomSendMailActivity ) );
        #endregion


        public WBCustomSendMailActivity()
            :base()
        { }

        [ValidationOption( ValidationOption.Required )]
        public string SmtpServerAddress
        {
            get { return (string)GetValue( WBCustomSendMailActivity.SmtpServerAddressProperty ); }
            set { SetValue( WBCustomSendMailActivity.SmtpServerAddressProperty, value ); }
        }

        /// <summary>
        /// A stored port of zero or less, including the unset value 0, reads as 25.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public int SmtpServerPort
        {
            get
            {
                int _val = (int)GetValue( WBCustomSendMailActivity.SmtpServerPortProperty );
                if ( _val > 0 ) return _val;
                else return 25;
            }
            set { SetValue( WBCustomSendMailActivity.SmtpServerPortProperty, value ); }
        }

        /// <summary>
        /// Returns the stored int as an enum member only when it matches a defined value; any other
        /// number, for example 9, yields Network. The unset value 0 is also Network.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public System.Net.Mail.SmtpDeliveryMethod SmtpDeliveryMethod
        {
            get
            {
                int _val = (int)GetValue( SmtpDeliveryMethodProperty );
                foreach ( System.Net.Mail.SmtpDeliveryMethod q in Enum.GetValues( typeof( System.Net.Mail.SmtpDeliveryMethod ) ) )
                {
                    if ( (int)_val == (int)q )
                        return (System.Net.Mail.SmtpDeliveryMethod)_val;
                }
                return System.Net.Mail.SmtpDeliveryMethod.Network;
            }
            set { SetValue( SmtpDeliveryMethodProperty, (int)value ); }
        }

        [ValidationOption( ValidationOption.Required )]
        public bool UseSsl
        {
            get { return (bool)GetValue( WBCustomSendMailActivity.UseSslProperty ); }
            set { SetValue( WBCustomSendMailActivity.UseSslProperty, value ); }
        }

        /// <summary>
        /// Copied to the client only when non-empty; it takes effect when SmtpDeliveryMethod
        /// selects a pickup directory.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public string PickupDirectoryLocation
        {
            get { return (string)GetValue( WBCustomSendMailActivity.PickupDirectoryLocationProperty ); }
            set { SetValue( WBCustomSendMailActivity.PickupDirectoryLocationProperty, value ); }
        }

        /// <summary>
        /// In milliseconds, as SmtpClient expects; values of zero or less leave the client's own
        /// default in place.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public int Timeout
        {
            get { return (int)GetValue( WBCustomSendMailActivity.TimeoutProperty ); }
            set { SetValue( WBCustomSendMailActivity.TimeoutProperty, value ); }
        }

        [ValidationOption( ValidationOption.Required )]
        public bool UseDefaultCredentials
        {
            get { return (bool)GetValue( WBCustomSendMailActivity.UseDefaultCredentialsProperty ); }
            set { SetValue( WBCustomSendMailActivity.UseDefaultCredentialsProperty, value ); }
        }

        /// <summary>
        /// User and Password are applied only together; if either is empty, no explicit credential
        /// is set.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public string User
        {
            get { return (string)GetValue( WBCustomSendMailActivity.UserProperty ); }
            set { SetValue( WBCustomSendMailActivity.UserProperty, value ); }
        }

        [ValidationOption( ValidationOption.Required )]
        public string Password
        {
            get { return (string)GetValue( WBCustomSendMailActivity.PasswordProperty ); }
            set { SetValue( WBCustomSendMailActivity.PasswordProperty, value ); }
        }

        /// <summary>
        /// Maps the stored int to a defined MailPriority value, and an undefined number falls back
        /// to base.Priority, which is Normal. Because Normal is 0, an unset priority also reads as
        /// Normal.
        /// </summary>
        [ValidationOption( ValidationOption.Required )]
        public override System.Net.Mail.MailPriority Priority
        {
            get
            {
                int _val = (int)GetValue( WBCustomSendMailActivity.PriorityProperty );
                foreach ( System.Net.Mail.MailPriority q in Enum.GetValues( typeof( System.Net.Mail.MailPriority ) ) )
                {
                    if ( (int)_val == (int)q )
                        return (System.Net.Mail.MailPriority)_val;
                }
                return base.Priority;
            }
            set { SetValue( WBCustomSendMailActivity.PriorityProperty, (int)value ); }
        }

        /// <summary>
        /// Creates a new client from this activity's properties on each read. Unlike the base
        /// version, it does not contact SharePoint.
        /// </summary>
        protected override System.Net.Mail.SmtpClient Server
        {
            get
            {
                System.Net.Mail.SmtpClient _client = new System.Net.Mail.SmtpClient();
                _client.Host = SmtpServerAddress;
                _client.Port = SmtpServerPort;
                _client.DeliveryMethod = SmtpDeliveryMethod;
                _client.EnableSsl = UseSsl;
                if ( !String.IsNullOrEmpty( PickupDirectoryLocation ) )
                    _client.PickupDirectoryLocation = PickupDirectoryLocation;
                if ( Timeout > 0 )
                    _client.Timeout = Timeout;
                // UseDefaultCredentials is set before Credentials, so when a user and password are
                // given, the explicit NetworkCredential is what the client ends up with.
                _client.UseDefaultCredentials = UseDefaultCredentials;
                if ( !String.IsNullOrEmpty( User ) && !String.IsNullOrEmpty( Password ) )
                    _client.Credentials = new System.Net.NetworkCredential( User, Password );

                return _client;
            }
        }
    }
    #endregion

    /// <summary>
    /// Designer serializer for WBStateMachineWorkflowActivityWithData. It writes each entry of
    /// WorkflowFields as a public field of the workflow's generated type and rebuilds the
    /// collection from those fields when the type is read back, so designer-defined data fields
    /// survive a save and reload.
    /// </summary>
    public class WBStateMachineWorkflowActivityWithDataCodeDomSerializer : ActivityTypeCodeDomSerializer
    {
        /// <summary>
        /// The base creates the object first, and objects of any other type are returned untouched.
        /// </summary>
        public override object Deserialize( IDesignerSerializationManager manager, CodeTypeDeclaration declaration )
        {
            object obj2 = base.Deserialize( manager, declaration );
            if ( !( obj2 is WBStateMachineWorkflowActivityWithData ) )
            {
                return obj2;
            }
            WBStateMachineWorkflowActivityWithData data = obj2 as WBStateMachineWorkflowActivityWithData;
            // Every field member becomes a WorkflowDataField named after the field, typed with the
            // field's BaseType string. Methods, properties and other members are ignored.
            foreach ( CodeTypeMember member in declaration.Members )
            {
                if ( member is CodeMemberField )
                {
                    CodeMemberField field = member as CodeMemberField;
                    Microsoft.SharePoint.WorkflowActions.WorkflowDataField item = new Microsoft.SharePoint.WorkflowActions.WorkflowDataField( field.Name, field.Type.BaseType );
                    data.WorkflowFields.Add( item );
                }
            }
            return data;
        }

        /// <summary>
        /// Reverse of Deserialize: after the base builds the type declaration, each workflow data
        /// field is appended as a public final field of its recorded type. Roots of other types
        /// pass through unchanged.
        /// </summary>
        public override CodeTypeDeclaration Serialize( IDesignerSerializationManager manager, object root, ICollection members )
        {
            CodeTypeDeclaration declaration = base.Serialize( manager, root, members );
            WBStateMachineWorkflowActivityWithData data = root as WBStateMachineWorkflowActivityWithData;
            if ( data != null )
            {
                foreach ( Microsoft.SharePoint.WorkflowActions.WorkflowDataField field in data.WorkflowFields )
                {
                    CodeMemberField field2 = new CodeMemberField( field.Type, field.Name );
                    field2.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                    declaration.Members.Add( field2 );
                }
            }
            return declaration;
        }
    }


    /// <summary>
    /// State machine workflow that carries a WorkflowFields collection through designer
    /// serialization. It also holds the site, web and list ids that its Execute uses for the
    /// license check.
    /// </summary>
    [DesignerSerializer( typeof( WBStateMachineWorkflowActivityWithDataCodeDomSerializer ), typeof( TypeCodeDomSerializer ) )]
    public class WBStateMachineWorkflowActivityWithData : StateMachineWorkflowActivity
    {
        /// <summary>
        /// Read-only, hidden from the property grid and serialized as content, so the designer
        /// saves the collection's items rather than replacing the collection.
        /// </summary>
        public static readonly DependencyProperty WorkflowFieldsProperty = DependencyProperty.Register( "WorkflowFields", typeof( Microsoft.SharePoint.WorkflowActions.WorkflowDataFieldsCollection ), typeof( WBStateMachineWorkflowActivityWithData ), new PropertyMetadata( DependencyPropertyOptions.ReadOnly | DependencyPropertyOptions.Metadata, new Attribute[] { new BrowsableAttribute( false ), new DesignerSerializationVisibilityAttribute( DesignerSerializationVisibility.Content ) } ) );

        /// <summary>
        /// The ids are stored as strings and parsed as GUIDs only when the license check needs
        /// them.
        /// </summary>
        public static DependencyProperty ListIdProperty = System.Workflow.ComponentModel.DependencyProperty.Register( "ListId", typeof( System.String ), typeof( WBStateMachineWorkflowActivityWithData ), new System.Workflow.ComponentModel.PropertyMetadata( null ) );
        public static DependencyProperty WebIdProperty = System.Workflow.ComponentModel.DependencyProperty.Register( "WebId", typeof( System.String ), typeof( WBStateMachineWorkflowActivityWithData ), new System.Workflow.ComponentModel.PropertyMetadata( null ) );
        public static DependencyProperty SiteIdProperty = System.Workflow.ComponentModel.DependencyProperty.Register( "SiteId", typeof( System.String ), typeof( WBStateMachineWorkflowActivityWithData ), new System.Workflow.ComponentModel.PropertyMetadata( null ) );

        /// <summary>
        /// There is no setter; the collection is created once in the constructor and only its
        /// contents change.
        /// </summary>
        [DesignerSerializationVisibility( DesignerSerializationVisibility.Content )]
        public Microsoft.SharePoint.WorkflowActions.WorkflowDataFieldsCollection WorkflowFields
        {
            get { return this.GetValue( WorkflowFieldsProperty ) as Microsoft.SharePoint.WorkflowActions.WorkflowDataFieldsCollection; }
        }

        [ValidationOption( ValidationOption.Optional )]
        public string ListId
        {
            get
            {
                return ( (string)( base.GetValue( ListIdProperty ) ) );
            }
            set
            {
                base.SetValue( ListIdProperty, value );
            }
        }

        [ValidationOption( ValidationOption.Optional )]
        public string WebId
        {
            get
            {
                return ( (string)( base.GetValue( WebIdProperty ) ) );
            }
            set
            {
                base.SetValue( WebIdProperty, value );
            }
        }

        [ValidationOption( ValidationOption.Optional )]
        public string SiteId
        {
            get
            {
                return ( (string)( base.GetValue( SiteIdProperty ) ) );
            }
            set
            {
                base.SetValue( SiteIdProperty, value );
            }
        }

        public WBStateMachineWorkflowActivityWithData()
            : base()
        {
            // SetReadOnlyPropertyValue is required because the property is registered read-only.
            // The collection is given this workflow as its owner.
            base.SetReadOnlyPropertyValue( WBStateMachineWorkflowActivityWithData.WorkflowFieldsProperty, new Microsoft.SharePoint.WorkflowActions.WorkflowDataFieldsCollection( this ) );
        }

        private static System.Type t = typeof( WBStateMachineWorkflowActivityWithData );

        /// <summary>
        /// When WBLicense.CheckLicense returns false, the workflow may run only if its association
        /// ids resolve to an existing site, web and list, and WBLicense.IsWorkflowRunnable accepts
        /// them together with the parent association's BaseId. Each of these failures throws
        /// WBLicenseException. When CheckLicense returns true, control goes straight to the base
        /// state machine.
        /// </summary>
        protected override ActivityExecutionStatus Execute( ActivityExecutionContext executionContext )
        {
            if ( !WBLicense.CheckLicense() )
            {
                Guid _siteId;
                Guid _webId;
                Guid _listId;
                SPSite _site;
                SPWeb _web;
                SPWorkflow _workflow;

                // A null or malformed id makes the Guid constructor throw, and that error is
                // reported as a license exception instead.
                try
                {
                    _siteId = new Guid( this.SiteId );
                    _webId = new Guid( this.WebId );
                    _listId = new Guid( this.ListId );
                }
                catch
                {
                    throw new WBLicense.WBLicenseException( "Association data guids (site,web,list) are not correct guids" );
                }

                // The web and list lookups throw when an id does not match, so _list is read only
                // to prove the list exists. Any failure in this block becomes a license exception.
                try
                {
                    _site = new SPSite( _siteId );
                    _web = _site.AllWebs[_webId];
                    SPList _list = _web.Lists[_listId];
                    _workflow = new SPWorkflow( _web, WorkflowInstanceId );
                }
                catch
                {
                    throw new WBLicense.WBLicenseException( "Association data does not fit existing data" );
                }

                if ( _workflow == null )
                {
                    throw new WBLicense.WBLicenseException( "Association data does not fit existing data" );
                }
                // The parent association's BaseId identifies the workflow template passed to the
                // runnable check.
                Guid _templateGAID = _workflow.ParentAssociation.BaseId;

                if ( !WBLicense.IsWorkflowRunnable( _siteId, _webId, _listId, _templateGAID ) )
                {
                    throw new WBLicense.WBLicenseException( "You are not allowed to run this workflow. Check license." );
                }
            }

            // Reached only when the license check passed or every association check succeeded.
            return base.Execute( executionContext );
        }
    }
}
