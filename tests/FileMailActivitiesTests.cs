/*
 * Xunit tests that run one file or mail workflow activity at a time and check what it did:
 * messages caught by an SmtpSink, files copied into or deleted from temporary folders, and counts
 * read back from workflow variables with Variable. Run builds the workflow from markup with
 * helpers imported from WorkflowActivitiesTests, while Folder seeds fresh temporary folders. Each
 * test starts the servers it needs and stops them when done: an HttpListener for one attachment,
 * an SMTP sink, and a pyftpdlib process for FTP.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Workflow.Runtime;
using Xunit;
using static Sysabex.Tests.WorkflowActivitiesTests;

namespace Sysabex.Tests
{
    public class FileMailActivitiesTests
    {
        /// <summary>
        /// The variables string is a comma-separated list of workflow variable names that the
        /// markup binds to, such as "From,Count". The test fails unless the instance ends as
        /// Completed, so cases where an activity copies or deletes nothing must still let the whole
        /// workflow finish.
        /// </summary>
        private static WorkflowInstance Run(string variables, string activities)
        {
            SmtpSink forLoggers = SmtpSink.ForWorkBoxLoggers;
            UseFarmWithWorkflow(Markup(variables, activities));
            WorkflowInstance ran = Start("Test");
            Assert.Equal(WorkflowStatus.Completed, ran.Status);
            return ran;
        }

        /// <summary>
        /// The N-format Guid gives each call its own folder, so tests never see each other's files.
        /// Each file holds "content of " plus its name, for example "content of a.txt", which later
        /// assertions compare against.
        /// </summary>
        private static string Folder(params string[] files)
        {
            string folder = Path.Combine(Path.GetTempPath(), "files-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            foreach (string file in files)
            {
                File.WriteAllText(Path.Combine(folder, file), "content of " + file);
            }
            return folder;
        }

        [Fact]
        public void SendMail_SendsToTwoRecipientsWithALocalAndAnHttpAttachment()
        {
            string local = Path.Combine(Folder("report.txt"), "report.txt");
            int port = Stands.FreePort();
            var web = new HttpListener();
            web.Prefixes.Add("http://127.0.0.1:" + port + "/");
            web.Start();
            // The work item calls GetContext only once, so the listener answers a single request
            // with "served offer" whatever path is asked; offer.txt is the only HTTP attachment it
            // can serve.
            ThreadPool.QueueUserWorkItem(_ =>
            {
                HttpListenerContext context = web.GetContext();
                byte[] body = System.Text.Encoding.UTF8.GetBytes("served offer");
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            });
            // Port 25 is fixed because this activity names no server or port, unlike
            // WBCustomSendMailActivity below, which is given the sink's own port.
            using (var smtp = new SmtpSink(25))
            {
                var ran = Run("Done,Failed", "<wb:WBSendMailWithAttachmentsActivity x:Name=\"Mail\" Recipients=\"jan.kowalski@dp.test;anna.nowak@dp.test\" RecipientSplitter=\";\" Subject=\"Invoice INV-001\" Body=\"Please see the attachments.\""
                    + " Attachments=\"" + local + "*http://127.0.0.1:" + port + "/offer.txt\" AttachmentSplitter=\"*\" AttachmentsDone=\"{ActivityBind W,Path=Done}\" AttachmentsFailed=\"{ActivityBind W,Path=Failed}\" />");
                web.Close();
                string mail = smtp.Messages.Single();
                Assert.Contains("From: workbox@dp.test", mail);
                Assert.Contains("To: jan.kowalski@dp.test, anna.nowak@dp.test", mail);
                Assert.Contains("Subject: Invoice INV-001", mail);
                Assert.Contains("name=report.txt", mail);
                Assert.Contains("name=offer.txt", mail);
                // The Base64 of "served offer" in the message shows that the downloaded body, not
                // only its name, was attached.
                Assert.Contains(Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes("served offer")), mail);
            }
        }

        [Fact]
        public void CustomSendMail_UsesItsOwnServerAndPort()
        {
            using (var smtp = new SmtpSink())
            {
                Run("Unused", "<wb:WBCustomSendMailActivity x:Name=\"Mail\" SmtpServerAddress=\"127.0.0.1\" SmtpServerPort=\"" + smtp.Port + "\" Sender=\"robot@dp.test\" Recipients=\"ewa.lis@dp.test\" RecipientSplitter=\";\" Subject=\"Reminder\" Body=\"Due today\" Attachments=\"\" AttachmentSplitter=\"*\" />");
                string mail = smtp.Messages.Single();
                Assert.Contains("From: robot@dp.test", mail);
                Assert.Contains("To: ewa.lis@dp.test", mail);
            }
        }

        [Fact]
        public void CopyFiles_CopiesMatchingFilesWithinBounds_AndFollowsTheConflictOption()
        {
            // Only the target's a.txt exists beforehand, so it is the one file that hits the
            // conflict option, while c.doc is outside the *.txt pattern.
            string source = Folder("a.txt", "b.txt", "c.doc"), target = Folder("a.txt");
            Func<string, string, string> copy = (option, bounds) => "<wb:WBCopyFilesActivity x:Name=\"Copy\" Source=\"" + source + "\\*.txt\" Destination=\"" + target + "\\\" ConflictOption=\"" + option + "\" CopiedFileSplitter=\"*\" " + bounds
                + " CopiedFileSources=\"{ActivityBind W,Path=From}\" CopiedFileCount=\"{ActivityBind W,Path=Count}\" />";

            // With Skip, a.txt is left untouched and only b.txt is copied, so Count is 1.
            var ran = Run("From,Count", copy("Skip", ""));
            Assert.Equal(1, Variable(ran, "Count"));
            Assert.Equal("content of a.txt", File.ReadAllText(Path.Combine(target, "a.txt")));
            Assert.True(File.Exists(Path.Combine(target, "b.txt")));
            Assert.False(File.Exists(Path.Combine(target, "c.doc")));

            File.WriteAllText(Path.Combine(source, "a.txt"), "newer a");
            // With Override, both a.txt and b.txt are written over the existing copies, giving 2,
            // and a.txt takes the new content.
            ran = Run("From,Count", copy("Override", ""));
            Assert.Equal(2, Variable(ran, "Count"));
            Assert.Equal("newer a", File.ReadAllText(Path.Combine(target, "a.txt")));

            // Rename keeps the existing a.txt and writes the incoming one as "a 0.txt".
            ran = Run("From,Count", copy("Rename", ""));
            Assert.Equal("newer a", File.ReadAllText(Path.Combine(target, "a 0.txt")));

            // Both bounded runs copy nothing. All files were written after 2000-01-01, so that
            // upper time bound excludes them, and a BottomLength of 0.5 excludes them as well.
            ran = Run("From,Count", copy("Override", "UpperLastWriteTimeUtc=\"2000-01-01\""));
            Assert.Equal(0, Variable(ran, "Count"));
            ran = Run("From,Count", copy("Override", "BottomLength=\"0.5\""));
            Assert.Equal(0, Variable(ran, "Count"));

            // A source folder that does not exist gives Count 0 and still lets the workflow
            // complete.
            ran = Run("From,Count", "<wb:WBCopyFilesActivity x:Name=\"Copy\" Source=\"" + source + "-missing\\*.txt\" Destination=\"" + target + "\\\" ConflictOption=\"Override\" CopiedFileCount=\"{ActivityBind W,Path=Count}\" />");
            Assert.Equal(0, Variable(ran, "Count"));

            // A destination without a trailing backslash is taken as the target file name, so
            // b.txt lands as renamed.txt.
            ran = Run("From,Count", "<wb:WBCopyFilesActivity x:Name=\"Copy\" Source=\"" + source + "\\b.txt\" Destination=\"" + target + "\\renamed.txt\" ConflictOption=\"Override\" CopiedFileCount=\"{ActivityBind W,Path=Count}\" />");
            Assert.Equal(1, Variable(ran, "Count"));
            Assert.Equal("content of b.txt", File.ReadAllText(Path.Combine(target, "renamed.txt")));
        }

        [Fact]
        public void CopyFiles_StopsWhenTheShareLoginFails()
        {
            string source = Folder("a.txt"), target = Folder();
            string path = Environment.GetEnvironmentVariable("PATH");
            // This drops every PATH entry ending in stubs/path, which
            // ShareLogin_ConnectsWithNetUseAndDisconnects puts first. The login for SourceUser
            // then fails, and the activity must copy nothing. PATH is split on ':', the Unix
            // separator.
            Environment.SetEnvironmentVariable("PATH", string.Join(":", path.Split(':').Where(p => !p.EndsWith(Path.Combine("stubs", "path")))));
            try
            {
                var ran = Run("Count", "<wb:WBCopyFilesActivity x:Name=\"Copy\" Source=\"" + source + "\\*.txt\" SourceUser=\"dp\\files\" SourcePassword=\"secret\" Destination=\"" + target + "\\\" ConflictOption=\"Override\" CopiedFileCount=\"{ActivityBind W,Path=Count}\" />");
                Assert.Equal(0, Variable(ran, "Count"));
                Assert.Empty(Directory.GetFiles(target));
            }
            finally
            {
                // PATH is process-wide, so it is restored even when an assertion throws.
                Environment.SetEnvironmentVariable("PATH", path);
            }
        }

        [Fact]
        public void DeleteFiles_DeletesMatchingFilesLocallyAndOverFtp()
        {
            string local = Folder("a.log", "b.log", "keep.txt");
            var ran = Run("Deleted,Count", "<wb:WBDeleteFilesActivity x:Name=\"Delete\" Target=\"" + local + "\\*.log\" DeletedFileSplitter=\"*\" DeletedFiles=\"{ActivityBind W,Path=Deleted}\" DeletedFileCount=\"{ActivityBind W,Path=Count}\" />");
            Assert.Equal(2, Variable(ran, "Count"));
            Assert.Equal(new[] { "keep.txt" }, Directory.GetFiles(local).Select(Path.GetFileName));

            string served = Folder("old1.log", "old2.log", "new.txt");
            int port = Stands.FreePort();
            // -w gives the FTP user write rights, without which deletions would be refused. -d
            // serves the seeded folder, so deletions show up directly on disk.
            using (Process ftp = Process.Start(new ProcessStartInfo("/usr/bin/python3", "-m pyftpdlib -i 127.0.0.1 -p " + port + " -w -u mover -P secret -d " + served) { UseShellExecute = false, RedirectStandardError = true }))
            {
                try
                {
                    // The workflow starts only once the server accepts connections on the port.
                    Stands.WaitForPort(port);
                    ran = Run("Deleted,Count", "<wb:WBDeleteFilesActivity x:Name=\"Delete\" Target=\"ftp://127.0.0.1:" + port + "/old*.log\" TargetUser=\"mover\" TargetPassword=\"secret\" DeletedFileSplitter=\"*\" DeletedFileCount=\"{ActivityBind W,Path=Count}\" />");
                    Assert.Equal(2, Variable(ran, "Count"));
                    Assert.Equal(new[] { "new.txt" }, Directory.GetFiles(served).Select(Path.GetFileName));
                }
                finally
                {
                    // The server runs until killed, so it is stopped even when an assertion fails.
                    ftp.Kill();
                }
            }
        }
    }
}
