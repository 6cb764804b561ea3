// Stands in for MahApps.Metro (not served by NuGet here): MetroWindow, WindowCommands and the
// plain content and tab controls that the ElviNex views use, written from those callers.
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// A window that shows its RightWindowCommands in a bar at the top right, its content below,
    /// and its Flyouts over that content. The commands and the flyouts are logical children of
    /// the window, so they inherit its DataContext and are found by walking the logical tree.
    /// </summary>
    public class MetroWindow : Window
    {
        public static readonly DependencyProperty RightWindowCommandsProperty = DependencyProperty.Register(
            nameof(RightWindowCommands), typeof(WindowCommands), typeof(MetroWindow), new PropertyMetadata(null, OnLogicalChildChanged));

        public static readonly DependencyProperty FlyoutsProperty = DependencyProperty.Register(
            nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow), new PropertyMetadata(null, OnLogicalChildChanged));

        // Declared after the properties it binds to, so they are registered when it is built.
        private static readonly ControlTemplate WindowTemplate = BuildTemplate();

        public MetroWindow()
        {
            // A local value, because the theme style of Window sets its own template.
            Template = WindowTemplate;
        }

        public WindowCommands? RightWindowCommands
        {
            get { return (WindowCommands?)GetValue(RightWindowCommandsProperty); }
            set { SetValue(RightWindowCommandsProperty, value); }
        }

        public FlyoutsControl? Flyouts
        {
            get { return (FlyoutsControl?)GetValue(FlyoutsProperty); }
            set { SetValue(FlyoutsProperty, value); }
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                var children = new List<object>();
                IEnumerator content = base.LogicalChildren;
                while (content != null && content.MoveNext())
                {
                    children.Add(content.Current);
                }
                if (RightWindowCommands != null)
                {
                    children.Add(RightWindowCommands);
                }
                if (Flyouts != null)
                {
                    children.Add(Flyouts);
                }
                return children.GetEnumerator();
            }
        }

        private static void OnLogicalChildChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var window = (MetroWindow)d;
            if (e.OldValue != null)
            {
                window.RemoveLogicalChild(e.OldValue);
            }
            if (e.NewValue != null)
            {
                window.AddLogicalChild(e.NewValue);
            }
        }

        // Border > AdornerDecorator > DockPanel: a top bar (commands at its right), then a Grid
        // where the flyouts lie over the content.
        private static ControlTemplate BuildTemplate()
        {
            var commands = new FrameworkElementFactory(typeof(ContentPresenter));
            commands.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Right);
            commands.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(RightWindowCommandsProperty));

            var topBar = new FrameworkElementFactory(typeof(Border));
            topBar.SetValue(DockPanel.DockProperty, Dock.Top);
            topBar.SetValue(Border.BackgroundProperty, SystemColors.ControlBrush);
            topBar.AppendChild(commands);

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            content.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ContentTemplateProperty));

            var flyouts = new FrameworkElementFactory(typeof(ContentPresenter));
            flyouts.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(FlyoutsProperty));

            var overlay = new FrameworkElementFactory(typeof(Grid));
            overlay.AppendChild(content);
            overlay.AppendChild(flyouts);

            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(topBar);
            dock.AppendChild(overlay);

            var adorners = new FrameworkElementFactory(typeof(AdornerDecorator));
            adorners.AppendChild(dock);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.AppendChild(adorners);

            return new ControlTemplate(typeof(MetroWindow)) { VisualTree = border };
        }
    }

    /// <summary>
    /// The buttons of a window's command bar, laid out in a row; they are its logical children.
    /// </summary>
    public class WindowCommands : ItemsControl
    {
        private static readonly ItemsPanelTemplate RowPanel = BuildPanel();

        public WindowCommands()
        {
            ItemsPanel = RowPanel;
            Focusable = false;
        }

        private static ItemsPanelTemplate BuildPanel()
        {
            var panel = new FrameworkElementFactory(typeof(StackPanel));
            panel.SetValue(StackPanel.OrientationProperty, Orientation.Horizontal);
            return new ItemsPanelTemplate(panel);
        }
    }

    /// <summary>A plain ContentControl (no transition animation).</summary>
    public class MetroContentControl : ContentControl
    {
    }

    /// <summary>A plain ContentControl (no transition animation).</summary>
    public class TransitioningContentControl : ContentControl
    {
    }

    /// <summary>A plain TabControl (no animation).</summary>
    public class MetroAnimatedSingleRowTabControl : TabControl
    {
    }

    /// <summary>A plain TabControl (no animation).</summary>
    public class MetroAnimatedTabControl : TabControl
    {
    }
}
