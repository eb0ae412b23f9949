// Stand-in for the ERP API: the app server's file store, kept as <file store>/<resource type>/<additional path>/<file>.
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using TIMSS.Server.BusinessMessages.FileUploadDownload;

namespace TIMSS.ThirdPartyInterfaces
{
    public class FileOperation
    {
        private static string PathOf(UploadResourceType resourceType, string additionalPath, string fileName)
        {
            return Path.Combine(Global.App.FileStore, resourceType.ToString(), additionalPath ?? string.Empty, fileName);
        }

        public static void DownLoadFileToStream(UploadResourceType resourceType, string fileName, Stream stream, int bufferSize, string additionalPath)
        {
            using (var file = File.OpenRead(PathOf(resourceType, additionalPath, fileName)))
            {
                file.CopyTo(stream, bufferSize);
            }
        }

        public static byte[] DownLoadFile(UploadResourceType resourceType, string fileName, string additionalPath)
        {
            return File.ReadAllBytes(PathOf(resourceType, additionalPath, fileName));
        }

        /// <summary>
        /// A zip of the folder's files named by the keys of fileNames, entered under its values; of all its files
        /// when fileNames is null or empty.
        /// </summary>
        public static byte[] DownloadZippedFolder(UploadResourceType resourceType, string folderName, IDictionary<string, string> fileNames, int compressionLevel)
        {
            var folder = PathOf(resourceType, folderName, string.Empty);
            if (fileNames == null || fileNames.Count == 0)
            {
                fileNames = Directory.GetFiles(folder).Select(Path.GetFileName).ToDictionary(name => name);
            }
            using (var zipped = new MemoryStream())
            {
                using (var zip = new ZipArchive(zipped, ZipArchiveMode.Create))
                {
                    foreach (var name in fileNames)
                    {
                        zip.CreateEntryFromFile(Path.Combine(folder, name.Key), name.Value, (CompressionLevel)compressionLevel);
                    }
                }
                return zipped.ToArray();
            }
        }

        public static void UploadFileAsBytes(UploadResourceType resourceType, byte[] bytes, string fileName, string additionalPath, bool overwrite)
        {
            var path = PathOf(resourceType, additionalPath, fileName);
            if (!overwrite && File.Exists(path))
            {
                throw new IOException(string.Format("File {0} already exists.", fileName));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, bytes);
        }
    }
}
