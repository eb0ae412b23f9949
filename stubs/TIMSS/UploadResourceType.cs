// Stand-in for the ERP app server: the kinds of file that its file store keeps, each in a folder of its name.
namespace TIMSS.Server.BusinessMessages.FileUploadDownload
{
    public enum UploadResourceType
    {
        CustomerImages,
        WorkflowData,
        DCDFiles,
        Files
    }
}
