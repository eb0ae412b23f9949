using System.ComponentModel.DataAnnotations;
using Milerel.DataServices.Common.Interfaces;

namespace Milerel.DataServices.EF.Model.OBNORA
{
    /// <summary>
    /// EF model entity: the price of a product for the signed-in customer.
    /// </summary>
    public class ProductYourPriceInfo : BusinessEntity
    {
        [Key]
        public long ProductId { get; set; }
        public decimal? YourPrice { get; set; }
    }
}
