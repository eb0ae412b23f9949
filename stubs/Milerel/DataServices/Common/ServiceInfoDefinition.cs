// Stand-in for the data-services host framework: the description of a model's entities and their API properties.
using System.Collections.Generic;

namespace Milerel.DataServices.Common.ServiceInfoDefinition
{
    public class ServiceInformation
    {
        public List<Entity> Entities { get; set; }
    }

    public class Entity
    {
        public string Name { get; set; }
        public List<Property> Properties { get; set; }
    }

    public class Property
    {
        public string Name { get; set; }
        public string APIPropertyName { get; set; }
    }
}
