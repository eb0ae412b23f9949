/*
 * Runs each data-service job once against the in-memory app server: it sets up the host's settings
 * and session, then creates, saves, fills, downloads, zips and deletes workflow rows and files.
 * The session links the steps, because each later call reads back the business object collection
 * stored under the GUID of an earlier result. Files go to two places: uploads are written under
 * Utils.FileUploadPath, and the app server's files are written straight into its store folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Milerel.DataServices.Business.Generated.Base.ServiceOperations;
using Milerel.DataServices.Business.Generated.OBNORA.Entities;
using Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations;
using Milerel.DataServices.Common.Helpers;
using Milerel.DataServices.Common.MilerelAPIIntegration;
using Milerel.DataServices.EF.Model.OBNORA;
using Milerel.Persistence;
using TIMSS.API.Core;

namespace Example
{
    /// <summary>
    /// Does the data-services host's part: settings, signed-in user and session, then each job once.
    /// </summary>
    internal static class Program
    {
        private const string Model = "Milerel.DataServices.EF.Model.OBNORA";

        private static void Main()
        {
            // A new, uniquely named folder on each run, so files left by an earlier run never meet
            // this one.
            var folder = Directory.CreateTempSubdirectory("obnora-example").FullName;
            var store = Path.Combine(folder, "store");
            Utils.FileUploadPath = Path.Combine(folder, "upload");
            Utils.CurrentOrgIdOfAuthnUser = "OBNORA";
            Utils.CurrentOrgUnitIdOfAuthnUser = "OBNORA";
            // Start clears every row before loading customers.json, and it sets the file store
            // that FileOperation paths are built on, so it must run before any job.
            TIMSS.Global.App.Start(Path.Combine(AppContext.BaseDirectory, "customers.json"), store);
            var session = new SessionStateProvider();
            Console.WriteLine("Working folder: " + folder);

            var created = new CreateBusinessEntity().CreateNew(session, "WebShoppingCartItemWorkflow", Model);
            Console.WriteLine("Created " + created.Entity.GetType().Name + " under " + created.EntityGUID);

            var attachment = Guid.NewGuid().ToString("N");
            // The attachment sits in its own folder under a random name; WorkflowData below names
            // it as that folder, an underscore, then the file name.
            Directory.CreateDirectory(Path.Combine(Utils.FileUploadPath, attachment));
            File.WriteAllText(Path.Combine(Utils.FileUploadPath, attachment, "form.txt"), "workflow form");
            var workflow = (WebShoppingCartItemWorkflow)created.Entity;
            workflow.WebShoppingCartItemId = 1001;
            workflow.WorkflowData = attachment + "_form.txt";
            // Get returns only values that the session's Save has committed, so this step needs
            // the collection to be committed under the create result's GUID.
            var saved = new SaveBusinessEntity().Save(session, workflow, (IBusinessObjectCollection)session.Get(created.EntityGUID), Model, "example");
            Console.WriteLine("Saved workflow 1001, attachment " + ((WebShoppingCartItemWorkflow)saved.Entity).WorkflowData);

            // Filter values are strings; the app server compares values as invariant-culture
            // strings, so the saved long 1001 matches "1001".
            var fillParams = new MilerelApiParams { EntityName = "WebShoppingCartItemWorkflow", Filter = { ["WebShoppingCartItemId"] = "1001" } };
            var filled = new WebShoppingCartItemWorkflowsEntityManager().GetData(fillParams, null, null);
            // Entities[0] throws if the filter matched no row.
            Console.WriteLine("Filled: " + filled.Entities.Count + " workflow(s), WorkflowData " + ((WebShoppingCartItemWorkflow)filled.Entities[0]).WorkflowData);
            // Passes the collection already held in the session instead of filling a new one, and
            // keeps its GUID.
            var converted = new WebShoppingCartItemWorkflowEntityManager().GetData(new MilerelApiParams { EntityName = "WebShoppingCartItemWorkflow" }, session.Get(saved.EntityGUID), saved.EntityGUID);
            Console.WriteLine("Converted from session under " + converted.EntityGUID + ": " + converted.Entities.Count + " workflow(s)");

            // The result is the path of a local copy, which is why it is read as a file.
            var workflowFile = new DownloadFile().Download("WorkflowData", "1001", null, Model);
            Console.WriteLine("Workflow data: " + File.ReadAllText(workflowFile));

            new UploadCusImageMobile().Upload("000002", 0, new MemoryStream(new byte[] { 137, 80, 78, 71 }), Model);
            // The key joins the customer number and the 0 given to Upload with a hyphen.
            var image = new DownloadFile().Download("CustomerImages", "000002-0", null, Model);
            Console.WriteLine("Customer 000002-0 image: " + File.ReadAllBytes(image).Length + " bytes at " + image);

            Directory.CreateDirectory(Path.Combine(store, "DCDFiles"));
            File.WriteAllText(Path.Combine(store, "DCDFiles", "badge.dcd"), "badge layout");
            var dcd = new DownloadFile().Download("DCDFiles", "badge.dcd", null, Model);
            Console.WriteLine("DCD file: " + File.ReadAllText(dcd));

            Directory.CreateDirectory(Path.Combine(store, "Files", "docs"));
            File.WriteAllText(Path.Combine(store, "Files", "docs", "a.txt"), "A");
            File.WriteAllText(Path.Combine(store, "Files", "docs", "b.txt"), "B");
            // Keys name files in the folder, and values name their zip entries, so the archive
            // lists first.txt and second.txt.
            var zip = new DownloadZippedFolder().Download("Files", "docs", new Dictionary<string, string> { ["a.txt"] = "first.txt", ["b.txt"] = "second.txt" });
            using (var archive = ZipFile.OpenRead(zip))
            {
                Console.WriteLine("Zipped folder: " + string.Join(", ", archive.Entries.Select(e => e.FullName)));
            }

            new DeleteBusinessEntity().Delete(session, saved.Entity, (IBusinessObjectCollection)session.Get(saved.EntityGUID), Model);
            // Refilling with the same filter shows whether the delete removed the app server's
            // row.
            filled = new WebShoppingCartItemWorkflowsEntityManager().GetData(fillParams, null, null);
            Console.WriteLine("After delete: " + filled.Entities.Count + " workflow(s)");
        }
    }
}
