using System.Linq;
using System.Net.Http.Headers;

namespace NetworkFilter {
    public class SiteCategory {
        private const string HeaderResult = "Result";
        private const string HeaderCategoryGroupId = "category-group-id";
        private const string HeaderCategoryGroupName = "category-group-name";
        private const string HeaderSubcategoryId = "subcategory-id";

        public ValidationState ValidationState { get; }
        public int? CategoryGroupId { get; }
        public int? SubcategoryId { get; }
        public string CategoryGroupName { get; }

        internal SiteCategory(HttpResponseHeaders responseHeaders) {
            var headers = responseHeaders.ToDictionary(k => k.Key, v => string.Join(" ", v.Value));

            var headerResult = headers[HeaderResult];
            var headerCategoryGroupId = headers.ContainsKey(HeaderCategoryGroupId) ? headers[HeaderCategoryGroupId] : null;
            var headerSubcategoryId = headers.ContainsKey(HeaderSubcategoryId) ? headers[HeaderSubcategoryId] : null;
            var headerCategoryGroupName = headers.ContainsKey(HeaderCategoryGroupName) ? headers[HeaderCategoryGroupName] : null;


            ValidationState = (ValidationState)int.Parse(headerResult);
            CategoryGroupId = headerCategoryGroupId == null ? default(int?) : int.Parse(headerCategoryGroupId);
            SubcategoryId = headerSubcategoryId == null ? default(int?) : int.Parse(headerSubcategoryId);
            CategoryGroupName = headerCategoryGroupName;
        }

        internal SiteCategory(ValidationState validationState) {
            ValidationState = validationState;
        }
    }
}
