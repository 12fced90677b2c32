/*
 * Declares job states and job types; job type values start at one, so zero names no type.
 */
namespace ZennoLix.Sign.Manager
{
    public enum JobState
    {
        None,
        Pending,
        Executing,
        Completed,
        Failed,
        Canceled
    }

    public enum JobType
    {
        Locate = 1,
        Export,
        Configure,
        Upgrade,
        Reboot,
        SetWAN
    }
}
