/*
 * Tests the generated entity managers and the create, save and delete operations, each against the
 * fresh folders, API data and session that HostTest sets up. Create puts a new API collection into
 * the session under a GUID and returns one entity from it. Save and Delete get that collection
 * back from the session by the GUID, so Create must come first. A manager's GetData fills entities
 * from the API by a filter, or, when given a held collection and its GUID, converts that
 * collection instead.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Linq;
using Milerel.DataServices.Business.Generated.OBNORA.Entities;
using Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations;
using Milerel.DataServices.Common.Exceptions;
using Milerel.DataServices.Common.Interfaces;
using Milerel.DataServices.Common.MilerelAPIIntegration;
using Milerel.DataServices.EF.Model.OBNORA;
using TIMSS.API.Core;
using TIMSS.API.Core.Validation;
using Xunit;

namespace Tests
{
    public class EntityTests : HostTest
    {
        /// <summary>
        /// Each entity name has two managers here, and the theory runs all ten through the same
        /// save-then-fill check.
        /// </summary>
        public static TheoryData<IEntityManager> Managers => new TheoryData<IEntityManager>
        {
            new ProductPricingInfoEntityManager(), new ProductPricingInfosEntityManager(),
            new ProductYourPriceInfoEntityManager(), new ProductYourPriceInfosEntityManager(),
            new WebShoppingCartItemBadgeEntityManager(), new WebShoppingCartItemBadgesEntityManager(),
            new WebShoppingCartItemQuestionnaireEntityManager(), new WebShoppingCartItemQuestionnairesEntityManager(),
            new WebShoppingCartItemWorkflowEntityManager(), new WebShoppingCartItemWorkflowsEntityManager()
        };

        private CreateEntityReturnType Create(string entityName)
        {
            // The returned EntityGUID is the session key that Save, Delete and the held-collection
            // form of GetData use to find the collection.
            return new CreateBusinessEntity().CreateNew(Session, entityName, Model);
        }

        private SaveEntityReturnType Save(CreateEntityReturnType created)
        {
            // The collection must be the one Create left in the session; the cast fails for
            // anything stored under that GUID that is not a business object collection.
            return new SaveBusinessEntity().Save(Session, created.Entity, (IBusinessObjectCollection)Session.Get(created.EntityGUID), Model, "tester");
        }

        private static System.Reflection.PropertyInfo Key(BusinessEntity entity)
        {
            // Single throws when a type has no [Key] property or more than one, so an entity with
            // a composite key fails here rather than being half checked.
            return entity.GetType().GetProperties().Single(p => p.IsDefined(typeof(KeyAttribute), true));
        }

        /// <summary>
        /// WorkflowData is passed as a folder name, an underscore and a file name;
        /// AttachmentIsSavedFromTheUploadFolder shows the save resolving it to that file under the
        /// upload folder.
        /// </summary>
        private SaveEntityReturnType SaveWorkflow(long id, string workflowData)
        {
            var created = Create("WebShoppingCartItemWorkflow");
            var workflow = (WebShoppingCartItemWorkflow)created.Entity;
            workflow.WebShoppingCartItemId = id;
            workflow.WorkflowData = workflowData;
            return Save(created);
        }

        [Theory]
        [MemberData(nameof(Managers))]
        public void SavedRowIsFilledByEachManager(IEntityManager manager)
        {
            var created = Create(manager.EntityName);
            // The key is set to a known value so the filter below can find the saved row; the
            // filter itself takes the key as text.
            Key(created.Entity).SetValue(created.Entity, 7L);
            Save(created);

            var filled = manager.GetData(new MilerelApiParams { EntityName = manager.EntityName, Filter = { [Key(created.Entity).Name] = "7" } }, null, null);

            var entity = Assert.Single(filled.Entities);
            Assert.Equal(manager.EntityName, entity.GetType().Name);
            Assert.Equal(7L, Key(entity).GetValue(entity));
            // 32 is the length of a GUID written as hex digits without hyphens, as
            // Guid.ToString("N") gives.
            Assert.Equal(32, filled.EntityGUID.Length);
        }

        [Fact]
        public void HeldCollectionIsConvertedUnderTheGuidGiven()
        {
            var created = Create("WebShoppingCartItemBadge");

            // Passing the held collection and its GUID makes GetData convert rather than query, so
            // the same GUID and the very same collection object must come back.
            var converted = new WebShoppingCartItemBadgeEntityManager().GetData(new MilerelApiParams { EntityName = "WebShoppingCartItemBadge" }, Session.Get(created.EntityGUID), created.EntityGUID);

            Assert.Equal(created.EntityGUID, converted.EntityGUID);
            Assert.Same(created.APICollection, converted.APICollection);
            Assert.IsType<WebShoppingCartItemBadge>(Assert.Single(converted.Entities));
        }

        [Fact]
        public void CreatedCollectionIsKeptInSession()
        {
            var created = Create("ProductPricingInfo");

            Assert.IsType<ProductPricingInfo>(created.Entity);
            // Assert.Same checks that the session holds the collection object itself.
            Assert.Same(created.APICollection, Session.Get(created.EntityGUID));
        }

        [Fact]
        public void DeletedRowIsNoLongerFilled()
        {
            var created = Create("ProductYourPriceInfo");
            ((ProductYourPriceInfo)created.Entity).ProductId = 5;
            var saved = Save(created);

            // After the delete, the session's collection under the returned GUID is empty, and a
            // fresh fill finds no row.
            var deleted = new DeleteBusinessEntity().Delete(Session, saved.Entity, (IBusinessObjectCollection)Session.Get(saved.EntityGUID), Model);

            Assert.Equal(0, ((IBusinessObjectCollection)Session.Get(deleted.EntityGUID)).Count);
            Assert.Empty(new ProductYourPriceInfosEntityManager().GetData(new MilerelApiParams { EntityName = "ProductYourPriceInfo" }, null, null).Entities);
        }

        [Fact]
        public void CollectionOfTheWrongTypeIsRefused()
        {
            // A string passed as the held collection cannot be cast, and the manager wraps the
            // InvalidCastException in a DataServiceException.
            var error = Assert.Throws<DataServiceException>(() => new ProductPricingInfosEntityManager().GetData(new MilerelApiParams { EntityName = "ProductPricingInfo" }, "not a collection", "guid"));

            Assert.IsType<InvalidCastException>(error.InnerException);
        }

        [Fact]
        public void AttachmentIsSavedFromTheUploadFolder()
        {
            var folder = Guid.NewGuid().ToString("N");
            var file = WriteFile("upload", Path.Combine(folder, "form.pdf"), "workflow");

            // With folder "abc", "abc_form.pdf" points at upload/abc/form.pdf, and after saving,
            // WorkflowData holds that full path; the file can then be downloaded as WorkflowData
            // under the item id 3.
            var saved = SaveWorkflow(3, folder + "_form.pdf");

            Assert.Equal(file, ((WebShoppingCartItemWorkflow)saved.Entity).WorkflowData);
            Assert.Equal("workflow", File.ReadAllText(new DownloadFile().Download("WorkflowData", "3", null, Model)));
        }

        [Fact]
        public void AttachmentOutsideTheUploadFolderIsRefused()
        {
            // After the underscore, the name climbs two folders above the upload folder, so the
            // save must throw.
            var value = Guid.NewGuid().ToString("N") + "_../../secret.txt";

            Assert.Throws<DataServiceException>(() => SaveWorkflow(4, value));
        }

        [Fact]
        public void OnlyMissingPropertyIssuesAreDropped()
        {
            var created = Create("WebShoppingCartItemQuestionnaire");
            // A default ValidationIssue is not a missing-property issue, so it must still be the
            // only issue left after saving.
            var kept = new ValidationIssue();
            ((IBusinessObjectCollection)Session.Get(created.EntityGUID)).ValidationIssues.Add(kept);

            var saved = Save(created);

            Assert.Same(kept, Assert.Single(((IBusinessObjectCollection)Session.Get(saved.EntityGUID)).ValidationIssues));
        }

        [Fact]
        public void UnknownEntityIsRefused()
        {
            Assert.Throws<DataServiceException>(() => Create("Unknown"));
        }
    }
}
