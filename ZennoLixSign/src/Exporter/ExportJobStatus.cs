/*
 * Lists the six states an export job status can take.
 */
namespace ZennoLix.Sign.Exporter
{
    public enum ExportJobStatus
    {
        Waiting,
        Translating,
        Exporting,
        Success,
        Fail,
        Cancel
    }
}
