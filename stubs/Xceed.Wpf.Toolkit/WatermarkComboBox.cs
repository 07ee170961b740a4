// Stand-in for Extended.Wpf.Toolkit (Xceed): WatermarkComboBox with its Watermark, a plain ComboBox otherwise.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    public class WatermarkComboBox : ComboBox
    {
        /// <summary>
        /// The watermark is stored but never shown, unlike the toolkit, which displays it while the
        /// box has no selection.
        /// </summary>
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register(nameof(Watermark), typeof(object), typeof(WatermarkComboBox));

        public object Watermark
        {
            get { return GetValue(WatermarkProperty); }
            set { SetValue(WatermarkProperty, value); }
        }
    }
}
