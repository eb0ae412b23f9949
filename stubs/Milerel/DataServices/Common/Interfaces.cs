// Stand-in for the data-services host framework: the contracts that the generated business layer fills.
using Milerel.DataServices.Common.MilerelAPIIntegration;
using Milerel.Persistence;

namespace Milerel.DataServices.Common.Interfaces
{
    /// <summary>
    /// Base of every EF model entity.
    /// </summary>
    public abstract class BusinessEntity
    {
    }

    public interface IEntityManager
    {
        string EFModelNamespace { get; }
        string EntityName { get; }
        APIReturnCollection GetData(MilerelApiParams apiParams, object BOC, string entityGUID);
    }

    public interface IServiceOperationManager
    {
        BusinessEntity DoProcess(IBocStateProvider StateMgr, BusinessEntity o);
    }
}
