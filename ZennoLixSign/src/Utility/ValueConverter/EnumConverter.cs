using System.Windows;

namespace ZennoLix.Sign.Utility.ValueConverter
{
}
