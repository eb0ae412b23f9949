/*
 * Stores an uploaded customer profile image. It looks up exactly one customer by master and sub id
 * and reads the whole stream into memory. It then either inserts a new APP_IMAGE row and links its
 * id to the customer, or overwrites the image bytes of the row the customer already points to.
 * After the database step, the same bytes go to the CustomerImages upload resource as
 * "<imageId>.profile.png", so the web copy is named by the database image id. Upload wraps every
 * failure in a data service exception, including failures the helpers have already wrapped.
 */
using Milerel.DataServices.Common.Exceptions;
using System;
using System.IO;
using System.Reflection;
using TIMSS.API.Core;
using TIMSS.ThirdPartyInterfaces;
using TIMSS.Enumerations;
using TIMSS.SqlObjects;
using TIMSS.Server.BusinessMessages.FileUploadDownload;

namespace Milerel.DataServices.Business.Generated.Base.ServiceOperations
{
    using Milerel.DataServices.Common;
    using Milerel.DataServices.Common.Helpers;
    using Milerel.Logging;

    /// <summary>
    /// ServiceOperation class to execute UploadCusImageMobile.Upload operation.
    /// </summary>
    /// <returns>UploadCusImageMobile Data Service</returns>
    internal class UploadCusImageMobile
    {
        /// <summary>
        /// One logger is shared by all instances; this class writes only trace messages to it.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        public void Upload(string masterCustomerId, int subCustomerId, Stream fileStream, string modelAssemblyName)
        {
            try
            {
                var customers = GetCustomerCollection(masterCustomerId, subCustomerId);
                // Zero matches and several matches are both reported as not found, and the message
                // shows only the master id.
                if (customers.Count != 1)
                {
                    string errorMessage = string.Format("Customer #{0} not found.", masterCustomerId);
                    throw ExceptionManager.CreateDataServiceException(errorMessage);                    
                }

                // This is checked after the lookup, so an unknown customer is reported before an
                // empty file; reading Length needs a stream that supports seeking.
                if (fileStream.Length == 0)
                {
                    throw ExceptionManager.CreateDataServiceException("File is empty");
                }

                var customer = customers[0];
                // A result of 0 means the customer has no image yet; GetImageId also yields 0 when
                // the property is null or not a long.
                var imageId = GetImageId(customer);

                _logger.Trace(string.Format("Reading all bytes from stream..started"));
                // The bytes are read once, before the branch, because the insert, the update and
                // the web upload all need them.
                var imageBytes = ReadFileBytes(fileStream);
                _logger.Trace(string.Format("Reading all bytes from stream..done"));

                if (imageId == 0)
                {
                    // The id only exists once the insert has run, so the row is created first and
                    // then assigned to the customer.
                    imageId = CreateCustomerImage(masterCustomerId, imageBytes);

                    SetImageId(customer, imageId);
                    _logger.Trace(string.Format("Saving customers collection.."));
                    try
                    {
                        // Saving the collection persists the ImageId just set on its only item.
                        customers.Save();
                    }
                    catch (Exception ex)
                    {
                        // This message becomes the inner exception of the outer catch's message.
                        throw ExceptionManager.CreateDataServiceException("Unable to save customer information.", ex);
                    }                    
                }
                else
                {
                    // For an existing row, only BITMAP_IMAGE and ADDDATE are replaced; IMAGE_ID
                    // and ADDOPER keep their values.
                    UpdateCustomerImage(imageId, imageBytes);
                }

                // This runs on both branches, and the file name depends only on imageId, so an
                // update rewrites the same web file name.
                UploadImageToWebServer(imageId, imageBytes);
            }
            catch (Exception ex)
            {
                // Callers always see this message, with the specific failure, such as "File is
                // empty", as the inner exception.
                throw ExceptionManager.CreateDataServiceException("Error occurred during UploadCusImageMobile.Upload operation.", ex);
            }
        }

        /// <summary>
        /// Filters by both ids within the org and org unit of the authenticated user; the
        /// collection is returned even when empty, and the caller checks the count.
        /// </summary>
        private IBusinessObjectCollection GetCustomerCollection(string masterCustomerId, int subCustomerId)
        {
            var orgId = Utils.CurrentOrgIdOfAuthnUser;
            var orgUnitId = Utils.CurrentOrgUnitIdOfAuthnUser;
            _logger.Trace(string.Format("Filling customer information from API..OrgId:{0}, OrgUnitId:{1}, Mcid:{2}, Scid:{3}",
                                                      orgId, orgUnitId, masterCustomerId, subCustomerId));
            IBusinessObjectCollection customers = TIMSS.Global.GetCollection(orgId, orgUnitId, NamespaceEnum.Customer, "Customers");
            try
            {
                customers.Filter.Add("MasterCustomerId", masterCustomerId);
                // Filter values are strings, so a sub id of 0 is sent as "0".
                customers.Filter.Add("SubCustomerId", subCustomerId.ToString());
                customers.Fill();
            }
            catch (System.Exception ex)
            {
                throw ExceptionManager.CreateDataServiceException("Unable to fetch customer information.", ex);
            }

            return customers;
        }

