namespace DraveBex.Studio3
{
    /// <summary>
    /// Data of a S3_ShapeBezierPoint: the point, its two optional handles (offsets from the point),
    /// the selection flag and the smoothness.
    /// </summary>
    public class S3_ShapeBezierPoint_Props
    {
        public S3_Vertex point = new S3_Vertex();
        public S3_Vertex control1_offset;
        public S3_Vertex control2_offset;
        public bool selected;
        public byte smoothness;

        public S3_ShapeBezierPoint_Props() { }
    }
}
