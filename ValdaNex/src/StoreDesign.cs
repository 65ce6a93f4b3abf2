/*
 * Plain data for a store design: numeric id, cut type, file name and type, price and status.
 */
namespace ValdaNex
{
    public class StoreDesign
    {
        public long Id { get; set; }
        public DesignCutType CutType { get; set; }
        public string Filename { get; set; }
        public string FileType { get; set; }
        public float Price { get; set; }
        public DesignStatus Status { get; set; }
    }
}
