// Stand-in for the data-services host framework: what passes between it and the ERP API.
using System.Collections.Generic;
using Milerel.DataServices.Common.Interfaces;

namespace Milerel.DataServices.Common.MilerelAPIIntegration
{
    public class MilerelApiParams
    {
        /// <summary>The EF model namespace that the entities are taken from.</summary>
        public string AssemblyName { get; set; }
        /// <summary>The entity asked for, named by the host.</summary>
        public string EntityName { get; set; }
        /// <summary>Property name and value that every row filled must match.</summary>
        public Dictionary<string, string> Filter { get; } = new Dictionary<string, string>();
    }

    public class APIReturnCollection
    {
        public List<BusinessEntity> Entities { get; set; }
        public string EntityGUID { get; set; }
        public object APICollection { get; set; }
    }

    public class CreateEntityReturnType
    {
        public BusinessEntity Entity { get; set; }
        public string EntityGUID { get; set; }
        public object APICollection { get; set; }
    }

    public class SaveEntityReturnType : CreateEntityReturnType
    {
    }
}
