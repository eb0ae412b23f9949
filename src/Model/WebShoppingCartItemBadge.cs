using System.ComponentModel.DataAnnotations;
using Milerel.DataServices.Common.Interfaces;

namespace Milerel.DataServices.EF.Model.OBNORA
{
    /// <summary>
    /// EF model entity: the badge printed for a shopping cart item.
    /// </summary>
    public class WebShoppingCartItemBadge : BusinessEntity
    {
        [Key]
        public long WebShoppingCartItemId { get; set; }
        public string BadgeName { get; set; }
    }
}
