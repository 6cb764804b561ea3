// Stand-in for the MaterialDesignThemes package (not served here): the drawer host that
// 001_DordeDor's MainWindow uses, its TopDrawerContent shown at the top of its Content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public class DrawerHost : ContentControl
    {
        public static readonly RoutedCommand OpenDrawerCommand = new RoutedCommand();

        public static readonly DependencyProperty TopDrawerContentProperty = DependencyProperty.Register(
            nameof(TopDrawerContent), typeof(object), typeof(DrawerHost));

        public static readonly DependencyProperty IsTopDrawerOpenProperty = DependencyProperty.Register(
            nameof(IsTopDrawerOpen), typeof(bool), typeof(DrawerHost));

        /// <summary>
        /// OpenDrawerCommand opens the top drawer, the only one here; any click in the host closes
        /// it again and still goes on to what was clicked.
        /// </summary>
        public DrawerHost()
        {
            // The command parameter is ignored here; MaterialDesignThemes reads it as the Dock
            // side of the drawer to open.
            CommandBindings.Add(new CommandBinding(OpenDrawerCommand, (sender, e) => IsTopDrawerOpen = true));
            // A press on the drawer's own content closes it too, whereas MaterialDesignThemes
            // closes an open drawer only on a click away from it.
            PreviewMouseDown += (sender, e) => IsTopDrawerOpen = false;

            var drawer = new FrameworkElementFactory(typeof(Border));
            drawer.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            drawer.SetValue(Border.BorderBrushProperty, SystemColors.ActiveBorderBrush);
            drawer.SetValue(Border.BorderThicknessProperty, new Thickness(0, 0, 0, 1));
            drawer.SetValue(VerticalAlignmentProperty, VerticalAlignment.Top);
            drawer.SetBinding(VisibilityProperty, new Binding(nameof(IsTopDrawerOpen))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            var drawerContent = new FrameworkElementFactory(typeof(ContentPresenter));
            drawerContent.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(TopDrawerContentProperty));
            drawer.AppendChild(drawerContent);

            var root = new FrameworkElementFactory(typeof(Grid));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            root.AppendChild(content);
            root.AppendChild(drawer);
            Template = new ControlTemplate(typeof(DrawerHost)) { VisualTree = root };
        }

        public object TopDrawerContent
        {
            get { return GetValue(TopDrawerContentProperty); }
            set { SetValue(TopDrawerContentProperty, value); }
        }

        public bool IsTopDrawerOpen
        {
            get { return (bool)GetValue(IsTopDrawerOpenProperty); }
            set { SetValue(IsTopDrawerOpenProperty, value); }
        }
    }
}
