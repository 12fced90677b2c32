using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.Configuration;
using ZennoLix.Sign.Manager.ImageService;
using ZennoLix.Sign.Manager.Option;
using ZennoLix.Sign.Manager.Presentation;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.RS232;
using ZennoLix.Sign.Transitions;
using ZennoLix.Sign.Transitions.TransitionConvert;
using ZennoLix.Sign.Translator;
using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Attribute;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.UI.Devices.USB;
using ZennoLix.Sign.UI.ViewModel;
using ZennoLix.Sign.UI.Windows;
using ZennoLix.Sign.UI.Windows.Helpers;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Utility.Render;
using ZennoLix.Sign.Utility.ValueConverter;
using ZennoLix.Sign.Model.Playloops;
using System.Xml.Serialization;
using SignLib.Constants;
using Microsoft.WindowsAPICodePack.Shell;

namespace ZennoLix.Sign.Synchronizer
{
}
