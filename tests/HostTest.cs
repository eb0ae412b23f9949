using System;
using System.IO;
using Milerel.DataServices.Common.Helpers;
using Milerel.Persistence;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Does the host's part for each test: a new working folder holding the upload folder and the API's file store,
    /// the signed-in user, the API's data with one customer without an image, and the session.
    /// </summary>
    public abstract class HostTest : IDisposable
    {
        protected const string Model = "Milerel.DataServices.EF.Model.OBNORA";
        protected readonly string Folder = Directory.CreateTempSubdirectory().FullName;
        protected readonly SessionStateProvider Session = new SessionStateProvider();

        protected HostTest()
        {
            Utils.FileUploadPath = Path.Combine(Folder, "upload");
            Utils.CurrentOrgIdOfAuthnUser = "OBNORA";
            Utils.CurrentOrgUnitIdOfAuthnUser = "OBNORA";
            var data = Path.Combine(Folder, "data.json");
            File.WriteAllText(data, "{ \"Customers\": [ { \"MasterCustomerId\": \"000001\", \"SubCustomerId\": 0, \"ImageId\": null } ] }");
            TIMSS.Global.App.Start(data, Path.Combine(Folder, "store"));
        }

        /// <summary>
        /// Writes a file under the folder (upload or store) and returns its path.
        /// </summary>
        protected string WriteFile(string folder, string name, string text)
        {
            var path = Path.Combine(Folder, folder, name);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
