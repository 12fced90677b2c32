/*
 * Declares two command event handler delegate types, each taking a sender and a typed argument
 * object.
 */
namespace Apex.MVVM
{
    public delegate void CancelCommandEventHandler(object sender, CancelCommandEventArgs args);

    public delegate void CommandEventHandler(object sender, CommandEventArgs args);
}
