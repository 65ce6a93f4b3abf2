namespace DraveBex.Models
{
    /// <summary>
    /// The media sizes MediaSpec knows (ids media_*).
    /// </summary>
    public enum MediaType
    {
        Automatic,
        PrinterSetting,
        Letter,
        p12x12,
        p15x15,
        p12x24,
        p24x24,
        A3,
        A4,
        A5,
        A6,
        Custom
    }
}
