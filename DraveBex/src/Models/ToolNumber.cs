/*
 * Tool numbers, counted from zero: TOOL1 is 0 and TOOL2 is 1.
 */
namespace DraveBex.Models
{
    public enum ToolNumber
    {
        TOOL1 = 0,
        TOOL2 = 1
    }
}
