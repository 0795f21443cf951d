/*
 * Paging request parameters that default to page 1 with 10 items.
 */
namespace QuasaRio.Utility.CommonModels
{
    public class PageQuery
    {
        public int PageIndex { get; set; } = 1;
        public int PageSize { get; set; } = 10;
    }
}
