/*
 * Stand-in for the MaterialDesignThemes package, which the package source does not serve. It holds
 * only PackIcon: a control that draws the Material Design icon named by Kind in its Foreground,
 * with the icon's path data taken from the Material.Icons package.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using Material.Icons;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(MaterialIconKind), typeof(PackIcon),
            new FrameworkPropertyMetadata(default(MaterialIconKind), FrameworkPropertyMetadataOptions.AffectsRender));

        public MaterialIconKind Kind
        {
            get { return (MaterialIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            return new Size(16, 16);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // The icons' path data is drawn on a 24 x 24 grid.
            drawingContext.PushTransform(new ScaleTransform(ActualWidth / 24, ActualHeight / 24));
            drawingContext.DrawGeometry(Foreground, null, Geometry.Parse(MaterialIconDataProvider.GetData(Kind)));
            drawingContext.Pop();
        }
    }
}
