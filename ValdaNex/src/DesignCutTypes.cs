/*
 * Turns one-character codes into DesignCutType and DesignStatus values; matching is
 * case-sensitive, and any unlisted character yields each enum's Unknow member.
 */
namespace ValdaNex
{
    public static class DesignCutTypes
    {
        public static DesignCutType Parse(char c)
        {
            switch (c)
            {

                case '3': return DesignCutType.Cut3D;
                case 'A': return DesignCutType.S3D;
                // 'D' maps to PDF, the one cut type whose enum entry carries no code letter.
                case 'D': return DesignCutType.PDF;
                case 'F': return DesignCutType.Font;
                case 'K': return DesignCutType.SnapKit;
                case 'P': return DesignCutType.Print;
                case 'T': return DesignCutType.PrintablePattern;
                case 'C': return DesignCutType.CutRegular;
                case 'R': return DesignCutType.Rhinestone;
                case 'S': return DesignCutType.Sketch;

                default:
                    return DesignCutType.Unknow;
            }
        }
    }
    
    /// <summary>
    /// No letter maps to Inactive, so this Parse never returns it; e.g. 'a' yields Unknow.
    /// </summary>
    public static class DesignStatuses
    {
        public static DesignStatus Parse(char c)
        {
            switch (c)
            {
                case 'A': return DesignStatus.Active;
                case 'D': return DesignStatus.Discontinued;
                case 'P': return DesignStatus.PendingApproval;
                case 'X': return DesignStatus.Deleted;

                default:
                    return DesignStatus.Unknow;
            }
        }
        }
}
