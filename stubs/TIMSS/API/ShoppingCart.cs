// Stand-in for the ERP API: the shopping cart item workflows collection and a workflow's attachment.
using System.IO;
using TIMSS.API.Core;

namespace TIMSS.API.ShoppingCart
{
    public class WebShoppingCartItemWorkflows : BusinessObjectCollection
    {
        protected override BusinessObject NewObject()
        {
            return new WebShoppingCartItemWorkflow();
        }
    }

    public class WebShoppingCartItemWorkflow : BusinessObject
    {
        /// <summary>
        /// The bytes of the file saved as the attachment, whose path WorkflowData holds; null without one.
        /// </summary>
        public byte[] GetWorkflowData()
        {
            var file = (string)GetPropertyValue("WorkflowData");
            return string.IsNullOrEmpty(file) ? null : File.ReadAllBytes(file);
        }
    }
}
