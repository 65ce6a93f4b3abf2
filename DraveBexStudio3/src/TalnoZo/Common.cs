namespace TalnoZo
{
    // Named by `using static TalnoZo.Common;` in S3_Shape.cs and S3_ShapeA.cs; nothing in it is called yet.
    public static class Common
    {
    }
}
