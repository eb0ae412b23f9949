/*
 * Fetches a folder from the application server as one zip archive and saves it as
 * "<folderName>.zip" inside a local folder of the same name under the upload root and resource
 * type, then returns that path. FileOperation.DownloadZippedFolder is looked up by reflection, so
 * an API without it ends in NotImplementedException. That exception, like every other failure, is
 * wrapped in a data service exception. Both the folder path and the file path go through
 * CombineInsideFolder, which rejects names that resolve outside their parent.
 */
using Milerel.DataServices.Common.Exceptions;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using TIMSS.Server.BusinessMessages.FileUploadDownload;
using TIMSS.ThirdPartyInterfaces;
using TIMSS.Enumerations;
using TIMSS.API.Core;

namespace Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations
{
    using Milerel.DataServices.Common;
    using Milerel.DataServices.Common.Helpers;
    using Milerel.Logging;
    /// <summary>
    /// ServiceOperation class to execute DownloadZippedFolder.Download operation.
    /// </summary>
    /// <returns>DownloadZippedFolder Data Service</returns>
    internal class DownloadZippedFolder 
    {
        /// <summary>
        /// One logger is shared by all instances; this class writes only trace messages to it.
        /// </summary>
        private static Logger _logger = LogManager.GetCurrentClassLogger();
        
        public string Download(string downloadResourceType, string folderName, IDictionary<string, string> fileNames, int compressionLevel = 0)
        {
            // The fileNames and compressionLevel arguments are passed to the server unchanged, and
            // compressionLevel defaults to 0.
            try
            {
                _logger.Trace("DownloadZippedFolder started");
                _logger.Trace("DownloadResourceType: {0}", downloadResourceType);
                _logger.Trace("FolderName: {0}", folderName);

                UploadResourceType resourceType;
                if (!(Enum.TryParse(downloadResourceType, out resourceType)))
                {
                    throw ExceptionManager.CreateDataServiceException("DownloadResourceType should be a valid value of UploadResourceType enum.");
                }
                if (string.IsNullOrEmpty(folderName))
                {
                    string errorMessage = string.Format("Folder name {0} is not valid.", folderName);
                    throw ExceptionManager.CreateDataServiceException(errorMessage);
                }
                // For example, type "Docs" and folder "Reports" give the folder
                // "root/Docs/Reports".
                string uploadDirectory = this.CreateUploadDirectory(downloadResourceType, folderName);
                // With the same inputs, the archive path is "root/Docs/Reports/Reports.zip".
                string fileName = this.GetFileName(uploadDirectory, folderName);
                
                var downloadMethod = new FileOperation().GetType().GetMethod("DownloadZippedFolder", BindingFlags.Public | BindingFlags.Static);
                if (null == downloadMethod)
                {
                    throw new NotImplementedException("Can't download zipped folder because the method FileOperation.DownloadZippedFolder is not implemented in this version of APIs. Minimum version of 7.5.2 is required.");
                }
                // The whole archive is held in memory, and WriteAllBytes replaces any earlier zip
                // of the same name.
                var bytes = (byte[])downloadMethod.Invoke(null, new object[] { resourceType, folderName, fileNames, compressionLevel });
                File.WriteAllBytes(fileName, bytes);
                return fileName;
            }
            catch (System.Exception ex)
            {
                string errorMessage = "Error occurred during DownloadZippedFolder.Download operation.";
                throw ExceptionManager.CreateDataServiceException(errorMessage, ex);
            }
        }

        /// <summary>
        /// Unlike GetUploadPath in DownloadFile, which returns null, this throws when the root is
        /// not configured; the resource type is joined without a check, but the folder name is
        /// checked.
        /// </summary>
        private string CreateUploadDirectory(string downloadResourceType, string folderName)
        {
            var path = Utils.GetDataServicesFileUploadPath();
            if (string.IsNullOrEmpty(path))
            {
                throw ExceptionManager.CreateDataServiceException("FileUploadPath needs to be configured.");
            }
            string resourceDirectory = System.IO.Path.Combine(path, downloadResourceType);
            string uploadDirectory = CombineInsideFolder(resourceDirectory, folderName);
            if (!Directory.Exists(uploadDirectory))
            {
                Directory.CreateDirectory(uploadDirectory);
            }
            return uploadDirectory;
        }

        private string GetFileName(string uploadDirectory, string folderName)
        {
            // For example, the folder name "Reports" becomes "Reports.zip".
            string fileName = string.Format("{0}.zip", folderName);
            return CombineInsideFolder(uploadDirectory, fileName);
        }

        /// <summary>
        /// Resolves both paths fully and throws unless the combined path lies under the folder. The
        /// trailing separator keeps sibling folders with a shared prefix outside, and the
        /// comparison ignores case.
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
    }
}
