namespace DraveBex.Models
{
    /// <summary>
    /// The trays a Curio 2 can carry (names tray_electrostatic / tray_debris, see TraySpec).
    /// </summary>
    public enum TrayType
    {
        Electrostatic,
        Debris
    }
}
