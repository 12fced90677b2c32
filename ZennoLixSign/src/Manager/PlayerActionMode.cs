/*
 * Selects which player action is pending: none, export or upgrade.
 */
namespace ZennoLix.Sign.Manager
{
    public enum PlayerActionMode {
        None,
        Export,
        Upgrade
    }
}
