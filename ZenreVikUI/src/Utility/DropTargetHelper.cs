using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using ComIDataObject = System.Runtime.InteropServices.ComTypes.IDataObject;

namespace ZenreVik.UI.Utility
{
    /// <summary>
    /// Shows the shell's drag image (and a "Replace"/"Add" caption under it) while files from the
    /// Explorer are dragged over the editor, through the shell's drag-drop helper object
    /// (CLSID_DragDropHelper, IDropTargetHelper). Windows only.
    /// </summary>
    public static class DropTargetHelper
    {
        [ComImport, Guid("4657278B-411B-11D2-839A-00C04FD918D0"), InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
        interface IDropTargetHelper
        {
            void DragEnter(IntPtr hwndTarget, ComIDataObject dataObject, ref POINT pt, int effect);
            void DragLeave();
            void DragOver(ref POINT pt, int effect);
            void Drop(ComIDataObject dataObject, ref POINT pt, int effect);
            void Show(bool show);
        }

        [StructLayout(LayoutKind.Sequential)]
        struct POINT { public int X, Y; }

        static readonly Guid CLSID_DragDropHelper = new Guid("4657278A-411B-11D2-839A-00C04FD918D0");
        static IDropTargetHelper _helper;

        static IDropTargetHelper Helper
        {
            get
            {
                if (_helper == null)
                    _helper = (IDropTargetHelper)Activator.CreateInstance(Type.GetTypeFromCLSID(CLSID_DragDropHelper));
                return _helper;
            }
        }

        static POINT ToScreen(Point pt)
        {
            var window = Application.Current.MainWindow;
            var screen = window.PointToScreen(pt);
            return new POINT { X = (int)screen.X, Y = (int)screen.Y };
        }

        /// <summary>The message is shown under the drag image; %1 in it is replaced by insert.</summary>
        public static void DragEnter(Window window, IDataObject data, Point pt, DragDropEffects effects, string message, string insert)
        {
            _set_description(data, effects, message, insert);
            var p = ToScreen(pt);
            Helper.DragEnter(new WindowInteropHelper(window).Handle, (ComIDataObject)data, ref p, (int)effects);
        }

        public static void DragOver(Point pt, DragDropEffects effects)
        {
            var p = ToScreen(pt);
            Helper.DragOver(ref p, (int)effects);
        }

        public static void DragLeave(IDataObject data)
        {
            Helper.DragLeave();
        }

        public static void Drop(IDataObject data, Point pt, DragDropEffects effects)
        {
            var p = ToScreen(pt);
            Helper.Drop((ComIDataObject)data, ref p, (int)effects);
        }

        /// <summary>Writes the shell's DROPDESCRIPTION (type, szMessage[260], szInsert[260]) into the data.</summary>
        static void _set_description(IDataObject data, DragDropEffects effects, string message, string insert)
        {
            var stream = new MemoryStream();
            var writer = new BinaryWriter(stream, Encoding.Unicode);
            int type = effects == DragDropEffects.None ? 0 : (effects & DragDropEffects.Copy) != 0 ? 1 : 2;
            writer.Write(type);
            writer.Write(((message ?? string.Empty).PadRight(260, '\0')).Substring(0, 260).ToCharArray());
            writer.Write(((insert ?? string.Empty).PadRight(260, '\0')).Substring(0, 260).ToCharArray());
            writer.Flush();
            data.SetData("DropDescription", stream);
        }
    }
}
