using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Sign.Manager.UI.Controls
{
}
