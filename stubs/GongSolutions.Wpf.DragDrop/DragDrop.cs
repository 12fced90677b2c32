// Stand-in for the drag-and-drop library gong-wpf-dragdrop (assembly GongSolutions.Wpf.DragDrop),
// which is not served here. Own code written from the callers in the program (Page_Schedule, Page_Main,
// WrapPlayloop): the attached properties IsDragSource / IsDropTarget / DropHandler, IDropTarget,
// IDropInfo, IDragInfo, DefaultDropHandler (offers a reorder within one list, ExtractData) and the adorner types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace GongSolutions.Wpf.DragDrop
{
    public interface IDropTarget
    {
        void DragOver(IDropInfo dropInfo);
        void Drop(IDropInfo dropInfo);
    }

    public interface IDragInfo
    {
        object Data { get; }
        UIElement VisualSource { get; }
    }

    public interface IDropInfo
    {
        object Data { get; }
        IDragInfo DragInfo { get; }
        UIElement VisualTarget { get; }
        object TargetItem { get; }
        IEnumerable TargetCollection { get; }
        int InsertIndex { get; }
        DragDropEffects Effects { get; set; }
        Type DropTargetAdorner { get; set; }
    }

    public class DragInfo : IDragInfo
    {
        public object Data { get; set; }
        public UIElement VisualSource { get; set; }
    }

    public class DropInfo : IDropInfo
    {
        /// <summary>A drag started by this library carries its DragInfo; any other drag (files from the shell) has none and its data is the IDataObject.</summary>
        public DropInfo(DragEventArgs e, UIElement target, DragInfo dragInfo)
        {
            DragInfo = dragInfo;
            Data = dragInfo != null ? dragInfo.Data : e.Data;
            VisualTarget = target;
            var itemsControl = target as ItemsControl;
            if (itemsControl == null)
                return;
            TargetCollection = itemsControl.ItemsSource ?? itemsControl.Items;
            InsertIndex = itemsControl.Items.Count;
            var hit = target.InputHitTest(e.GetPosition(target)) as DependencyObject;
            var container = hit == null ? null : ItemsControl.ContainerFromElement(itemsControl, hit) as FrameworkElement;
            if (container == null)
                return;
            TargetItem = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
            TargetContainer = container;
            InsertIndex = itemsControl.ItemContainerGenerator.IndexFromContainer(container);
            // Only the vertical position decides whether the drop goes before or after the item
            // under the mouse; the library also weighs the horizontal position in lists laid out
            // sideways.
            if (e.GetPosition(container).Y > container.ActualHeight / 2)
                InsertIndex++;
        }

        public object Data { get; private set; }
        public IDragInfo DragInfo { get; private set; }
        public UIElement VisualTarget { get; private set; }
        public object TargetItem { get; private set; }
        public FrameworkElement TargetContainer { get; private set; }
        public IEnumerable TargetCollection { get; private set; }
        public int InsertIndex { get; private set; }
        public DragDropEffects Effects { get; set; }
        public Type DropTargetAdorner { get; set; }
    }

    /// <summary>Offers a move within the list the items came from (DragOver); anything else is refused.</summary>
    public class DefaultDropHandler : IDropTarget
    {
        public static IEnumerable ExtractData(object data)
        {
            if (data is IEnumerable && !(data is string))
                return (IEnumerable)data;
            return new[] { data };
        }

        /// <summary>
        /// The library's default handler also accepts items dragged from another list when the
        /// target collection can hold their type, and offers Copy instead of Move while Ctrl is
        /// held. This one offers only Move, and only when the drag began through this library on
        /// the very element it is over and the target list can grow.
        /// </summary>
        public virtual void DragOver(IDropInfo dropInfo)
        {
            var list = dropInfo.TargetCollection as IList;
            if (dropInfo.DragInfo != null && dropInfo.DragInfo.VisualSource == dropInfo.VisualTarget
                && list != null && !list.IsReadOnly && !list.IsFixedSize)
            {
                dropInfo.Effects = DragDropEffects.Move;
                dropInfo.DropTargetAdorner = DropTargetAdorners.Insert;
            }
        }

        /// <summary>Every drop target of the program binds its own handler, which does the drop.</summary>
        public virtual void Drop(IDropInfo dropInfo) { }
    }

    public static class DropTargetAdorners
    {
        public static Type Highlight { get { return typeof(DropTargetHighlightAdorner); } }
        public static Type Insert { get { return typeof(DropTargetInsertionAdorner); } }
        public static Type DropFile { get { return typeof(DropTargetHighlightAdorner); } }
    }

    public abstract class DropTargetAdorner : Adorner
    {
        protected DropTargetAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement)
        {
            DropInfo = dropInfo;
            IsHitTestVisible = false;
        }
        public DropInfo DropInfo { get; private set; }
    }

    /// <summary>Frames the item under the mouse (or the whole target).</summary>
    public class DropTargetHighlightAdorner : DropTargetAdorner
    {
        public DropTargetHighlightAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement, dropInfo) { }

        protected override void OnRender(DrawingContext dc)
        {
            FrameworkElement element = DropInfo.TargetContainer ?? (FrameworkElement)AdornedElement;
            var origin = element.TranslatePoint(new Point(), AdornedElement);
            dc.DrawRectangle(null, new Pen(SystemColors.HighlightBrush, 2), new Rect(origin, element.RenderSize));
        }
    }

    /// <summary>Draws a line where the items will be inserted.</summary>
    public class DropTargetInsertionAdorner : DropTargetAdorner
    {
        public DropTargetInsertionAdorner(UIElement adornedElement, DropInfo dropInfo) : base(adornedElement, dropInfo) { }

        protected override void OnRender(DrawingContext dc)
        {
            var target = (FrameworkElement)AdornedElement;
            double y = 0;
            var itemsControl = target as ItemsControl;
            if (itemsControl != null && itemsControl.Items.Count > 0)
            {
                int index = Math.Min(DropInfo.InsertIndex, itemsControl.Items.Count - 1);
                var container = itemsControl.ItemContainerGenerator.ContainerFromIndex(index) as FrameworkElement;
                if (container != null)
                {
                    y = container.TranslatePoint(new Point(), target).Y;
                    if (DropInfo.InsertIndex >= itemsControl.Items.Count)
                        y += container.ActualHeight;
                }
            }
            dc.DrawLine(new Pen(SystemColors.HighlightBrush, 2), new Point(0, y), new Point(target.ActualWidth, y));
        }
    }

    public static class DragDrop
    {
        static readonly IDropTarget _defaultDropHandler = new DefaultDropHandler();
        public static IDropTarget DefaultDropHandler { get { return _defaultDropHandler; } }

        public static readonly DependencyProperty IsDragSourceProperty = DependencyProperty.RegisterAttached(
            "IsDragSource", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDragSourceChanged));
        public static bool GetIsDragSource(UIElement target) { return (bool)target.GetValue(IsDragSourceProperty); }
        public static void SetIsDragSource(UIElement target, bool value) { target.SetValue(IsDragSourceProperty, value); }

        public static readonly DependencyProperty IsDropTargetProperty = DependencyProperty.RegisterAttached(
            "IsDropTarget", typeof(bool), typeof(DragDrop), new UIPropertyMetadata(false, IsDropTargetChanged));
        public static bool GetIsDropTarget(UIElement target) { return (bool)target.GetValue(IsDropTargetProperty); }
        public static void SetIsDropTarget(UIElement target, bool value) { target.SetValue(IsDropTargetProperty, value); }

        public static readonly DependencyProperty DropHandlerProperty = DependencyProperty.RegisterAttached(
            "DropHandler", typeof(IDropTarget), typeof(DragDrop));
        public static IDropTarget GetDropHandler(UIElement target) { return (IDropTarget)target.GetValue(DropHandlerProperty); }
        public static void SetDropHandler(UIElement target, IDropTarget value) { target.SetValue(DropHandlerProperty, value); }

        const string DataFormat = "GongSolutions.Wpf.DragDrop";
        static Point _dragStart;
        static object _dragItem;
        static ListBox _clickedList;
        static DragInfo _dragInfo;
        static Adorner _adorner;

        static void IsDragSourceChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.PreviewMouseLeftButtonDown -= DragSource_MouseDown;
            element.PreviewMouseLeftButtonUp -= DragSource_MouseUp;
            element.PreviewMouseMove -= DragSource_MouseMove;
            if ((bool)e.NewValue)
            {
                element.PreviewMouseLeftButtonDown += DragSource_MouseDown;
                element.PreviewMouseLeftButtonUp += DragSource_MouseUp;
                element.PreviewMouseMove += DragSource_MouseMove;
            }
        }

        static void IsDropTargetChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var element = (UIElement)d;
            element.DragOver -= DropTarget_DragOver;
            element.DragLeave -= DropTarget_DragLeave;
            element.Drop -= DropTarget_Drop;
            if ((bool)e.NewValue)
            {
                element.AllowDrop = true;
                element.DragOver += DropTarget_DragOver;
                element.DragLeave += DropTarget_DragLeave;
                element.Drop += DropTarget_Drop;
            }
        }

        /// <summary>The innermost ItemsControl under the mouse within the source, and the item there.</summary>
        static ItemsControl FindItemsControl(UIElement source, DependencyObject hit, out object item)
        {
            item = null;
            for (var d = hit; d != null; d = d is Visual ? VisualTreeHelper.GetParent(d) : null)
            {
                var itemsControl = d as ItemsControl;
                if (itemsControl != null && !(d is MenuItem))
                {
                    var container = ItemsControl.ContainerFromElement(itemsControl, hit);
                    if (container != null)
                        item = itemsControl.ItemContainerGenerator.ItemFromContainer(container);
                    return itemsControl;
                }
                if (d == source) break;
            }
            return null;
        }

        static void DragSource_MouseDown(object sender, MouseButtonEventArgs e)
        {
            _dragItem = null;
            var hit = e.OriginalSource as DependencyObject;
            // A click on a scroll bar or a button inside the item starts no drag.
            for (var d = hit; d != null && d != sender; d = d is Visual ? VisualTreeHelper.GetParent(d) : null)
                if (d is ScrollBar || d is ButtonBase || d is TextBoxBase) return;
            object item;
            var listBox = FindItemsControl((UIElement)sender, hit, out item) as ListBox;
            if (item == null || item == DependencyProperty.UnsetValue) return;
            _dragItem = item;
            _dragStart = e.GetPosition((IInputElement)sender);
            // A plain click on one of several selected items keeps the selection, so that all of
            // them can be dragged; if no drag follows, the click selects that item alone (MouseUp).
            _clickedList = null;
            if (listBox != null && listBox.SelectedItems.Count > 1 && listBox.SelectedItems.Contains(item)
                && Keyboard.Modifiers == ModifierKeys.None)
            {
                _clickedList = listBox;
                e.Handled = true;
            }
        }

        static void DragSource_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (_clickedList != null && _dragItem != null)
            {
                _clickedList.SelectedItems.Clear();
                _clickedList.SelectedItems.Add(_dragItem);
            }
            _clickedList = null;
            _dragItem = null;
        }

        static void DragSource_MouseMove(object sender, MouseEventArgs e)
        {
            if (_dragItem == null || e.LeftButton != MouseButtonState.Pressed) return;
            var source = (UIElement)sender;
            var delta = e.GetPosition(source) - _dragStart;
            if (Math.Abs(delta.X) < SystemParameters.MinimumHorizontalDragDistance
                && Math.Abs(delta.Y) < SystemParameters.MinimumVerticalDragDistance)
                return;
            object item;
            var itemsControl = FindItemsControl(source, e.OriginalSource as DependencyObject, out item) ?? source as ItemsControl;
            var selector = itemsControl as ListBox;
            object data = _dragItem;
            if (selector != null && selector.SelectedItems.Count > 1 && selector.SelectedItems.Contains(_dragItem))
            {
                // Several selected items travel as one list typed by their common class.
                var items = selector.SelectedItems.Cast<object>().ToList();
                var type = items[0].GetType();
                while (items.Any(i => !type.IsInstanceOfType(i))) type = type.BaseType;
                var list = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(type));
                foreach (var i in items) list.Add(i);
                data = list;
            }
            _dragInfo = new DragInfo
            {
                Data = data,
                VisualSource = (UIElement)itemsControl ?? source
            };
            _dragItem = null;
            _clickedList = null;
            try
            {
                System.Windows.DragDrop.DoDragDrop(source, new DataObject(DataFormat, data), DragDropEffects.Copy | DragDropEffects.Move);
            }
            finally
            {
                _dragInfo = null;
                RemoveAdorner();
            }
        }

        static DropInfo Handle(object sender, DragEventArgs e, out IDropTarget handler)
        {
            var target = (UIElement)sender;
            var dragInfo = e.Data.GetDataPresent(DataFormat) ? _dragInfo : null;
            var dropInfo = new DropInfo(e, target, dragInfo);
            // A target with no DropHandler of its own falls back to the stub's default handler,
            // whose Drop is empty, so dropping there changes no collection; the library's default
            // handler inserts the dropped items at InsertIndex and, for a move, removes them from
            // the source list.
            handler = GetDropHandler(target) ?? DefaultDropHandler;
            handler.DragOver(dropInfo);
            return dropInfo;
        }

        static void DropTarget_DragOver(object sender, DragEventArgs e)
        {
            IDropTarget handler;
            var dropInfo = Handle(sender, e, out handler);
            RemoveAdorner();
            if (dropInfo.Effects != DragDropEffects.None && dropInfo.DropTargetAdorner != null)
            {
                var layer = AdornerLayer.GetAdornerLayer(dropInfo.VisualTarget);
                if (layer != null)
                {
                    _adorner = (Adorner)Activator.CreateInstance(dropInfo.DropTargetAdorner, dropInfo.VisualTarget, dropInfo);
                    layer.Add(_adorner);
                }
            }
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        static void DropTarget_DragLeave(object sender, DragEventArgs e)
        {
            RemoveAdorner();
        }

        static void DropTarget_Drop(object sender, DragEventArgs e)
        {
            IDropTarget handler;
            var dropInfo = Handle(sender, e, out handler);
            RemoveAdorner();
            if (dropInfo.Effects != DragDropEffects.None)
                handler.Drop(dropInfo);
            e.Effects = dropInfo.Effects;
            e.Handled = true;
        }

        static void RemoveAdorner()
        {
            if (_adorner == null) return;
            var layer = VisualTreeHelper.GetParent(_adorner) as AdornerLayer;
            if (layer != null) layer.Remove(_adorner);
            _adorner = null;
        }
    }
}

namespace GongSolutions.Wpf.DragDrop.Utilities
{
    public static class ItemsControlExtensions
    {
        /// <summary>Selects the item (null clears the selection) in any kind of ItemsControl.</summary>
        public static void SetSelectedItem(this ItemsControl itemsControl, object item)
        {
            var listBox = itemsControl as ListBox;
            if (listBox != null && listBox.SelectionMode != SelectionMode.Single)
            {
                listBox.SelectedItems.Clear();
                if (item != null) listBox.SelectedItems.Add(item);
                return;
            }
            var selector = itemsControl as Selector;
            if (selector != null)
                selector.SelectedItem = item;
        }
    }
}
