/*
 * States a player's connection can be in, including credential and registration problems.
 */
namespace ZennoLix.Sign.Manager
{
    public enum OnlineState { Online, Idle, InvalidPassword, Validating, Missing, HasBeenUnregistered }
}
