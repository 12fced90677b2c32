using ZennoLix.Sign.Manager.Option;
using ZennoLix.Sign.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace ZennoLix.Sign.UI.Utility.Converter
{
}
