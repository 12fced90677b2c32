using ICSharpCode.SharpZipLib.Zip;
using ZennoLix.Sign.Export.Models;
using ZennoLix.Sign.Manager;
using ZennoLix.Sign.Manager.CMSAccess.CMSAccessModel;
using ZennoLix.Sign.Manager.Configuration;
using ZennoLix.Sign.Manager.ImageService;
using ZennoLix.Sign.Manager.LAN;
using ZennoLix.Sign.Manager.Option;
using ZennoLix.Sign.Manager.Playlist;
using ZennoLix.Sign.Manager.PresentationManager;
using ZennoLix.Sign.Manager.Render;
using ZennoLix.Sign.Manager.USBDetector;
using ZennoLix.Sign.Manager.Utility;
using ZennoLix.Sign.Manager.View;
using ZennoLix.Sign.Manager.ViewModel;
using ZennoLix.Sign.Manager.WAN.Uploader;
using ZennoLix.Sign.Manager.WAN.ViewModel;
using ZennoLix.Sign.Manager.ZIP;
using ZennoLix.Sign.Model;
using ZennoLix.Sign.Model.Playloops;
using ZennoLix.Sign.RS232;
using ZennoLix.Sign.Transitions;
using ZennoLix.Sign.Translator.Smil;
using ZennoLix.Sign.Translator.Smil.Element;
using ZennoLix.Sign.Utility;
using ZennoLix.Sign.Utility.Render;
using ZennoLix.Sign.Utility.ValueConverter;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Controls;
using System.Windows.Threading;
using Microsoft.WindowsAPICodePack.Shell;
using Newtonsoft.Json;
using System.Xml.Serialization;
using System.Xml.Schema;


namespace ZennoLix.Sign.Synchronizer
{
}
