// Stand-in for the maker's Sellerix.JqGrid library (not to be had). The real one is a script grid;
// this model feeds ~/Views/Shared/_JqWebGrid.cshtml, a plain server-rendered table.
namespace Sellerix.JqGrid
{
    public class JqGridModel
    {
        public string Id { get; set; }
        public IList<string> Columns { get; set; } = [];

        /// <summary>
        /// One cell a column; an IHtmlContent cell (a link, an input) is written as it is.
        /// </summary>
        public IList<object[]> Rows { get; set; } = [];

        /// <summary>
        /// When set, the table is a form posted here with a Save button.
        /// </summary>
        public string EditUrl { get; set; }
    }
}
