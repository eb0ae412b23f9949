/*
 * Creates a new entity instance through BusinessObjectCollection and stores its API collection in
 * session state under the entity's GUID. CreateNew works in a fixed order: create the instance,
 * check the result, then call Set and Save on the state provider. A failure at any step is logged
 * where it happens and then wrapped in a data service exception.
 */
using System;
using Milerel.DataServices.Common.Interfaces;
using Milerel.DataServices.Common.MilerelAPIIntegration;
using Milerel.DataServices.Common.Exceptions;
using TIMSS.API.Core;
using Milerel.Logging;
using Milerel.Persistence;

namespace Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations {

    internal class CreateBusinessEntity {

        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Returns the creation result only after Save has succeeded, so a caller that gets a
        /// result back can find its collection in session state under EntityGUID.
        /// </summary>
        public CreateEntityReturnType CreateNew(IBocStateProvider StateMgr, string entityName, string AssemblyName) {
            CreateEntityReturnType output = null;
            try {
                try {
                    output = BusinessObjectCollection.CreateNewDataServicesEntity(entityName, AssemblyName);
                }
                catch (Exception e) {
                    _logger.Error($"Unable to create entity instance of {entityName} from Assembly {AssemblyName} (at CreateBusinessEntity.CreateNew)", e);
                    throw;
                }

                // The GUID is the state key and the collection is the stored value, so a result
                // without either one cannot be saved.
                if (output == null || string.IsNullOrEmpty(output.EntityGUID) || output.APICollection == null) {
                    throw ExceptionManager.CreateDataServiceException("An Error in CreateBusinessEntity.CreateNew. Entity/BOC/EntityGUID returned by API is null");
                }
                _logger.Trace("New entity ('" + entityName + "') instance created..Trying to save to session..");
                try {
                    StateMgr.Set(output.EntityGUID, output.APICollection);
                    StateMgr.Save();
                }
                catch (Exception e) {
                    _logger.Error($"Unable to save entity instance to session (using State Manager)", e);
                    throw;
                }
                _logger.Trace("Saved to State successfully.");
            }
            catch (Exception e) {
                // The validation exception thrown above is also caught here, so callers always
                // receive a data service exception with the caught exception passed along.
                throw ExceptionManager.CreateDataServiceException("Error occurred during CreateBusinessEntity.CreateNew operation.", e);
            }
            return output;
        }
    }
}
