namespace GalvoLin.Helpers
{
    using System.Collections.Generic;
    using System.Linq;
    using Couchbase.Lite;
    using Couchbase.Lite.Query;
    public static class NullToEmptyStringsHelper
    {
        /// <summary>
        /// Reflects over typeof(T), not the runtime type, so properties that exist only on a
        /// derived type are left untouched. Only readable and writable string properties that are
        /// null are changed.
        /// </summary>
        public static void NullToEmptyStrings<T>(T obj)
        {
            var properties = typeof(T).GetProperties();

            foreach (var property in properties)
            {
                if (property.PropertyType == typeof(string) && property.CanRead && property.CanWrite)
                {
                    var value = (string)property.GetValue(obj);
                    if (value == null)
                    {
                        property.SetValue(obj, string.Empty);
                    }
                }
            }
        }

        /// <summary>
        /// Executes a Couchbase Lite query and returns results as a list of dictionaries.
        /// </summary>
        /// <param name="collection">The Couchbase Lite collection to query.</param>
        /// <param name="queryStr">The query string (N1QL or SQL++ syntax).</param>
        /// <returns>List</returns>
        public static List<Dictionary<string, object>> ExecuteQuery(Collection collection, string queryStr)
        {
            // The query is disposed when the method returns, after ToList has read every row.
            using var query = collection.CreateQuery(queryStr);

            var resultSet = query.Execute();

            // The inner ToDictionary copies each row into a new Dictionary. A null result set
            // yields an empty list.
            var results = resultSet?
                .Select(result => result.ToDictionary()
                    .ToDictionary(kvp => kvp.Key, kvp => kvp.Value))
                .ToList();

            return results ?? new List<Dictionary<string, object>>();
        }
    }

}
