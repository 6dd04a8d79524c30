/*
 * Status values for an outcome, with Unknown at -1 below Pending's zero.
 */
namespace Analytics
{
    internal enum ResponseCode
    {
        Unknown = -1,
        Pending = 0,
        Succeeded = 1,
        Failed = 2,
        Retrying = 3,
        Cancelled = 4,
        Expired = 5,
        Rejected = 6
    }
}
