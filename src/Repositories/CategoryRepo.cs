/*
 * Reads category documents from the default collection and returns them either as full
 * CategoryModel objects or as name/value options. Each method runs one N1QL query filtered on type
 * 'category' and a category_type value. The two ticket-form methods fix that value in the query,
 * while the others take it from the caller. Each result row is turned into JSON and back into the
 * model, and rows with no "c" entry, or with data that deserializes to null, are skipped.
 */
using System.Collections.Generic;
using System.Linq;
using Couchbase.Lite;
using Couchbase.Lite.Query;
using Newtonsoft.Json;
using GalvoLin.Models.Core.InvoiceModel;
using GalvoLin.Models;
using GalvoLin.Modules;
using LanlenorDbService.Modules;

namespace GalvoLin.Repositories
{
    public class CategoryRepo
    {
        /// <summary>
        /// This is the default collection of the database from DatabaseModule. It is shared by
        /// every query in the class.
        /// </summary>
        private readonly Collection _collection;
        public CategoryRepo(DatabaseModule databaseModule)
        {
            var database = databaseModule.GetDatabase();
            _collection = database.GetDefaultCollection();
        }

        ////GetAllCategoryKeyword(searchKeyword)
        public List<OptionModel> GetAllCategoryKeyword(string searchKeyword)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            var queryString = $@"
                SELECT * 
                FROM {databaseName} c 
                    WHERE c.category_type = $searchKeyword
                    AND c.type = 'category'
                    ORDER BY c.date DESC
            ";

            using (var query = _collection.CreateQuery(queryString))
            {
                query.Parameters = new Parameters()
                    .SetString("searchKeyword", searchKeyword);
                var results = query.Execute();
                // Each row is turned into a dictionary so the "c" entry can be picked out below.
                var results2 = results.Select(result => result.ToDictionary()).ToList();
                var categories = new List<OptionModel>();

                foreach (var item in results2)
                {
                    if (item.TryGetValue("c", out var catDat) && catDat != null)
                    {
                        // The JSON round trip lets Newtonsoft map the stored keys onto
                        // CategoryModel's properties.
                        string serializedData = JsonConvert.SerializeObject(catDat);
                        CategoryModel catObj = JsonConvert.DeserializeObject<CategoryModel>(serializedData);
                        if (catObj != null)
                        {
                            OptionModel option = new() {Name = catObj.CategoryName ?? string.Empty, Value = catObj.Id ?? string.Empty};
                            categories.Add(option);
                        }
                    }
                }

                return categories;
            }
        }

        //GetAllTags
        public List<CategoryModel> GetAllTags(string type)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            var queryString = $@"
                SELECT c.* 
                FROM {databaseName} c 
                WHERE c.category_type = $type 
                AND c.status = 'Active' 
                AND c.type = 'category'
            ";

            using (var query = _collection.CreateQuery(queryString))
            {
                query.Parameters = new Parameters()
                    .SetString("type", type);
                var results = query.Execute();
                var results2 = results.Select(result => result.ToDictionary()).ToList();
                var categories = new List<CategoryModel>();

                foreach (var item in results2)
                {
                    if (item.TryGetValue("c", out var catDat) && catDat != null)
                    {
                        string serializedData = JsonConvert.SerializeObject(catDat);
                        CategoryModel catObj = JsonConvert.DeserializeObject<CategoryModel>(serializedData);
                        if (catObj != null)
                        {
                            categories.Add(catObj);
                        }
                    }
                }

                return categories;
            }
        }


        ////GetAllCategoryActive
        public List<CategoryModel> GetAllCategoryActive(string type)
        {
            string databaseName = AppConstants.DATABASE_NAME;
            var queryString = $@"
                SELECT c.* 
                FROM {databaseName} c 
                WHERE c.category_type = $type 
                AND c.status = 'Active' 
                AND c.type = 'category'
            ";

            using (var query = _collection.CreateQuery(queryString))
            {
                query.Parameters = new Parameters()
                    .SetString("type", type);
                var results = query.Execute();
                var results2 = results.Select(result => result.ToDictionary()).ToList();
                var categories = new List<CategoryModel>();

                foreach (var item in results2)
                {
                    if (item.TryGetValue("c", out var catDat) && catDat != null)
                    {
                        string serializedData = JsonConvert.SerializeObject(catDat);
                        CategoryModel catObj = JsonConvert.DeserializeObject<CategoryModel>(serializedData);
                        if (catObj != null)
                        {
                            categories.Add(catObj);
                        }
                    }
                }

                return categories;
            }
        }

        //GetAllTicketForms
        public List<CategoryModel> GetAllTicketForms()
        {
            string databaseName = AppConstants.DATABASE_NAME;
            var queryString = $@"
                SELECT c.* 
                FROM {databaseName} c 
                WHERE c.category_type = 'ticket_form' 
                AND c.status = 'Active' 
                AND c.type = 'category'
            ";

            using (var query = _collection.CreateQuery(queryString))
            {
                var results = query.Execute();
                var results2 = results.Select(result => result.ToDictionary()).ToList();
                var categories = new List<CategoryModel>();

                foreach (var item in results2)
                {
                    if (item.TryGetValue("c", out var catDat) && catDat != null)
                    {
                        string serializedData = JsonConvert.SerializeObject(catDat);
                        CategoryModel catObj = JsonConvert.DeserializeObject<CategoryModel>(serializedData);
                        if (catObj != null)
                        {
                            categories.Add(catObj);
                        }
                    }
                }

                return categories;
            }
        }

        //GetAllTicketFormsLink
        public List<CategoryModel> GetAllTicketFormsLink()
        {
            string databaseName = AppConstants.DATABASE_NAME;
            var queryString = $@"
                SELECT c.* 
                FROM {databaseName} c 
                WHERE c.category_type = 'ticket_form_link' 
                AND c.status = 'Active' 
                AND c.type = 'category'
            ";

            using (var query = _collection.CreateQuery(queryString))
            {
                var results = query.Execute();
                var results2 = results.Select(result => result.ToDictionary()).ToList();
                var categories = new List<CategoryModel>();

                foreach (var item in results2)
                {
                    if (item.TryGetValue("c", out var catDat) && catDat != null)
                    {
                        string serializedData = JsonConvert.SerializeObject(catDat);
                        CategoryModel catObj = JsonConvert.DeserializeObject<CategoryModel>(serializedData);
                        if (catObj != null)
                        {
                            categories.Add(catObj);
                        }
                    }
                }

                return categories;
            }
        }

    }

}
