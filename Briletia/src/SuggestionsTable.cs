/*
 * Rows for suggestions and for remarks, each with text, author and date as strings. Each list is
 * carried under the Table property of its response type.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Briletia
{
    public class SuggestionTable
    {
        public string Suggestions { get; set; }
        public string By { get; set; }
        public string Date { get; set; }
    }

    public class CommentsTable
    {
        public string Remarks { get; set; }
        public string CreatedBy { get; set; }
        public string CreatedDate { get; set; }
    }

    public class SuggestionsRespose
    {
        public List<SuggestionTable> Table { get; set; }
    }

    public class CommentsResponse
    {
        public List<CommentsTable> Table { get; set; }
    }

}
