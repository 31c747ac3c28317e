using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Management;

namespace SystemInformation
{
    public static class Wmi
    {
        public static IEnumerable<dynamic> Query(string wql)
        {
            using (var searcher = new ManagementObjectSearcher(wql))
            {
                return searcher.Get().Cast<ManagementBaseObject>().Select(row =>
                {
                    IDictionary<string, object> item = new ExpandoObject();
                    foreach (var property in row.Properties)
                        item[property.Name] = property.Value;
                    return (dynamic)item;
                }).ToList();
            }
        }
    }
}
