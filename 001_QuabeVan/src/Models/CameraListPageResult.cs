/*
 * One page of cameras; the paging fields come from PageResult.
 */
namespace QuabeVan.Models
{
    public class CameraListPageResult : PageResult
    {
        public CameraDetails[] cameraDetailsList { get; set; }
    }
}
