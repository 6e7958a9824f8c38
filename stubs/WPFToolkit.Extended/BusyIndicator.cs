// Stand-in for the Extended WPF Toolkit (WPFToolkit.Extended.dll), which no package registry serves here.
// Only the BusyIndicator that the Configurator's windows use: while IsBusy, BusyContent is shown over the content
// and the content takes no input.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Microsoft.Windows.Controls
{
  public class BusyIndicator : ContentControl
  {
    public static readonly DependencyProperty IsBusyProperty =
      DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator), new PropertyMetadata(false));

    /// <summary>
    /// This stub defaults to a Russian text, whereas the toolkit's BusyIndicator defaults
    /// BusyContent to "Please wait...".
    /// </summary>
    public static readonly DependencyProperty BusyContentProperty =
      DependencyProperty.Register("BusyContent", typeof(object), typeof(BusyIndicator), new PropertyMetadata("Подождите..."));

    public bool IsBusy
    {
      get { return (bool)GetValue(IsBusyProperty); }
      set { SetValue(IsBusyProperty, value); }
    }

    public object BusyContent
    {
      get { return GetValue(BusyContentProperty); }
      set { SetValue(BusyContentProperty, value); }
    }

    /// <summary>
    /// The template is built in code: a bordered message over a half-transparent white overlay,
    /// with no progress bar and no delay. The toolkit's control shows a progress bar and waits
    /// DisplayAfter before appearing.
    /// </summary>
    public BusyIndicator()
    {
      var busy = new Binding("IsBusy") { RelativeSource = RelativeSource.TemplatedParent };

      var content = new FrameworkElementFactory(typeof(ContentPresenter));
      content.SetBinding(IsEnabledProperty, new Binding("IsBusy") { RelativeSource = RelativeSource.TemplatedParent, Converter = new NotConverter() });

      var message = new FrameworkElementFactory(typeof(ContentPresenter));
      message.SetBinding(ContentPresenter.ContentProperty, new Binding("BusyContent") { RelativeSource = RelativeSource.TemplatedParent });
      var box = new FrameworkElementFactory(typeof(Border));
      box.SetValue(Border.BackgroundProperty, Brushes.White);
      box.SetValue(Border.BorderBrushProperty, Brushes.Gray);
      box.SetValue(Border.BorderThicknessProperty, new Thickness(1));
      box.SetValue(Border.PaddingProperty, new Thickness(12));
      box.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
      box.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
      box.AppendChild(message);
      var overlay = new FrameworkElementFactory(typeof(Border));
      overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF)));
      busy.Converter = new BooleanToVisibilityConverter();
      overlay.SetBinding(VisibilityProperty, busy);
      overlay.AppendChild(box);

      var grid = new FrameworkElementFactory(typeof(Grid));
      grid.AppendChild(content);
      grid.AppendChild(overlay);
      Template = new ControlTemplate(typeof(BusyIndicator)) { VisualTree = grid };
    }

    private class NotConverter : IValueConverter
    {
      public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) { return !(bool)value; }
      public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture) { return !(bool)value; }
    }
  }
}
