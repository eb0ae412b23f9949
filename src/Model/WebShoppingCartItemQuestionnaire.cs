using System.ComponentModel.DataAnnotations;
using Milerel.DataServices.Common.Interfaces;

namespace Milerel.DataServices.EF.Model.OBNORA
{
    /// <summary>
    /// EF model entity: the questionnaire answers of a shopping cart item.
    /// </summary>
    public class WebShoppingCartItemQuestionnaire : BusinessEntity
    {
        [Key]
        public long WebShoppingCartItemId { get; set; }
        public string Answers { get; set; }
    }
}
