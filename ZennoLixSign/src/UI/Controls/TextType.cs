/*
 * Input kinds for a text control, from plain text to password.
 */
namespace ZennoLix.Sign.UI.Controls
{
    public enum TextType
    {
        Normal,
        Filename,
        IP,
        AcceptEmpty,
        Password,
    }
}
