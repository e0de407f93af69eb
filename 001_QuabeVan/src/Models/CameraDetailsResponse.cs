/*
 * Envelope whose single property carries one camera's details from a reply.
 */
namespace QuabeVan.Models
{
    class CameraDetailsResponse
    {
        public CameraDetails cameraDetails { get; set; }
    }

}
