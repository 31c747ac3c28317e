/*
 * Holds the web category list for a profile, where each Category pairs a numeric id and a name
 * with its is_blocked flag.
 */
using System;
using System.Collections.Generic;

namespace RemoteServer.Core.Model
{
    [Serializable]
    public class CategoriesList
    {
        public List<Category> categories_list { get; set; }

        public CategoriesList(List<Category> categoriesList)
        {
            categories_list = categoriesList;
        }
    }

    [Serializable]
    public class Category
    {
        /// <summary>
        /// A non-nullable int, so a missing id reads as 0 instead of null.
        /// </summary>
        public int category_id { get; set; }
        public string name { get; set; }
        public bool is_blocked { get; set; }

        public Category(int categoryId, string name, bool isBlocked)
        {
            category_id = categoryId;
            this.name = name;
            is_blocked = isBlocked;
        }
    }
}
