namespace DraveBex.ViewModels.Send
{
    /// <summary>
    /// Cut kinds chosen in the action preview: none, cut, edge cut.
    /// </summary>
    public enum CutType
    {
        ct_none,
        ct_cut1,
        ct_edgecut1,
        ct_edgecut2
    }
}
