/*
 * Lists the outcomes a backup step can report, from not started through failure.
 */
namespace ZennoLix.Sign.Manager.Backup
{
    public enum BackupStatus
    {
        None, InProgress, Duplicate, Skip, Warning, Success, Fail
    }
}
