/*
 * Plain data holder for a design's id, order id, file type and image URL.
 */
namespace ValdaNex
{
    public class DesignData
    {
        public string Id { get; set; }
        public string OrderId { get; set; }
        public string FileType { get; set; }
        public string ImageUrl { get; set; }
    }
}
