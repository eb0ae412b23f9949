// Stand-in for the ERP API: business objects and their collections over the app server stand-in's rows.
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using Milerel.DataServices.Common.Interfaces;
using Milerel.DataServices.Common.MilerelAPIIntegration;
using TIMSS.API.Core.Validation;

namespace TIMSS.API.Core
{
    public interface IBusinessObject
    {
        object GetPropertyValue(string propertyName);
    }

    public interface IBusinessObjectCollection
    {
        IDictionary<string, string> Filter { get; }
        List<ValidationIssue> ValidationIssues { get; }
        int Count { get; }
        IBusinessObject this[int index] { get; }
        void Fill();
        void Save();
    }

    /// <summary>
    /// A copy of a row's values, and the app server's row that it was filled from or saved to (null while unsaved).
    /// </summary>
    public class BusinessObject : IBusinessObject
    {
        internal Dictionary<string, object> Values = new Dictionary<string, object>();
        internal Dictionary<string, object> Row;

        public object GetPropertyValue(string propertyName)
        {
            return Values.GetValueOrDefault(propertyName);
        }
    }

    /// <summary>
    /// The business objects of one collection of the app server ("Xs" holds entity X), under a GUID of its own.
    /// A subclass of the collection's name gives its objects their type.
    /// </summary>
    public class BusinessObjectCollection : IBusinessObjectCollection
    {
        private readonly List<BusinessObject> _items = new List<BusinessObject>();
        private readonly string _guid = Guid.NewGuid().ToString("N");
        private string _name;

        public IDictionary<string, string> Filter { get; } = new Dictionary<string, string>();
        public List<ValidationIssue> ValidationIssues { get; } = new List<ValidationIssue>();

        public int Count
        {
            get { return _items.Count; }
        }

        public IBusinessObject this[int index]
        {
            get { return _items[index]; }
        }

        protected virtual BusinessObject NewObject()
        {
            return new BusinessObject();
        }

        /// <summary>
        /// Copies of the rows that match every filter.
        /// </summary>
        public void Fill()
        {
            _items.Clear();
            foreach (var row in Global.App.Rows(_name).Where(row => Global.App.Matches(row, Filter)))
            {
                var item = NewObject();
                item.Row = row;
                item.Values = new Dictionary<string, object>(row);
                _items.Add(item);
            }
        }

        /// <summary>
        /// Writes each object back to its row, adding a row for an unsaved one.
        /// </summary>
        public void Save()
        {
            foreach (var item in _items)
            {
                if (item.Row == null)
                {
                    item.Row = new Dictionary<string, object>();
                    Global.App.Rows(_name).Add(item.Row);
                }
                foreach (var value in item.Values)
                {
                    item.Row[value.Key] = value.Value;
                }
            }
        }

        public static APIReturnCollection Fill(MilerelApiParams apiParams)
        {
            var entityType = EntityType(apiParams.AssemblyName, apiParams.EntityName);
            var collection = Create(entityType.Name + "s");
            foreach (var filter in apiParams.Filter)
            {
                collection.Filter.Add(filter);
            }
            collection.Fill();
            return collection.ToReturnCollection(entityType, collection._guid);
        }

        public static APIReturnCollection DataServicesEntityFromBusinessObjectCollection(IBusinessObjectCollection boc, MilerelApiParams apiParams, string entityGUID)
        {
            return ((BusinessObjectCollection)boc).ToReturnCollection(EntityType(apiParams.AssemblyName, apiParams.EntityName), entityGUID);
        }

        /// <summary>
        /// A new entity, and a collection of its kind holding one new, unsaved object.
        /// </summary>
        public static CreateEntityReturnType CreateNewDataServicesEntity(string entityName, string assemblyName)
        {
            var entity = (BusinessEntity)Activator.CreateInstance(EntityType(assemblyName, entityName));
            var collection = Create(entityName + "s");
            collection._items.Add(collection.NewObject());
            return new CreateEntityReturnType { Entity = entity, EntityGUID = collection._guid, APICollection = collection };
        }

