using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Sign.UI.Utility.MultiSelectorBehaviours
{
}