        /// <summary>
        /// Builds a single UpdateRequest that sets BITMAP_IMAGE and ADDDATE on the APP_IMAGE row
        /// whose IMAGE_ID equals imageId, and runs it as a one-item batch.
        /// </summary>
        private void UpdateCustomerImage(long imageId, byte[] imageBytes)
        {
            var queryRequestCollection = new QueryRequestCollection();
            var updateRequest = new UpdateRequest("APP_IMAGE");
            updateRequest.UpdateParameters.Add("APP_IMAGE", "BITMAP_IMAGE", "pBITMAP_IMAGE", imageBytes);
            // ADDDATE uses the application server's clock, not the local machine's.
            updateRequest.UpdateParameters.Add("APP_IMAGE", "ADDDATE", "pADDDATE", TIMSS.Global.App.ServerDateTime);
            updateRequest.QueryParameters.Add("APP_IMAGE", "IMAGE_ID", "pIMAGE_ID", imageId);
            queryRequestCollection.Add(new QueryRequest(updateRequest, null));

            _logger.Trace(string.Format("Trying to execute update (query) request using TIMSS.Global.Execute.."));
            try
            {
                TIMSS.Global.Execute(queryRequestCollection);
            }
            catch (Exception ex)
            {
                throw ExceptionManager.CreateDataServiceException("Update Query Request execution failed.", ex);
            }
        }

        /// <summary>
        /// Reserves the next IMAGE_ID before inserting, so the id is known both for the row and for
        /// the return value that links the customer to it.
        /// </summary>
        private long CreateCustomerImage(string masterCustomerId, byte[] imageBytes)
        {
            var queryRequestCollection = new QueryRequestCollection();
            // Generate next Id.
            var imageId = TIMSS.Global.App.NextNumber("APP_IMAGE", "IMAGE_ID");
            var insertRequest = new InsertRequest("APP_IMAGE");
            insertRequest.QueryParameters.Add("APP_IMAGE", "IMAGE_ID", "pIMAGE_ID", imageId);
            insertRequest.QueryParameters.Add("APP_IMAGE", "BITMAP_IMAGE", "pBITMAP_IMAGE", imageBytes);
            // ADDOPER records the master customer id of the uploader.
            insertRequest.QueryParameters.Add("APP_IMAGE", "ADDOPER", "pADDOPER", masterCustomerId);
            insertRequest.QueryParameters.Add("APP_IMAGE", "ADDDATE", "pADDDATE", TIMSS.Global.App.ServerDateTime);
            queryRequestCollection.Add(new QueryRequest(insertRequest, null));

            _logger.Trace(string.Format("Trying to execute insert (query) request using TIMSS.Global.Execute.."));
            try
            {
                TIMSS.Global.Execute(queryRequestCollection);
            }
            catch (Exception ex)
            {
                throw ExceptionManager.CreateDataServiceException("Insert Query Request execution failed.", ex);
            }

            return imageId;
        }

        private long GetImageId(IBusinessObject customer)
        {
            // The "as long?" cast gives null for a missing value or a value of another type, and
            // GetValueOrDefault turns null into 0; for example, null gives 0 and 42L gives 42.
            var imageId = customer.GetPropertyValue("ImageId") as long?;
            return imageId.GetValueOrDefault();
        }

        private void SetImageId(IBusinessObject customer, long imageId)
        {
            // Reading goes through GetPropertyValue, but writing uses reflection on the runtime
            // type's public instance property; a missing or read-only property falls through to
            // the exception below.
            var imageIdProp = customer.GetType().GetProperty("ImageId", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Instance);
            if (imageIdProp != null && imageIdProp.CanWrite)
            {
                imageIdProp.SetValue(customer, imageId, null);
                return;
            }

            throw ExceptionManager.CreateDataServiceException("Setting value for Customer.ImageId proerty failed");
        }

        private void UploadImageToWebServer(long imageId, byte[] imageBytes)
        {
            // For example, imageId 1234 gives "1234.profile.png".
            string filename = string.Format("{0}.profile.png", imageId);
            
            UploadResourceType customerImagesResourceType;
            // The enum member is looked up by name at run time; if it is not defined, the upload
            // is skipped and "Uploading done.." is still logged.
            if (Enum.TryParse("CustomerImages", out customerImagesResourceType))
            {
                _logger.Trace(string.Format("uploading image {0} to {1}", filename, customerImagesResourceType));
                // The bytes are sent with an empty string for the additional path argument.
                FileOperation.UploadFileAsBytes(customerImagesResourceType, imageBytes, filename, string.Empty, true);
            }
            _logger.Trace(string.Format("Uploading done.."));
        }

        private byte[] ReadFileBytes(Stream stream)
        {
            // The buffer is sized to the full Length, and ReadExactly throws EndOfStreamException
            // if fewer bytes remain from the current position.
            var imageBytes = new byte[stream.Length];
            stream.ReadExactly(imageBytes, 0, imageBytes.Length);
            return imageBytes;
        }
    }
}
