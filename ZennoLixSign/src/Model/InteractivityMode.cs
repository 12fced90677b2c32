/*
 * Interactivity sources: hardware GPIO buttons or audience input.
 */
namespace ZennoLix.Sign.Model
{
    public enum InteractivityMode
    {
        GPIO_BUTTON,
        AUDIENCE
    }
}
