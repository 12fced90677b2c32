/*
 * Works around WPF popups that drift from their targets when the window moves or a surrounding
 * ScrollViewer scrolls. Setting the attached LoadEvent property on a Popup hooks its Loaded and
 * Unloaded events, and loaded popups are kept in a shared static pool with the border whose
 * opacity is toggled. The first popup loaded into an empty pool supplies the parent Window and
 * ScrollViewer that all popups share. Window moves and scrolling nudge each popup's offset by +1
 * and -1 to force repositioning; scrolling also hides the borders and restarts a 200 ms timer
 * whose tick shows the popups inside the viewport again. UIHelper supplies the tree walks, and
 * RegexValidator checks bound text against a pattern.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Threading;

namespace ZennoLix.Sign.Utility.DataValidator
{
    /// <summary>
    /// Popup element occurred a side-effect of adjusting the offset position automatically
    /// after calling ShowWindow. Especially, the side-effect is found at external monitor case
    /// or second/third monitor case
    /// 
    /// Following code is a solution fix of popup layout , The code example as : 
    /// C# w/ WPF - Creating popup windows with fixed Size https://stackoverflow.com/a/55196829/8214224
    /// Wrap window popups around a FrameControl https://xman.codeplex.com/SourceControl/latest#XManPC/Framework/Wrappers/FrameControl.cs
    /// </summary>
    public static class AttachedHelper
    {

        /// <summary>
        /// Do not create a property named LoadEvent, just name LoadEventProperty.
        /// If another attribute is named LoadEvent, that doesn't include EventProperty at the right end of the string,
        /// XAML parser is not able to recognize it correctly.
        /// Instead, it is parsed as a RoutedEvent object, by the behavior of StaticExtension .
        /// </summary>
        public static readonly DependencyProperty LoadEventProperty = DependencyProperty.RegisterAttached(
            "LoadEvent",
            typeof(RoutedEvent),
            typeof(AttachedHelper),
            new FrameworkPropertyMetadata()
            {
                DefaultValue = null,
                PropertyChangedCallback = new PropertyChangedCallback(OnEventPropertyChanged)
            }
        );

        /// <summary>
        /// Standard attached-property accessors that let XAML set LoadEvent.
        /// </summary>
        public static RoutedEvent GetLoadEvent(DependencyObject obj)
        {
            return (RoutedEvent)obj.GetValue(LoadEventProperty);
        }

        public static void SetLoadEvent(DependencyObject obj, RoutedEvent value)
        {
            obj.SetValue(LoadEventProperty, value);
        }

        /// <summary>
        /// Only Popup targets are wired. The property's value is never read; a change on a Popup
        /// only subscribes the Loaded and Unloaded handlers.
        /// </summary>
        private static void OnEventPropertyChanged(DependencyObject obj, DependencyPropertyChangedEventArgs args)
        {
            UIElement element = obj as UIElement;
            if (null != element)
            {
                Popup popup = element as Popup;

                if (null == popup)
                    return;

                popup.Loaded += new RoutedEventHandler(popupElement_Loaded);
                popup.Unloaded += new RoutedEventHandler(popupElement_Unloaded);
            }
        }

        /// <summary>
        /// Maps each loaded popup to the border that is faded while scrolling; the value may be
        /// null. The window, scroller and timer below are shared by every popup in the pool.
        /// </summary>
        private static ConcurrentDictionary<UIElement, Border> _pool = new ConcurrentDictionary<UIElement, Border>();
        private static Window _parentWindow = null;
        private static ScrollViewer _parentScroller = null;
        private static DispatcherTimer _scrollTimer = new DispatcherTimer();

        private static void popupElement_Unloaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Popup popup = sender as Popup;
                if (null != popup)
                {
                    Border removedBorder = null;
                    _pool.TryRemove(popup, out removedBorder);
                }

                // When the last popup leaves, the handlers are detached and the timer stopped, and
                // the references are cleared so the next first popup resolves its parents again.
                if (_pool.Count == 0)
                {
                    if (null != _parentWindow)
                    {
                        _parentWindow.LocationChanged -= parentWindow_LocationChanged;
                    }

                    if (null != _parentScroller)
                    {
                        _parentScroller.ScrollChanged -= parentScrollViewer_ScrollChanged;
                    }

                    if (null != _scrollTimer)
                    {
                        _scrollTimer.Stop();
                    }

                    _parentWindow = null;
                    _parentScroller = null;
                }
            }
            catch (Exception) { }
        }

        private static void popupElement_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Popup popup = sender as Popup;
                Border popupBorder = null;

                // Only the first popup loaded into an empty pool looks up the parents; later
                // popups reuse them.
                if ( _pool.Count == 0)
                {
                    _parentWindow = popup.TryFindParent<Window>();
                    if (null != _parentWindow)
                    {
                        _parentWindow.LocationChanged += parentWindow_LocationChanged;
                    }

                    _parentScroller = popup.TryFindParent<ScrollViewer>();
                    if (null != _parentScroller)
                    {
                        _parentScroller.ScrollChanged += parentScrollViewer_ScrollChanged;

                        if (null == _scrollTimer)
                        {
                            _scrollTimer = new DispatcherTimer();
                        }
                        else
                        {
                            // Removing Tick before adding it again keeps a single handler on the
                            // shared timer across setups.
                            _scrollTimer.Tick -= _scrollTimer_Tick;
                        }
                        _scrollTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                        _scrollTimer.Tick += _scrollTimer_Tick;
                    }
                }

                /* <Popup>
                 *   <Border>
                 *      <Border x:Name="SelectedPopup">
                 */
                if (null != popup.Child && popup.Child is Border)
                {
                    // Takes the inner Border when two are nested, otherwise the outer one. If the
                    // popup's child is not a Border, the value stays null and the popup is nudged
                    // but never faded.
                    popupBorder = popup.Child as Border;

                    if (null != popupBorder.Child && popupBorder.Child is Border)
                    {
                        popupBorder = popupBorder.Child as Border;
                    }
                }

                // A popup that is already in the pool is not added a second time.
                if (!_pool.Keys.Contains(popup))
                {
                    _pool.TryAdd(popup, popupBorder);
                }
            }
            catch (Exception) { }
        }

        private static void _scrollTimer_Tick(object sender, EventArgs e)
        {
            DispatcherTimer timer = sender as DispatcherTimer;
            // Stopping here makes the timer fire once per burst of scrolling.
            timer.Stop();

            if (null != _parentScroller && null != _parentWindow)
            {
                bool intersect = false;
                foreach (var item in _pool)
                {
                    try
                    {
                        Popup popup = item.Key as Popup;
                        // TransformToAncestor throws when the scroller is not an ancestor of the
                        // popup; the catch below handles that case.
                        var transform = popup.TransformToAncestor(_parentScroller);
                        var p = transform.Transform(new Point(0, 0));
                        // Tests the popup's top-left corner relative to the scroller: it must lie
                        // more than 5 px below the top and more than 20 px above the viewport
                        // bottom. With ViewportHeight 400, that means 5 < Y < 380. Popups outside
                        // this range keep the opacity 0 set during scrolling.
                        if (p.Y > 5 && p.Y < (_parentScroller.ViewportHeight - 20))
                        {
                            intersect = true;

                            if (null != item.Value)
                            {
                                item.Value.Opacity = 1;
                            }
                        }                        
                    }
                    catch (Exception)
                    {
                        // Popups outside the tracked scroller cannot be placed against it; keep them visible.
                        if (null != item.Value)
                        {
                            item.Value.Opacity = 1;
                        }
                    }
                }

                // Moving the window left by 1 and back raises LocationChanged twice; each call
                // nudges every popup's HorizontalOffset so WPF recomputes placement, and the net
                // position is unchanged. This only happens when at least one popup is in view.
                if (intersect)
                {
                    _parentWindow.Left = _parentWindow.Left - 1;
                    _parentWindow.Left = _parentWindow.Left + 1;
                }                
            }
        }

        private static void parentScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Scroll changes that are only horizontal are ignored.
            if (e.VerticalChange == 0) { return; }

            if (null != _scrollTimer)
            {
                // Stop then Start restarts the 200 ms interval, so the tick comes only after
                // scrolling has paused that long.
                _scrollTimer.Stop();
                _scrollTimer.Start();
            }

            foreach (var item in _pool)
            {
                var popup = item.Key as Popup;
                // Changing the offset by +1 and back leaves its value unchanged, but each change
                // makes the popup reposition against its target.
                popup.VerticalOffset = popup.VerticalOffset + 1;
                popup.VerticalOffset = popup.VerticalOffset - 1;

                if (null != item.Value)
                {
                    // The border stays hidden until the timer tick decides whether the popup is in
                    // view.
                    item.Value.Opacity = 0;
                }
            }
        }

        private static void parentWindow_LocationChanged(object sender, EventArgs e)
        {
            foreach (var item in _pool)
            {
                var popup = item.Key as Popup;
                // Same nudge as for scrolling, applied horizontally when the window moves.
                popup.HorizontalOffset = popup.HorizontalOffset + 1;
                popup.HorizontalOffset = popup.HorizontalOffset - 1;
            }
        }
    }

    internal static class UIHelper
    {
        /// <summary>
        /// Starts from the parent, not the child itself, and recurses one level per step. It
        /// returns the nearest ancestor of type T, or null at the root.
        /// </summary>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = child.GetParentObject();

            if (null == parentObject)
                return null;

            T parent = parentObject as T;
            if (null != parent)
            {
                return parent;
            }
            else
            {
                return parentObject.TryFindParent<T>();
            }
        }


        /// <summary>
        /// Finds the parent of a dependency object.
        /// </summary>
        /// <param name="child">The child element.</param>
        /// <returns>The parent element, or null if none.</returns>
        public static DependencyObject GetParentObject(this DependencyObject child)
        {
            // A null child gives null.
            if (null == child) return null;
            ContentElement contentElement = child as ContentElement;

            // ContentElements are not Visuals, so VisualTreeHelper.GetParent cannot be used for
            // them; the content parent is tried first, then the logical parent of a
            // FrameworkContentElement.
            if (null != contentElement)
            {
                DependencyObject parent = ContentOperations.GetParent(contentElement);
                if (null != parent) return parent;

                FrameworkContentElement frameworkContentElement = contentElement as FrameworkContentElement;
                return null == frameworkContentElement ? null : frameworkContentElement.Parent;
            }

            FrameworkElement frameworkElement = child as FrameworkElement;

            // For a FrameworkElement, the logical parent is preferred; without one, the search
            // falls back to the visual parent.
            if (null != frameworkElement)
            {
                DependencyObject parent = frameworkElement.Parent;
                if (null != parent) return parent;
            }

            return VisualTreeHelper.GetParent(child);
        }

        /// <summary>
        /// Checks recursively for child of depObj of specific Type and returns it  
        /// </summary>
        /// <typeparam name="T">Search Type</typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static T GetChildOfType<T>(this DependencyObject depObj)
            where T : DependencyObject
        {
            // Depth-first search in child order that returns the first match and never tests
            // depObj itself; it returns null when nothing matches.
            if (null == depObj)
                return null;

            int len = VisualTreeHelper.GetChildrenCount(depObj);
            for (int i = 0; i < len; i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (null != result)
                    return result;
            }
            return null;
        }
    }

    /*
     * Input random number into Micorosft WPF with Validators https://www.codeproject.com/Articles/24739/Input-random-number-into-Micorosft-WPF-with-Valida
     */

    #region 基底類別
    /// <summary>
    /// 驗證基底類別
    /// </summary>
    public abstract class BaseValidator : ValidationRule
    {

        /// <summary>
        /// 取得或設定 掩碼字串
        /// </summary>
        public string MaskPattern { get; set; }
        /// <summary>
        /// 取得或設定 錯誤訊息
        /// </summary>
        public string ErrorMessage { get; set; }
    }
    #endregion

    #region RegexValidator

    /// <summary>
    /// Validation rule that is only active when MaskPattern is set.
    /// </summary>
    public class RegexValidator : BaseValidator
    {
        /// <summary>
        /// 覆寫/實作驗證期能
        /// </summary>
        /// <param name="value"></param>
        /// <param name="cultureInfo"></param>
        /// <returns></returns>
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult retVal = new ValidationResult(true, null);
            // Without a pattern, every value is valid.
            if (this.MaskPattern != null)
            {
                string text = (value != null) ? value.ToString() : string.Empty;
                // The regex is built from the current MaskPattern on every call, so a pattern
                // change takes effect at once.
                System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(this.MaskPattern);
                // Null or empty text always fails, even if the pattern would match an empty
                // string. IsMatch accepts a match anywhere in the text, so anchors are needed to
                // check the whole value: "^\d{3}$" accepts "123" and rejects "12a" and "1234",
                // while "\d{3}" alone would accept "x1234".
                if ((string.IsNullOrEmpty(text) || (regex.IsMatch(text) != true)))
                {
                    retVal = new ValidationResult(false, this.ErrorMessage);
                }
            }
            return retVal;
        }
    }
    #endregion
}
