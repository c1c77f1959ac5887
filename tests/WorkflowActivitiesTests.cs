/*
 * Runs workflows inside the test process against a farm file chosen through SP_FARM. A test picks
 * either the sample farm or UseFarmWithWorkflow's copy with an extra Test association. It then
 * licenses the association's base id through WBLicense, starts it with Start, and reads results
 * through the farm and Variable. Markup builds a one-state workflow whose fields are the given
 * names, so single activities can be tried out. Because the farm is process state, every test
 * selects its farm before starting a workflow.
 */
using System;
using System.Linq;
using System.Text;
using System.Workflow.ComponentModel;
using System.Workflow.Runtime;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Workflow;
using Sysabex.WorkBox.Common;
using Xunit;

namespace Sysabex.Tests
{
    public class WorkflowActivitiesTests
    {
        /// <summary>
        /// Ids of the sample farm's site, its root web and the Invoices list; Markup writes them
        /// into the workflow's attributes.
        /// </summary>
        internal static readonly Guid Site = new Guid("4d9e2a7c-1f35-4b80-a6c2-9e0d3b7f5a18");
        internal static readonly Guid Web = new Guid("0b6f3d9e-8a24-4c71-b5e0-3f9a2c6d8e14");
        internal static readonly Guid Invoices = new Guid("b2a7d9c4-6e31-4f08-9c5a-8d1e3f7b0a26");
        /// <summary>
        /// Base id of the Invoice approval association, which the tests license so that it may run.
        /// </summary>
        private static readonly Guid ApprovalBase = new Guid("f3a8d2c1-9e6b-4f70-8a24-1b5c7e9d0f36");

        /// <summary>Starts the Invoices association as the host does; the instance it ran.</summary>
        internal static WorkflowInstance Start(string association, int itemId = 1)
        {
            SPList list = new SPSite(Site).RootWeb.Lists[Invoices];
            // Starts with empty association data, then returns the instance that
            // FarmFile.Workflows holds under the started workflow's id.
            SPWorkflow workflow = new SPSite(Site).WorkflowManager.StartWorkflow(list.GetItemById(itemId), list.WorkflowAssociations.First(a => a.Name == association), string.Empty);
            return FarmFile.Workflows[workflow.InstanceId];
        }

        /// <summary>
        /// Uses the sample farm with one more association on Invoices, "Test", running the given
        /// markup; its association is on the free list.
        /// </summary>
        internal static void UseFarmWithWorkflow(string markup)
        {
            // Each call writes a new folder holding the markup as test.xoml next to a new
            // farm.xml; the association's Markup attribute names test.xoml.
            string folder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "wf-" + Guid.NewGuid().ToString("N"));
            System.IO.Directory.CreateDirectory(folder);
            System.IO.File.WriteAllText(System.IO.Path.Combine(folder, "test.xoml"), markup);
            var farm = System.Xml.Linq.XDocument.Load(System.IO.Path.Combine(Stands.Root, "stubs", "farm.xml"));
            // A new base id on every call, licensed below through WBLicense.AddWorkflow so that
            // the Test association may run.
            var baseId = Guid.NewGuid();
            farm.Descendants("List").First(l => (string)l.Attribute("Title") == "Invoices").Add(new System.Xml.Linq.XElement("WorkflowAssociation",
                new System.Xml.Linq.XAttribute("Id", Guid.NewGuid()), new System.Xml.Linq.XAttribute("BaseId", baseId), new System.Xml.Linq.XAttribute("Name", "Test"), new System.Xml.Linq.XAttribute("Markup", "test.xoml")));
            string path = System.IO.Path.Combine(folder, "farm.xml");
            farm.Save(path);
            Stands.UseFarm(path);
            WBLicense.AddWorkflow(Site, Web, Invoices, baseId);
        }

