/*
 * Tests the file operations against HostTest's upload folder and the API's file store in its
 * "store" folder. A Download returns a local path under the upload folder, copying the file from
 * the store when needed. An image upload goes to the store under CustomerImages and is read back
 * through Download, whose name for it is the master customer id, a hyphen and the sub customer id.
 * Each test starts with empty folders, and the API data holds one customer, 000001, with no image.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using Milerel.DataServices.Business.Generated.Base.ServiceOperations;
using Milerel.DataServices.Business.Generated.OBNORA.ServiceOperations;
using Milerel.DataServices.Common.Exceptions;
using Milerel.DataServices.Common.Helpers;
using Xunit;

namespace Tests
{
    public class FileTests : HostTest
    {
        private static string Download(string resourceType, string fileName)
        {
            return new DownloadFile().Download(resourceType, fileName, null, Model);
        }

        private static void Upload(string masterCustomerId, byte[] image)
        {
            // The sub customer id is always 0 here, which is why the images are downloaded as
            // "000001-0".
            new UploadCusImageMobile().Upload(masterCustomerId, 0, new MemoryStream(image), Model);
        }

        [Fact]
        public void UploadedImageComesBackAndLiesOnTheFileStore()
        {
            Upload("000001", new byte[] { 1, 2, 3 });

            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Download("CustomerImages", "000001-0")));
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(Folder, "store", "CustomerImages", "1.profile.png")));
        }

        /// <summary>
        /// A request stream that hands out at most two bytes a read, as a network stream may.
        /// </summary>
        private sealed class ChunkedStream : MemoryStream
        {
            public ChunkedStream(byte[] buffer) : base(buffer) { }
            /// <summary>
            /// Both Read overloads are capped so that either one the upload uses gets at most two
            /// bytes a call; five bytes then arrive as 2, 2 and 1, so only reading until the stream
            /// ends gives the whole image.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => base.Read(buffer, offset, Math.Min(count, 2));
            public override int Read(Span<byte> buffer) => base.Read(buffer.Slice(0, Math.Min(buffer.Length, 2)));
        }

        [Fact]
        public void ImageReadInPiecesIsUploadedWhole()
        {
            new UploadCusImageMobile().Upload("000001", 0, new ChunkedStream(new byte[] { 1, 2, 3, 4, 5 }), Model);

            Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, File.ReadAllBytes(Download("CustomerImages", "000001-0")));
        }

        [Fact]
        public void SecondUploadUpdatesTheSameImage()
        {
            Upload("000001", new byte[] { 1 });
            Upload("000001", new byte[] { 2, 2 });

            Assert.Equal(new byte[] { 2, 2 }, File.ReadAllBytes(Download("CustomerImages", "000001-0")));
            // Only one file is left in the folder, so the second upload replaced the image instead
            // of adding one.
            Assert.Equal(new[] { Path.Combine(Folder, "store", "CustomerImages", "1.profile.png") }, Directory.GetFiles(Path.Combine(Folder, "store", "CustomerImages")));
        }

        [Fact]
        public void EmptyImageAndUnknownCustomerAreRefused()
        {
            // An empty stream is refused, and so is customer 999999, which is not in the API data.
            Assert.Throws<DataServiceException>(() => Upload("000001", new byte[0]));
            Assert.Throws<DataServiceException>(() => Upload("999999", new byte[] { 1 }));
        }

        [Fact]
        public void CustomerWithoutImageGivesEmptyFile()
        {
            // Customer 000001 has a null ImageId, and the download gives an existing, empty file
            // rather than an error.
            Assert.Empty(File.ReadAllBytes(Download("CustomerImages", "000001-0")));
        }

        [Fact]
        public void ZippedFolderHoldsTheNamedFilesUnderTheirNewNames()
        {
            WriteFile("store", "Files/docs/a.txt", "A");
            WriteFile("store", "Files/docs/b.txt", "B");

            // The dictionary maps store file names to their names in the archive; b.txt is not
            // listed and is left out of the zip.
            var zip = new DownloadZippedFolder().Download("Files", "docs", new Dictionary<string, string> { ["a.txt"] = "first.txt" });

            using (var archive = ZipFile.OpenRead(zip))
            {
                var entry = Assert.Single(archive.Entries);
                Assert.Equal("first.txt", entry.FullName);
                Assert.Equal("A", new StreamReader(entry.Open()).ReadToEnd());
            }
        }

        [Fact]
        public void DcdFileComesDownAndIsReplacedOnlyWhenTheServerCopyChanged()
        {
            WriteFile("store", "DCDFiles/form.dcd", "v1");
            var path = Download("DCDFiles", "form.dcd");
            Assert.Equal(Path.Combine(Folder, "upload", "DCDFiles", "form.dcd"), path);
            var unchanged = new DateTime(2020, 1, 1);
            // Backdating the local copy shows whether the next download rewrites it: an unchanged
            // store file must leave this time as it is.
            File.SetLastWriteTime(path, unchanged);

            Download("DCDFiles", "form.dcd");
            Assert.Equal(unchanged, File.GetLastWriteTime(path));

            WriteFile("store", "DCDFiles/form.dcd", "v2");
            // Writing v2 changes the store copy, so this download must replace the local file.
            Assert.Equal("v2", File.ReadAllText(Download("DCDFiles", "form.dcd")));
        }

        [Fact]
        public void OrdinaryFileAlreadyDownloadedIsReturnedWithoutTheServer()
        {
            // The store has no note.txt, so the only way to get this path back is from the copy
            // already in the upload folder.
            var local = WriteFile("upload", "Files/note.txt", "local");

            Assert.Equal(local, Download("Files", "note.txt"));
        }

        /// <summary>
        /// The cases are an unknown resource type, an empty name, an image name without the sub
        /// customer id and a name leading out of the folder.
        /// </summary>
        [Theory]
        [InlineData("Unknown", "a.txt")]
        [InlineData("Files", "")]
        [InlineData("CustomerImages", "000001")]
        [InlineData("Files", "../a.txt")]
        public void BadDownloadIsRefused(string resourceType, string fileName)
        {
            Assert.Throws<DataServiceException>(() => Download(resourceType, fileName));
        }

        [Fact]
        public void ZippedFolderOutsideTheUploadFolderIsRefused()
        {
            Assert.Throws<DataServiceException>(() => new DownloadZippedFolder().Download("Files", "..", null));
        }

        [Fact]
        public void UnsetUploadFolderIsRefused()
        {
            // FileUploadPath is static, but the HostTest constructor sets it again for every test,
            // and tests don't run in parallel, so clearing it reaches only this test.
            Utils.FileUploadPath = null;

            Assert.Throws<DataServiceException>(() => Download("Files", "a.txt"));
            Assert.Throws<DataServiceException>(() => new DownloadZippedFolder().Download("Files", "docs", null));
        }
    }
}
