using System.Collections.Generic;
using Cobra.Common.DocumentManagement;

namespace velneVo.Search
{
    /// <summary>
    /// One hit of an archive search: the document's GUID, its file suffix and the values read
    /// from its index fields, by field name.
    /// </summary>
    public class SearchResultItem : ISearchResultItem
    {
        public string Identifier { get; set; }
        public string Suffix { get; set; }
        public Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public void SetValue(string name, object value)
        {
            Values[name] = value;
        }
    }
}
