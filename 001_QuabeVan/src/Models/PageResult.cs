/*
 * Paging metadata shared by list replies; abstract, so JSON binds into subclasses such as
 * CameraListPageResult. The position flags are read as sent, not computed.
 */
namespace QuabeVan.Models
{
    public abstract class PageResult
    {
        public int pageNumber { get; set; }
        public int pageSize { get; set; }
        public PageSort pageSort { get; set; }
        public string sortDirection { get; set; }
        public bool isFirst { get; set; }
        public bool isLast { get; set; }
        public bool hasNext { get; set; }
        public bool hasPrev { get; set; }

        public int totalRecordCount { get; set; }
        public int totalPageCount { get; set; }
    }
}
