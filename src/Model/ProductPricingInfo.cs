using System.ComponentModel.DataAnnotations;
using Milerel.DataServices.Common.Interfaces;

namespace Milerel.DataServices.EF.Model.OBNORA
{
    /// <summary>
    /// EF model entity: the price of a product.
    /// </summary>
    public class ProductPricingInfo : BusinessEntity
    {
        [Key]
        public long ProductId { get; set; }
        public decimal? Price { get; set; }
    }
}
