/*
 * Retrieves ProductYourPriceInfo data through the TIMSS business-object API. GetData stamps the
 * model namespace onto the caller's parameters, then picks a route: a supplied collection object
 * is converted using the entity GUID, otherwise a Fill runs from the parameters alone. A failure
 * on either route is rethrown as a data-service exception, and the shared static logger traces
 * which route ran.
 */
using System;
using Milerel.DataServices.Common.Interfaces;
using Milerel.DataServices.Common.MilerelAPIIntegration;
using Milerel.Logging;
using Milerel.DataServices.Common.Exceptions;
namespace Milerel.DataServices.Business.Generated.OBNORA.Entities
{
    public class ProductYourPriceInfosEntityManager:IEntityManager
    {		
		/// <summary>
		/// Define class level logger
		/// </summary>			
		private static Logger _logger = LogManager.GetCurrentClassLogger();
		public string EFModelNamespace
        {
            get { return "Milerel.DataServices.EF.Model.OBNORA"; }
        }
        public string EntityName
        {
            get { return "ProductYourPriceInfo"; }
        }
        public APIReturnCollection GetData(MilerelApiParams apiParams, object BOC, string entityGUID)
        {
            // This writes to the caller's object, so the object keeps this namespace after the
            // call. A null apiParams throws here, before either try block, so it is not wrapped.
            apiParams.AssemblyName = EFModelNamespace;
            APIReturnCollection apirc;
            if (BOC != null)
            {
				_logger.Trace("Trying to fetch from API using DataServicesEntityFromBusinessObjectCollection method...");
                try {
                    // Both casts sit inside the try, so a BOC of another type is wrapped as well.
                    apirc = (APIReturnCollection)TIMSS.API.Core.BusinessObjectCollection.DataServicesEntityFromBusinessObjectCollection((TIMSS.API.Core.IBusinessObjectCollection)BOC, apiParams, entityGUID);
                }
                catch (Exception e) {
                    throw ExceptionManager.CreateDataServiceException("Fetching from BusinessObjectCollection.DataServicesEntityFromBusinessObjectCollection failed.", e);
                }
            }
            else
            {
				_logger.Trace("Trying to fill from API using BusinessObjectCollection.Fill...");
                try {
                    apirc = TIMSS.API.Core.BusinessObjectCollection.Fill(apiParams);
                }
                catch (Exception e) {
                    throw ExceptionManager.CreateDataServiceException("Filling from BusinessObjectCollection.Fill failed.", e);
                }
            }
            
            return apirc;            
        }
        
    }
}
