/*
 * Emails a plain-text message to each site administrator of the first site collection of the
 * central administration web application, sending through the farm's configured outbound SMTP
 * server. The recipients are gathered first, while the site and web are open. One message object
 * is then reused, with sender and recipient both set to each administrator's own address. Any
 * exception is swallowed, so callers get no signal whether anything was sent.
 */
using System;
using System.Net.Mail;
using System.Collections.Generic;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;

namespace Sysabex.Utilities.Licensing.ClientLicensing.AdditionalTerms
{
    internal class AdminMailer
    {
        // methods
        private AdminMailer()
        {
        }
        public static void SendToAdministrator(string subject, string body)
        {
            try
            {
                SPAdministrationWebApplication local = SPAdministrationWebApplication.Local;
                List<SPUser> list = new List<SPUser>();
                using (var site = local.Sites[0])
                using (var web = site.OpenWeb())
                foreach (SPUser user in web.SiteAdministrators)
                {
                    list.Add(user);
                }

                // With no outbound mail server configured there is nowhere to send, so the method
                // returns before building the client.
                if (((local.OutboundMailServiceInstance == null) || (local.OutboundMailServiceInstance.Server == null)) || string.IsNullOrEmpty(local.OutboundMailServiceInstance.Server.Address.Trim()))
                {
                    return;
                }
                SmtpClient client = new SmtpClient
                {
                    Host = local.OutboundMailServiceInstance.Server.Address
                };
                MailMessage message = new MailMessage
                {
                    Priority = MailPriority.Normal,
                    Subject = subject,
                    IsBodyHtml = false,
                    Body = body
                };
                foreach (SPUser user in list)
                {
                    if (string.IsNullOrEmpty(user.Email))
                    {
                        continue;
                    }
                    message.From = new MailAddress(user.Email);
                    // The message object is reused, so the previous recipient must be cleared or
                    // each send would also go to every earlier administrator.
                    message.To.Clear();
                    message.To.Add(new MailAddress(user.Email));
                    client.Send(message);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
