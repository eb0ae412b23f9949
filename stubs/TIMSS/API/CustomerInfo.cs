// Stand-in for the ERP API: the customers collection and a customer's image.
using System.Collections.Generic;
using System.Linq;
using TIMSS.API.Core;

namespace TIMSS.API.CustomerInfo
{
    public class Customers : BusinessObjectCollection
    {
        protected override BusinessObject NewObject()
        {
            return new Customer();
        }
    }

    public class Customer : BusinessObject
    {
        public long? ImageId
        {
            get { return (long?)GetPropertyValue("ImageId"); }
            set { Values["ImageId"] = value; }
        }

        /// <summary>
        /// The BITMAP_IMAGE of the APP_IMAGE row with this customer's IMAGE_ID.
        /// </summary>
        public byte[] GetMyPicture()
        {
            var image = Global.App.Rows("APP_IMAGE").FirstOrDefault(row => Equals(row.GetValueOrDefault("IMAGE_ID"), ImageId));
            return (byte[])image?.GetValueOrDefault("BITMAP_IMAGE");
        }
    }
}
