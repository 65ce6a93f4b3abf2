/*
 * Four states of a tool check: still detecting, none, found, wrong tool.
 */
namespace DraveBex.Models
{
    public enum ToolDetectionStatus
    {
        DetectingTool,
        NoToolDetected,
        ToolDetected,
        IncorrectToolDetected
    }
}
