// Stand-in for the data-services host framework: its settings, the signed-in user and the file mapping.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace Milerel.DataServices.Common.Helpers
{
    public static class Utils
    {
        /// <summary>The host's local folder for uploaded and downloaded files; null when unset.</summary>
        public static string FileUploadPath { get; set; }
        public static string CurrentOrgIdOfAuthnUser { get; set; }
        public static string CurrentOrgUnitIdOfAuthnUser { get; set; }

        public static string GetDataServicesFileUploadPath()
        {
            return FileUploadPath;
        }
    }

    public static class FileMappingInfo
    {
        /// <summary>
        /// The API property that carries the attachment of the named business object collection, read from
        /// FileMapping.json beside the program; null when the collection has no entry.
        /// </summary>
        public static string GetApiPropertyForAttachment(string businessObjectName)
        {
            var mapping = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "FileMapping.json")));
            return mapping.GetValueOrDefault(businessObjectName);
        }
    }
}