        /// <summary>A root workflow, its variables and one state holding the given activities.</summary>
        internal static string Markup(string variables, string activities)
        {
            // The root is named W, so activity bindings read {ActivityBind W,Path=...}. The single
            // state, Only, runs the given activities in its initialization.
            return "<wb:WBStateMachineWorkflowActivityWithData x:Name=\"W\" SiteId=\"" + Site + "\" WebId=\"" + Web + "\" ListId=\"" + Invoices + "\""
                + " xmlns=\"http://schemas.microsoft.com/winfx/2006/xaml/workflow\" xmlns:x=\"http://schemas.microsoft.com/winfx/2006/xaml\""
                + " xmlns:wb=\"clr-namespace:Sysabex.WorkBox.Activities;Assembly=Sysabex.WorkBox.Activities\" xmlns:wa=\"clr-namespace:Microsoft.SharePoint.WorkflowActions;Assembly=Microsoft.SharePoint\">"
                + "<wb:WBStateMachineWorkflowActivityWithData.WorkflowFields>"
                + string.Concat(variables.Split(',').Select(v => "<wa:WorkflowDataField Name=\"" + v + "\" Type=\"System.Object\" />"))
                + "</wb:WBStateMachineWorkflowActivityWithData.WorkflowFields><StateActivity x:Name=\"Only\"><StateInitializationActivity x:Name=\"Init\">"
                + activities + "</StateInitializationActivity></StateActivity></wb:WBStateMachineWorkflowActivityWithData>";
        }

        internal static object Variable(WorkflowInstance instance, string name)
        {
            // Resolves the named member on the root activity through a runtime binding.
            return new ActivityBind(instance.Root.Name, name).GetRuntimeValue(instance.Root);
        }

        [Fact]
        public void RootWorkflow_RunsOnlyWhenItsAssociationIsOnTheFreeList()
        {
            Stands.UseSampleFarm();
            WorkflowInstance refused = Start("Invoice approval");
            // Without the license, the instance is terminated with this message and has no State
            // value.
            Assert.Equal(WorkflowStatus.Terminated, refused.Status);
            Assert.Equal("You are not allowed to run this workflow. Check license.", refused.Error.Message);
            Assert.Null(Variable(refused, "State"));

            Assert.True(WBLicense.AddWorkflow(Site, Web, Invoices, ApprovalBase));
            WorkflowInstance ran = Start("Invoice approval");
            Assert.Equal(WorkflowStatus.Completed, ran.Status);
            Assert.Equal("Done", ((System.Workflow.Activities.StateMachineWorkflowActivity)ran.Root).CurrentStateName);
            // The item's last workflow entry marks completion with its Completed attribute set to
            // 'true'.
            Assert.Equal("true", new SPSite(Site).RootWeb.Lists[Invoices].GetItemById(1).Workflows.Last().Element.Attribute("Completed").Value);
        }

        [Fact]
        public void InternalActivities_BindStateUserDataLookupMergeShowStateAndBranch()
        {
            Stands.UseSampleFarm();
            WBLicense.AddWorkflow(Site, Web, Invoices, ApprovalBase);
            WorkflowInstance ran = Start("Invoice approval");
            Assert.Equal(WorkflowStatus.Completed, ran.Status);
            // Values set by the Invoice approval markup; for example, Summary joins Action, UserId
            // and Comment as 'Accept by user 7: Looks fine'.
            Assert.Equal("Approval", Variable(ran, "State"));
            Assert.Equal("Accept", Variable(ran, "Action"));
            Assert.Equal("Looks fine", Variable(ran, "Comment"));
            Assert.Equal(100.5, Variable(ran, "Limit"));
            Assert.Equal(7, Variable(ran, "UserId"));
            Assert.Equal(120.5, Variable(ran, "Amount"));
            Assert.Equal(120.5, Variable(ran, "AmountCopy"));
            Assert.Equal("Accept by user 7: Looks fine", Variable(ran, "Summary"));
            Assert.Equal("escalate", Variable(ran, "Decision"));

            SPWeb web = new SPSite(Site).RootWeb;
            // The data file under WorkBoxWorkflows is named by the instance id. Encoding its
            // decoded text must give back the same text, which holds only if the file is stored
            // fully encoded.
            string saved = Encoding.UTF8.GetString(web.Folders["WorkBoxWorkflows"].Files[ran.InstanceId.ToString()].OpenBinary());
            Assert.Equal(WorkBoxXMLParser.WBHtmlEncode(WorkBoxXMLParser.WBHtmlDecode(saved)), saved);
            SPListItem item = web.Lists[Invoices].GetItemById(1);
            Assert.Equal("Approval", item["Invoice approval - state"]);
            // The state field is added hidden from the edit form.
            Assert.False(web.Lists[Invoices].Fields.GetFieldByInternalName("InvoiceApprovalState").ShowInEditForm);
        }
    

