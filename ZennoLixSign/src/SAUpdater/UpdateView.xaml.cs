using System.Windows;
using System.Windows.Controls;
using SAUpdater.MUI;

namespace SAUpdater
{
}
