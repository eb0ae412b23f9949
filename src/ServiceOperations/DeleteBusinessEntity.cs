/*
 * Deletes an entity through BusinessObjectCollection using the caller's collection and model
 * assembly, then stores the returned API collection in session state under the returned GUID.
 * Delete follows the same order as creation: call the API, check the result, then call Set and
 * Save on the state provider. Every failure is wrapped in a data service exception.
 */
using System;
using Milerel.DataServices.Common.Interfaces;
using Milerel.DataServices.Common.MilerelAPIIntegration;
using Milerel.DataServices.Common.Exceptions;
using TIMSS.API.Core;
using Milerel.Logging;
using Milerel.Persistence;

namespace Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations {

    internal class DeleteBusinessEntity {
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// State is written only after the API delete returns a result with both a GUID and a
        /// collection, so a failed delete call leaves the state provider untouched.
        /// </summary>
        public SaveEntityReturnType Delete(IBocStateProvider StateMgr, BusinessEntity inputEntity, IBusinessObjectCollection boc, string modelAssemblyName) {
            SaveEntityReturnType output = null;
            try {
                try {
                    output = BusinessObjectCollection.Delete(inputEntity, boc, modelAssemblyName);
                }
                catch (Exception e) {
                    _logger.Error($"Unable to delete entity ({inputEntity.GetType().ToString()}) from Assembly {modelAssemblyName} using {boc.GetType().ToString()} (at DeleteBusinessEntity.Delete)", e);
                    throw;
                }

                if (output == null || string.IsNullOrEmpty(output.EntityGUID) || output.APICollection == null) {
                    throw ExceptionManager.CreateDataServiceException("An Error in DeleteBusinessEntity.Delete. Entity/BOC/EntityGUID returned by API is null");
                }
                _logger.Trace("Entity got deleted..Trying to save to session..");
                try {
                    StateMgr.Set(output.EntityGUID, output.APICollection);
                    StateMgr.Save();
                } catch (Exception e) {
                    _logger.Error($"Unable to save entity instance to session (using State Manager)", e);
                    throw;
                }
            }
            catch (Exception e) {
                // The null-result exception raised above is caught here too and is wrapped a
                // second time before it reaches the caller.
                throw ExceptionManager.CreateDataServiceException("Error occurred during DeleteBusinessEntity.Delete operation. ", e);
            }
            return output;
        }
    }
}
