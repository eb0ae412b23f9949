// Stand-in for the ERP API and its app server: collections, tables and settings kept in memory on this machine.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using Milerel.DataServices.Common.ServiceInfoDefinition;
using TIMSS.API.Core;
using TIMSS.Enumerations;
using TIMSS.SqlObjects;

namespace TIMSS
{
    public static class Global
    {
        /// <summary>
        /// A new, empty collection of that name; its filters and Fill read the app server's rows.
        /// </summary>
        public static IBusinessObjectCollection GetCollection(string orgId, string orgUnitId, NamespaceEnum namespaceName, string collectionName)
        {
            return BusinessObjectCollection.Create(collectionName);
        }

        /// <summary>
        /// The entities of the EF model namespace with their properties; each API property has the property's name.
        /// </summary>
        public static ServiceInformation get_ServiceInformation(string assemblyName)
        {
            return new ServiceInformation
            {
                Entities = BusinessObjectCollection.ModelTypes(assemblyName).Select(type => new Entity
                {
                    Name = type.Name,
                    Properties = type.GetProperties().Select(p => new Property { Name = p.Name, APIPropertyName = p.Name }).ToList()
                }).ToList()
            };
        }

        /// <summary>
        /// Runs each request on its table: an insert adds a row of its values, an update changes the rows that
        /// match all its query parameters.
        /// </summary>
        public static void Execute(QueryRequestCollection requests)
        {
            foreach (var request in requests.Select(r => r.Request))
            {
                var rows = App.Rows(request.TableName);
                if (request is UpdateRequest update)
                {
                    foreach (var row in rows.Where(row => App.Matches(row, update.QueryParameters)))
                    {
                        foreach (var value in update.UpdateParameters)
                        {
                            row[value.Key] = value.Value;
                        }
                    }
                }
                else
                {
                    rows.Add(new Dictionary<string, object>(request.QueryParameters));
                }
            }
        }

        /// <summary>
        /// The app server: its rows by collection or table name, and the folder of its file store.
        /// </summary>
        public static class App
        {
            private static Dictionary<string, List<Dictionary<string, object>>> _rows = new Dictionary<string, List<Dictionary<string, object>>>();

            internal static string FileStore { get; private set; }

            public static DateTime ServerDateTime
            {
                get { return DateTime.Now; }
            }

            /// <summary>
            /// Starts afresh from a JSON data file ({ "Customers": [ { "MasterCustomerId": "1", ... } ] }), or empty
            /// when none is named, with its file store in the folder given.
            /// </summary>
            public static void Start(string dataFile, string fileStore)
            {
                _rows = new Dictionary<string, List<Dictionary<string, object>>>();
                FileStore = fileStore;
                if (string.IsNullOrEmpty(dataFile))
                {
                    return;
                }
                using (var data = JsonDocument.Parse(File.ReadAllText(dataFile)))
                {
                    foreach (var collection in data.RootElement.EnumerateObject())
                    {
                        _rows[collection.Name] = collection.Value.EnumerateArray()
                            .Select(row => row.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.ValueKind switch
                            {
                                JsonValueKind.String => (object)p.Value.GetString(),
                                JsonValueKind.Number => p.Value.GetInt64(),
                                _ => null
                            })).ToList();
                    }
                }
            }

            /// <summary>
            /// One past the largest value of the column in the table.
            /// </summary>
            public static long NextNumber(string table, string column)
            {
                return Rows(table).Select(row => Convert.ToInt64(row.GetValueOrDefault(column))).DefaultIfEmpty().Max() + 1;
            }

            internal static List<Dictionary<string, object>> Rows(string name)
            {
                if (!_rows.TryGetValue(name, out var rows))
                {
                    rows = _rows[name] = new List<Dictionary<string, object>>();
                }
                return rows;
            }

            /// <summary>
            /// True when the row holds every condition's value, compared as strings.
            /// </summary>
            internal static bool Matches<T>(Dictionary<string, object> row, IEnumerable<KeyValuePair<string, T>> conditions)
            {
                return conditions.All(c => Convert.ToString(row.GetValueOrDefault(c.Key), CultureInfo.InvariantCulture) == Convert.ToString(c.Value, CultureInfo.InvariantCulture));
            }
        }
    }
}
