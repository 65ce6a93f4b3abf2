namespace DraveBex.Models
{
    /// <summary>
     /// This kept for now - as mat types may be revised in the future with the arrival of new accessory or other variable support.
     /// </summary>
    public enum MatType
    {
        None = 0, // no mat is the default. This enforces that unasigned values are none.
        Protector = 1,
        Portrait = 2,
        Portrait4 = 3, // not in use
        ESPortrait = 4, // not in use
        Cameo12x12 = 5, // no longer supported
        ES12x12 = 6,
        Emboss12x12 = 7,
        Cameo12x24 = 8, // no longer supported
        Cameo15x15 = 9,
        Cameo24x24 = 10
    }        
}
