/*
 * Keys naming updater UI texts: update prompts, waiting and link messages, and button labels.
 */
namespace SAUpdater.MUI
{
    public enum Messages
    {
        UpdateFoundMessage,        

        UpdateAvailableMessage,

        UpdateUnAvailableMessage,        

        UpdateWaitMessage,

        UpdateLinkMessage,

        Cancel,

        Download,

        NewVersion
    }
}
