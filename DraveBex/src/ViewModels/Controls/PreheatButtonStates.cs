namespace DraveBex.ViewModels.Controls
{
    /// <summary>
    /// States of the heat pen preheat button (XAML triggers compare the names).
    /// </summary>
    public enum PreheatButtonStates
    {
        Ready,
        Heating,
        Heated,
        Insert
    }
}
