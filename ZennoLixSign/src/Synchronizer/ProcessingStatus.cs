/*
 * Processing states with explicit codes 0x00 to 0x08 in declared order, covering translate, upload
 * and export stages.
 */
namespace ZennoLix.Sign.Synchronizer
{
    public enum ProcessingStatus
    {
        normal=0x00,
        cancel=0x01,
        pending=0x02,
        playlist_translate=0x03,
        playlist_upload=0x04,
        export_processing = 0x05,
        export_success = 0x06,
        export_fail = 0x07,
        Unknown=0x08
      }
}
