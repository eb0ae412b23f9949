/*
 * Maps a requested file to a path under the local data-services upload folder and returns that
 * path, fetching the content from the application server when needed. The resource type string
 * chooses the source. CustomerImages reads the picture stored on a customer record, and
 * WorkflowData reads the workflow bytes of a shopping cart item. Any other type downloads the
 * named file through FileOperation. Files of those other types that already exist on disk are
 * returned without a download, except DCDFiles, which are fetched to a temporary file and compared
 * so that a changed copy replaces the local one. Paths built from caller input go through
 * CombineInsideFolder.
 */
using Milerel.DataServices.Common.Exceptions;
using System;
using System.IO;
using TIMSS.API.Core;
using TIMSS.ThirdPartyInterfaces;
using TIMSS.Enumerations;
using TIMSS.Server.BusinessMessages.FileUploadDownload;


namespace Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations
{
    
    using Milerel.DataServices.Common;
    using Milerel.DataServices.Common.Helpers;
    using Milerel.Logging;
    
    /// <summary>
    /// ServiceOperation class to execute DownloadFile.Download operation.
    /// </summary>
    /// <returns>DownloadFile Data Service</returns>
    internal class DownloadFile 
    {
        /// <summary>
        /// One logger is shared by all instances; its Debug output traces each step of a download.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Eight bytes is the size of a long, so FileHashMatch compares each chunk as one Int64.
        /// </summary>
        private const int C_BYTES_TO_READ = 8;
        /// <summary>
        /// This buffer size is used for the temporary FileStream and is also passed to the server
        /// download method.
        /// </summary>
        private const int C_STREAM_BUFFER_SIZE = 65000;
        /// <summary>
        /// Download files from the server.
        /// </summary>
        public System.String Download(System.String downloadResourceType, System.String fileName, System.String additionalPathExtension, System.String modelAssemblyName)
        {
            // Returns a local file path, or null when no bytes come back; every failure, including
            // the validation failures below, is logged and wrapped by the catch at the end.
            try
            {
                UploadResourceType resourceType;
                // Parsing is case-sensitive, and numeric strings also parse even when they match
                // no named member.
                if(!(Enum.TryParse(downloadResourceType, out resourceType)))
                {
                    throw ExceptionManager.CreateDataServiceException("DownloadResourceType should be a valid value of UploadResourceType enum.");
                }
                _logger.Debug("File name provided: " + fileName);
                _logger.Debug("Additional Path Extensions: " + additionalPathExtension);
                // Only null and empty names are rejected here; whitespace-only names pass.
                if (string.IsNullOrEmpty(fileName))
                {
                    string errorMessage = string.Format("FileName {0} is not valid.", fileName);
                    throw ExceptionManager.CreateDataServiceException(errorMessage);
                }
                // The folder is the configured root, then the resource type name, then the
                // optional extension.
                string uploadPath = this.GetUploadPath(downloadResourceType, additionalPathExtension);

                UploadResourceType workflowDataResourceType;
                UploadResourceType customerImagesResourceType;
                UploadResourceType dcdFilesResourceType;
                // WorkflowData files are placed in the CustomerImages folder rather than a folder
                // of their own; customerImagesResourceType is assigned only when the first parse
                // succeeds.
                if (Enum.TryParse("WorkflowData", out workflowDataResourceType) && Enum.TryParse("CustomerImages", out customerImagesResourceType) && resourceType == workflowDataResourceType)
                {
                    uploadPath = this.GetUploadPath(customerImagesResourceType.ToString(), additionalPathExtension);
                }
                _logger.Debug("Calculated File Upload Path: " + uploadPath);
               
                // GetUploadPath returns null when no root is configured, and that is turned into
                // this error.
                if (string.IsNullOrEmpty(uploadPath))
                {
                    throw ExceptionManager.CreateDataServiceException("File Upload Path needs to be configured.");
                }
                _logger.Debug("Trying to create the path (if not available)..");
                // CreateDirectory does nothing when the folder exists, and every write below needs
                // the folder to be present.
                Directory.CreateDirectory(uploadPath);
                _logger.Debug("Done creating the Upload Path..");
                byte[] fileBytes = null;
                string downloadPath = string.Empty;
                string destFileName = fileName;
                // Short-circuiting may have skipped the earlier parse, so the type is parsed again
                // before it is compared.
                if(Enum.TryParse("CustomerImages", out customerImagesResourceType) && resourceType == customerImagesResourceType)
                {
                    _logger.Debug("Getting Customer Image in the form of bytes..");
                    // Here fileName is a "master-sub" customer id; for example, "000123-0" is
                    // saved as "000123-0.profile.png".
                    fileBytes = this.GetCustomerImageBytes(fileName);
                    destFileName = string.Format("{0}.profile.png", fileName);
                }
                else if(Enum.TryParse("WorkflowData", out workflowDataResourceType) && resourceType == workflowDataResourceType)
                {
                    _logger.Debug("Getting Workflow Data in the form of bytes..");
                    // Here fileName is a shopping cart item id, and the file keeps that name.
                    fileBytes = this.GetWorkflowDataBytes(fileName);
                    destFileName = string.Format("{0}", fileName);
                }
                else
                {
                    _logger.Debug("Trying to download the file now..");
                    
                    // The streaming method is looked up by name on FileOperation; when it exists,
                    // the file is streamed to disk, and otherwise the whole file is loaded into
                    // memory.
                    System.Reflection.MethodInfo downloadToStreamMethod = new FileOperation().GetType().GetMethod("DownLoadFileToStream", System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
                    if (downloadToStreamMethod != null)
                    {
                        // The destination path is checked to stay inside the upload folder.
                        downloadPath = CombineInsideFolder(uploadPath, destFileName);
                        
                        //Check the hash of source and destination. If different, update/overwrite destination with source.
                        bool shouldCheckFileHashesToOverwrite = false;
                        if (File.Exists(downloadPath))
                        {
                            if (Enum.TryParse("DCDFiles", out dcdFilesResourceType) && resourceType == dcdFilesResourceType)
                            {
                                shouldCheckFileHashesToOverwrite = true;
                                //Download file to a new temp file and verify hashes before returning file from local
                                _logger.Debug("DCD File already exists on disk, so checking file hash and if found different from the uploaded version, then deleting...");
                            }
                            else
                            {
                                _logger.Debug("File already exists on disk, no need to download from AppServer; returning this file...");
                                // Other types reuse any local copy without comparing it to the
                                // server's version.
                                return downloadPath;
                            }
                        }
                        // A GUID prefix gives each request its own temporary file in the same
                        // folder, so concurrent requests do not write to the same file.
                        string tempDownloadPath = CombineInsideFolder(uploadPath, Guid.NewGuid().ToString() + destFileName);
                        _logger.Debug("Downloading file to FileStream into temp file {0}", tempDownloadPath);
                        try
                        {
                            // FileMode.Create truncates any existing file, and FileShare.Read lets
                            // other readers open it while it is written.
                            using (Stream downloadStream = new FileStream(tempDownloadPath, System.IO.FileMode.Create, FileAccess.Write, FileShare.Read, C_STREAM_BUFFER_SIZE, FileOptions.None))
                            {
                                // The server is given the original file name and extension, not
                                // the local path; disposing the stream at the end of the using
                                // block ensures the file is complete before it is compared or
                                // moved.
                                downloadToStreamMethod.Invoke(null, new object[] { resourceType, fileName, downloadStream, C_STREAM_BUFFER_SIZE, additionalPathExtension});
                            }
                            //Check the hashes, then overwrite with temp or just return local file
                            if (shouldCheckFileHashesToOverwrite)
                            {
                                //Verify whether the hash is different
                                if (!this.FileHashMatch(tempDownloadPath, downloadPath))
                                {
                                    // The old copy is deleted first because File.Move throws when
                                    // the destination already exists.
                                    File.Delete(downloadPath);
                                }
                                else
                                {
                                    // When the files are identical, the local copy is kept, and
                                    // the finally block removes the temporary file.
                                    return downloadPath;
                                }
                            }
                            try
                            {
                                // On success, the temporary file becomes the final file, so the
                                // finally block finds nothing to delete.
                                File.Move(tempDownloadPath, downloadPath);
                            }
                            catch (System.IO.IOException)
                            {
                                // If the move fails because another request has already produced
                                // the file, that file is returned instead.
                                if (File.Exists(downloadPath))
                                {
                                    return downloadPath;
                                }
                                // Other I/O failures propagate to the outer catch, and the finally
                                // block still cleans up.
                                throw;
                            }
                        }
                        finally
                        {
                            // The temporary file remains only after a hash match or a failure.
                            if (File.Exists(tempDownloadPath))
                            {
                                try
                                {
                                    File.Delete(tempDownloadPath);
                                }
                                catch (Exception e)
                                {
                                    // A failed cleanup is only logged, so it does not replace the
                                    // result or the original exception.
                                    _logger.WarnException("Temp file was not deleted!", e);
                                }
                            }
                        }

                        _logger.Debug("Download process completed..");
                        return downloadPath;
                    }
                    else
                    {
                        _logger.Debug("Downloading entire file into memory");
                        // This fallback keeps the whole file in memory; the common write below
                        // saves it.
                        fileBytes = FileOperation.DownLoadFile(resourceType, fileName, additionalPathExtension);
                    }
                }
                // A null result comes from this fallback or from a workflow item whose API has no
                // GetWorkflowData method; no file is written in that case.
                if (fileBytes == null)
                {
                    return null;
                }

                
                // Unlike streamed types, CustomerImages and WorkflowData are fetched and rewritten
                // on every call.
                downloadPath = CombineInsideFolder(uploadPath, destFileName);
                _logger.Debug("Writing all bytes to " + downloadPath);
                // FileMode.Create overwrites any existing file of the same name.
                using (FileStream fs = new FileStream(downloadPath, FileMode.Create))
                {
                    fs.Write(fileBytes, 0, fileBytes.Length);
                }
                _logger.Debug("Download process completed..");
                return downloadPath;
            }
            catch (System.Exception ex)
            {
                // The exception is logged before it is wrapped.
                _logger.ErrorException("!", ex);
                throw ExceptionManager.CreateDataServiceException("Error occurred during DownloadFile.Download operation.",ex);
            }
        }
        /// <summary>
        /// Returns false at once when the lengths differ; otherwise it reads both files in 8-byte
        /// chunks and stops at the first difference. For example, a 20-byte file takes Ceiling(20 /
        /// 8) = 3 iterations.
        /// </summary>
        private bool FileHashMatch(string sourcePath, string targetPath)
        {
            FileInfo source = new FileInfo(sourcePath);
            FileInfo target = new FileInfo(targetPath);
            if (source.Length != target.Length)
            {
                return false;
            }
            int iterations = (int)Math.Ceiling((double)source.Length / C_BYTES_TO_READ);
            using (FileStream fs1 = source.OpenRead())
            {
                using (FileStream fs2 = target.OpenRead())
                {
                    byte[] first = new byte[C_BYTES_TO_READ];
                    byte[] second = new byte[C_BYTES_TO_READ];
                    for (int i = 0; i < iterations; i++)
                    {
                        fs1.Read(first, 0, C_BYTES_TO_READ);
                        fs2.Read(second, 0, C_BYTES_TO_READ);

                        // Each 8-byte chunk is compared as a single long rather than byte by byte.
                        if (BitConverter.ToInt64(first, 0) != BitConverter.ToInt64(second, 0))
                        {
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns null instead of throwing when no root is configured. For example, root "root",
        /// type "DCDFiles" and extension "A/B" give "root/DCDFiles/A/B".
        /// </summary>
        private string GetUploadPath(string downloadResourceType, string additionalPathExtension)
        {
            var path = Utils.GetDataServicesFileUploadPath();
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            path = System.IO.Path.Combine(path, downloadResourceType);
            if (!string.IsNullOrEmpty(additionalPathExtension))
            {
                // The extension is checked to stay inside the resource folder.
                path = CombineInsideFolder(path, additionalPathExtension);
            }
            return path;
        }

        /// <summary>
        /// Combines the two paths and throws unless the fully resolved result lies under the
        /// folder. For example, folder "root/Images" with name "../x" resolves to "root/x", which
        /// does not start with "root/Images/", so it is rejected. The appended separator stops
        /// "root/Images2" from counting as inside "root/Images". A rooted name is also rejected,
        /// because Path.Combine then returns the name alone. The comparison ignores case.
        /// </summary>
        private static string CombineInsideFolder(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            if (!Path.GetFullPath(path).StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase))
            {
                throw ExceptionManager.CreateDataServiceException(string.Format("Path {0} is not valid.", name));
            }
            return path;
        }

        private byte[] GetCustomerImageBytes(string customerId)
        {
            // The id must contain exactly one '-'; for example, "A" and "A-B-C" both fail.
            var ids = customerId.Split(new char[] { '-' });
            if (ids.Length != 2)
            {
                string errorMessage = string.Format("CustomerId {0} is invalid.", customerId);
                throw ExceptionManager.CreateDataServiceException(errorMessage);
            }

            var mcid = ids[0];
            var scid = ids[1];

            var orgId = Utils.CurrentOrgIdOfAuthnUser;
            var orgUnitId = Utils.CurrentOrgUnitIdOfAuthnUser;
            _logger.Debug(string.Format("Filling customer information from API..OrgId:{0}, OrgUnitId:{1}, Mcid:{2}, Scid:{3}",
                                                      orgId, orgUnitId, mcid, scid));
            // The customer is looked up the same way as on upload: by both ids within the
            // authenticated user's org and org unit.
            var customers = TIMSS.Global.GetCollection(orgId, orgUnitId, NamespaceEnum.Customer, "Customers");
            try
            {
                customers.Filter.Add("MasterCustomerId", mcid);
                customers.Filter.Add("SubCustomerId", scid);
                customers.Fill();
            }
            catch (System.Exception ex)
            {
                throw ExceptionManager.CreateDataServiceException("Unable to fetch customer information.", ex);
            }

            if (customers.Count != 1)
            {
                var errorMsg = string.Format("Customer with #{0} not found.", mcid);
                throw ExceptionManager.CreateDataServiceException(errorMsg);
            }

            var customer = customers[0];
            // Unlike an "as" cast, this direct cast throws when the value is boxed as a type other
            // than long, although null passes.
            var imageId = (long?)customer.GetPropertyValue("ImageId");

            // A customer without an image yields an empty array, so Download writes an empty file.
            if (!imageId.HasValue || imageId == 0)
            {
                _logger.Debug("No Image found..returning empty bytes");
                return new byte[0];
            }

            _logger.Debug("Extracting bytes from the image..");
            // GetMyPicture is found and invoked by reflection on the customer's runtime type.
            System.Reflection.MethodInfo getMyPictureMethod = customer.GetType().GetMethod("GetMyPicture");
            var bytes = (byte[])getMyPictureMethod.Invoke(customer, new Object[] { });
            _logger.Debug("Extracted successfully...");

            return bytes;
        }

        private byte[] GetWorkflowDataBytes(string shoppingCartItemId)
        {
            // Whitespace-only ids are rejected here, although Download checks only for null or
            // empty.
            if (string.IsNullOrWhiteSpace(shoppingCartItemId))
            {
                throw ExceptionManager.CreateDataServiceException("Invalid value found for ShoppingCartItemId to FileDownload");
            }

            var orgId = Utils.CurrentOrgIdOfAuthnUser;
            var orgUnitId = Utils.CurrentOrgUnitIdOfAuthnUser;
            _logger.Debug(string.Format("Filling Workflow information from API..OrgId:{0}, OrgUnitId:{1}, ShoppingCartItemId:{2}",
                                                      orgId, orgUnitId, shoppingCartItemId));
            // Workflow rows are read from the ShoppingCart namespace and filtered by cart item id
            // within the user's org and org unit.
            var workflow = TIMSS.Global.GetCollection(orgId, orgUnitId, NamespaceEnum.ShoppingCart, "WebShoppingCartItemWorkflows");
            try
            {
                workflow.Filter.Add("WebShoppingCartItemId", shoppingCartItemId);
                workflow.Fill();
            }
            catch (System.Exception ex)
            {
                throw ExceptionManager.CreateDataServiceException($"Unable to fetch Workflow information for ShoppingCartItemId:{shoppingCartItemId}", ex);
            }

            if (workflow.Count != 1)
            {
                var errorMsg = $"Workflow with CartItemId:{shoppingCartItemId} not found.";
                throw ExceptionManager.CreateDataServiceException(errorMsg);
            }

            var workflowData = workflow[0];
            _logger.Debug($"workflowData object is null:{workflowData == null}");

            _logger.Debug("Extracting bytes for WorkflowData..");
            // When the method is absent, this returns null, and Download then returns null without
            // writing a file.
            System.Reflection.MethodInfo getWorkflowDataMethod = workflowData.GetType().GetMethod("GetWorkflowData");
            if (getWorkflowDataMethod != null)
            {
                _logger.Trace("GetWorkflowData method found");
                var bytes = (byte[])getWorkflowDataMethod.Invoke(workflowData, null);
                // Null and empty results are both turned into an empty array, so Download writes
                // an empty file instead of returning null.
                if (bytes == null || (bytes != null && bytes.Length == 0))
                {
                    _logger.Debug("No Workflow data found..returning empty bytes");
                    return new byte[0];
                }

                _logger.Debug("Extracted successfully...");
                return bytes;
            }
            else
            {
                _logger.Debug("Method GetWorkflowData not found in API");
                return null;
            }
        }
    }
}
