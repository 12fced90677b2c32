namespace ZenreVik.UI.Utility
{
  using System.Windows;
  using System.Windows.Controls;
  using ZennoLix.Sign.Model.Playloops;
  using ZenreVik.UI.Utility.Adapter;

  /// <summary>
  /// Template selector to pick applicable template for one playitem.
  /// </summary>
  class PlayItemTemplateSelector : DataTemplateSelector
  {
    /// <summary>
    /// DataTemplate For empty playitem.
    /// </summary>
    public DataTemplate EmptyTemplate { get; set; }

    /// <summary>
    /// DataTemplate for a image playitem.
    /// </summary>
    public DataTemplate ImageTemplate { get; set; }

    /// <summary>
    /// DataTemplate for a video playitem.
    /// </summary>
    public DataTemplate VideoTemplate { get; set; }

    /// <summary>
    /// Video in.
    /// </summary>
    public DataTemplate VideoinTemplate { get; set; }

    /// <summary>
    /// Datatemplate for a powerpoint playitem.
    /// </summary>
    public DataTemplate PowerPointTemplate { get; set; }

    /// <summary>
    /// Datatemplate for a widget playitem.
    /// </summary>
    public DataTemplate WidgetTemplate { get; set; }

    /// <summary>
    /// Datatemplate for a ticker playitem.
    /// </summary>
    public DataTemplate TickerTemplate { get; set; }

    /// <summary>
    /// Select data template.
    /// </summary>
    /// <param name="item"></param>
    /// <param name="container"></param>
    /// <returns></returns>
    public override DataTemplate SelectTemplate(object item, DependencyObject container)
    {
      // Types are tested in this order, so if one wrapper type derives from another, the earlier
      // check wins. Anything unmatched, including null, gets EmptyTemplate. A template property
      // that was never set returns null.
      if (item is WrapVideoPlayitem) {
        return VideoTemplate;
      }
      else if (item is WrapVideoinPlayitem) {
        return this.VideoinTemplate;
      }
      else if (item is WrapImagePlayitem) {
        return ImageTemplate;
      }
      else if (item is WrapPowerPointPlayitem) {
        return PowerPointTemplate;
      }
      else if (item is WrapWidgetPlayitem) {
        return WidgetTemplate;
      }
      else if (item is WrapTickerPlayitem) {
        return TickerTemplate;
      }
      else {
        return EmptyTemplate;
      }
    }
  }
}
