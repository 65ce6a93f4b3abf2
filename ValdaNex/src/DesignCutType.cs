namespace ValdaNex
{
    /// <summary>
    /// Members after Unknow are numbered by position, so inserting one renumbers the rest.
    /// </summary>
    public enum DesignCutType
    {
        Unknow = 0,
        Cut3D,          // '3'
        S3D,            // 'A'
        PDF,
        Font,           // 'F'
        SnapKit,        // 'K'
        Print,          // 'P'
        PrintablePattern, // 'T'
        CutRegular,     // 'C'
        Rhinestone,     // 'R'
        Sketch,      // 'S'
    };
}
