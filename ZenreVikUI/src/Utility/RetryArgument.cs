using System;
using ZennoLix.Sign.Manager;

namespace ZenreVik.UI.Utility
{
    /// <summary>Commands.RetryExport's parameter for one player: what to do again and to whom.</summary>
    public class RetryArgument
    {
        public PlayerActionMode Mode { get; set; }

        public Guid PlayerId { get; set; }
    }
}
