/*
 * Exposes the inherited WebShoppingCartItemBadge entity name, model namespace and GetData
 * unchanged, adding nothing.
 */
using Milerel.DataServices.Common.Interfaces;
using Milerel.DataServices.Common.MilerelAPIIntegration;
namespace Milerel.DataServices.Business.Generated.OBNORA.Entities
{
    public class WebShoppingCartItemBadgeEntityManager : WebShoppingCartItemBadgesEntityManager, IEntityManager
    {
        
    }
}
