/*
 * Predicate over CloudEntry values that also reports whether it targets an id.
 */
namespace ValdaNex
{
    public interface ICloudEntryFilter
    {
        bool Match(CloudEntry entry);

        bool HasId { get; }
    }
}
