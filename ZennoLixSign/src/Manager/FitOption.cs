/*
 * Declares three fit options: Fit, Stretch and Shrink.
 */
using System.Windows;

namespace ZennoLix.Sign.Manager
{
    public enum FitOption
    {
        Fit,
        Stretch,
        Shrink
    }
}
