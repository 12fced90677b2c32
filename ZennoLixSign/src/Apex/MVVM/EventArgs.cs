using System.Windows;

namespace Apex.MVVM
{
}
