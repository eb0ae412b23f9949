using System.ComponentModel.DataAnnotations;
using Milerel.DataServices.Common.Interfaces;

namespace Milerel.DataServices.EF.Model.OBNORA
{
    /// <summary>
    /// EF model entity: the workflow of a shopping cart item; WorkflowData names its attachment.
    /// </summary>
    public class WebShoppingCartItemWorkflow : BusinessEntity
    {
        [Key]
        public long WebShoppingCartItemId { get; set; }
        public string WorkflowData { get; set; }
    }
}