        /// <summary>
        /// Copies the entity into the object with its key, else into the unsaved object, else into a new one; notes
        /// each property left null as missing, and writes the collection to the app server.
        /// </summary>
        public static SaveEntityReturnType Save(BusinessEntity entity, IBusinessObjectCollection boc, string assemblyName, string user)
        {
            var collection = (BusinessObjectCollection)boc;
            var item = collection._items.FirstOrDefault(i => SameKey(i.Values, entity)) ?? collection._items.FirstOrDefault(i => i.Row == null);
            if (item == null)
            {
                item = collection.NewObject();
                collection._items.Add(item);
            }
            foreach (var property in entity.GetType().GetProperties())
            {
                item.Values[property.Name] = property.GetValue(entity);
                if (item.Values[property.Name] == null)
                {
                    collection.ValidationIssues.Add(new BusinessObjectPropertyMissingIssue());
                }
            }
            collection.Save();
            return collection.SaveResult(entity);
        }

        /// <summary>
        /// Removes the object with the entity's key from the collection and from the app server.
        /// </summary>
        public static SaveEntityReturnType Delete(BusinessEntity entity, IBusinessObjectCollection boc, string assemblyName)
        {
            var collection = (BusinessObjectCollection)boc;
            collection._items.RemoveAll(item => SameKey(item.Values, entity));
            Global.App.Rows(collection._name).RemoveAll(row => SameKey(row, entity));
            return collection.SaveResult(entity);
        }

        internal static BusinessObjectCollection Create(string name)
        {
            var type = typeof(BusinessObjectCollection).Assembly.GetTypes().FirstOrDefault(t => t.Name == name && t.IsSubclassOf(typeof(BusinessObjectCollection)));
            var collection = (BusinessObjectCollection)Activator.CreateInstance(type ?? typeof(BusinessObjectCollection));
            collection._name = name;
            return collection;
        }

        /// <summary>
        /// The EF model's entity types in that namespace, found in the loaded assemblies built on this one.
        /// </summary>
        internal static IEnumerable<Type> ModelTypes(string modelNamespace)
        {
            var stubs = typeof(BusinessEntity).Assembly.GetName().Name;
            return AppDomain.CurrentDomain.GetAssemblies()
                .Where(a => !a.IsDynamic && a.GetReferencedAssemblies().Any(r => r.Name == stubs))
                .SelectMany(a => a.GetTypes())
                .Where(t => t.Namespace == modelNamespace && t.IsSubclassOf(typeof(BusinessEntity)));
        }

        private static Type EntityType(string modelNamespace, string entityName)
        {
            return ModelTypes(modelNamespace).FirstOrDefault(t => t.Name == entityName)
                ?? throw new ArgumentException(string.Format("Entity {0} is not in {1}.", entityName, modelNamespace));
        }

        private static bool SameKey(Dictionary<string, object> values, BusinessEntity entity)
        {
            var key = entity.GetType().GetProperties().First(p => p.IsDefined(typeof(KeyAttribute), true));
            return Equals(values.GetValueOrDefault(key.Name), key.GetValue(entity));
        }

        private APIReturnCollection ToReturnCollection(Type entityType, string entityGUID)
        {
            var entities = new List<BusinessEntity>();
            foreach (var item in _items)
            {
                var entity = (BusinessEntity)Activator.CreateInstance(entityType);
                foreach (var property in entityType.GetProperties().Where(p => item.Values.ContainsKey(p.Name)))
                {
                    property.SetValue(entity, item.Values[property.Name]);
                }
                entities.Add(entity);
            }
            return new APIReturnCollection { Entities = entities, EntityGUID = entityGUID, APICollection = this };
        }

        private SaveEntityReturnType SaveResult(BusinessEntity entity)
        {
            return new SaveEntityReturnType { Entity = entity, EntityGUID = _guid, APICollection = this };
        }
    }
}

namespace TIMSS.API.Core.Validation
{
    public class ValidationIssue
    {
    }

    public class BusinessObjectPropertyMissingIssue : ValidationIssue
    {
    }
}
