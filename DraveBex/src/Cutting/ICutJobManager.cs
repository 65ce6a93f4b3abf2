/*
 * Exposes the active cut job and its analytics data.
 */
using DraveBex.ViewModels;

namespace DraveBex.Cutting
{
    public interface ICutJobManager
    {
        CutJob ActiveCutJob { get; }
        AnalyticsData Analytics { get; }

    }
}
