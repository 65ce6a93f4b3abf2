/*
 * Index comparison outcomes: negative values are failures, zero upward select merge modes.
 */
namespace ValdaNex
{
    public enum CompareIndexResult
    {
        SyncFailed = -2,
        RecoverableError = -1,
        NoMergeRequired,
        MergeFromClient,
        MergeFromServer,
        ThreeWayMerge,
    } ;
}
