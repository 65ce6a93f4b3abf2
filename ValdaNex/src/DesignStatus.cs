/*
 * Design lifecycle states, commented with the letters DesignStatuses.Parse reads.
 */
namespace ValdaNex
{
    public enum DesignStatus
    {
        Unknow = 0,
        Active,         // 'A'
        Discontinued,   // 'D'
        Inactive,
        PendingApproval,// 'P'
        Deleted         // 'X'
    };
}