        [Fact]
        public void DataFile_IsSavedThenDeleted()
        {
            UseFarmWithWorkflow(Markup("Unused", "<wb:WBSaveDataToFile x:Name=\"Save\" ContextData=\"state-one\" /><wb:WBDeleteDataFile x:Name=\"Delete\" />"));
            WorkflowInstance ran = Start("Test");
            Assert.Equal(WorkflowStatus.Completed, ran.Status);
            // A save followed by a delete leaves no file named by the instance id.
            Assert.DoesNotContain(ran.InstanceId.ToString(), new SPSite(Site).RootWeb.Folders["WorkBoxWorkflows"].Files.Select(f => f.Name));

            UseFarmWithWorkflow(Markup("Unused", "<wb:WBSaveDataToFile x:Name=\"Save\" ContextData=\"state-one\" /><wb:WBSaveDataToFile x:Name=\"Again\" ContextData=\"state-two\" />"));
            ran = Start("Test");
            // A second save overwrites the first, so the file holds only state-two.
            Assert.Equal("state-two", Encoding.UTF8.GetString(new SPSite(Site).RootWeb.Folders["WorkBoxWorkflows"].Files[ran.InstanceId.ToString()].OpenBinary()));
        }

        [Fact]
        public void LookupCopyField_EncodesTheCopiedString()
        {
            UseFarmWithWorkflow(Markup("Enc", "<wb:WBLookupCopyFieldActivity x:Name=\"Copy\" FieldFrom=\"x=1, y/2\" FieldTo=\"{ActivityBind W,Path=Enc}\" WBEncode=\"True\" />"));
            // With WBEncode set, '=', ',' and '/' are replaced by the &amp;-escaped names shown,
            // and the space is kept.
            Assert.Equal("x&amp;rownosc;1&amp;przecinek; y&amp;slasz;2", Variable(Start("Test"), "Enc"));
        }

        [Fact]
        public void IfElse_InvertsWithoutBehaviourAndTakesNoBranchOnErrors()
        {
            Func<string, string> branches = condition => "<IfElseActivity x:Name=\"If\"><IfElseBranchActivity x:Name=\"Yes\"><IfElseBranchActivity.Condition>" + condition
                + "</IfElseBranchActivity.Condition><wb:WBSetWorkflowVariableValueActivity x:Name=\"SetYes\" Variable=\"{ActivityBind W,Path=Taken}\" Value=\"yes\" /></IfElseBranchActivity>"
                + "<IfElseBranchActivity x:Name=\"No\"><wb:WBSetWorkflowVariableValueActivity x:Name=\"SetNo\" Variable=\"{ActivityBind W,Path=Taken}\" Value=\"no\" /></IfElseBranchActivity></IfElseActivity>";
            // Taking the shared sink clears it, so the single message checked below comes from
            // this test's runs.
            SmtpSink smtp = SmtpSink.ForWorkBoxLoggers;
            {
                // ConditionBehaviour True with a true condition takes the Yes branch.
                UseFarmWithWorkflow(Markup("Taken", branches("<wb:WBIfElseCondition ConditionValue=\"('a'='a') &amp;and; (2&gt;1)\" ConditionBehaviour=\"True\" />")));
                Assert.Equal("yes", Variable(Start("Test"), "Taken"));
                // Without ConditionBehaviour the result is inverted, so a true condition takes the
                // No branch.
                UseFarmWithWorkflow(Markup("Taken", branches("<wb:WBIfElseCondition ConditionValue=\"('a'='a')\" />")));
                Assert.Equal("no", Variable(Start("Test"), "Taken"));
                // The malformed '(1=)' counts as one error and is mailed. The or with (2>1) still
                // leads to the Yes branch.
                UseFarmWithWorkflow(Markup("Taken", branches("<wb:WBIfElseCondition ConditionValue=\"(1=) &amp;or; (2&gt;1)\" ConditionBehaviour=\"True\" />")));
                Assert.Equal("yes", Variable(Start("Test"), "Taken"));
                // Single fails unless exactly one message arrived, and Decoded makes a Base64 body
                // readable.
                Assert.Contains("If/Else Activity: Number of errors: 1.", SmtpSink.Decoded(smtp.Messages.Single()));
            }
        }
    }
}
