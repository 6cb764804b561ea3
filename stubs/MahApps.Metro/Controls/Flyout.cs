// Stands in for MahApps.Metro (not served by NuGet here): Flyout, FlyoutsControl and Position,
// written from how the ElviNex shell uses them.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace MahApps.Metro.Controls
{
    /// <summary>The side of the window a flyout is docked to.</summary>
    public enum Position
    {
        Left,
        Right,
        Top,
        Bottom
    }

    /// <summary>
    /// A panel over the window's content, docked to its Position side and shown only while
    /// IsOpen, with its header and a close button above its content. IsOpen binds two-way by
    /// default, so the close button writes false back to the bound flag.
    /// </summary>
    public class Flyout : HeaderedContentControl
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(Flyout),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsOpenChanged));

        public static readonly DependencyProperty PositionProperty = DependencyProperty.Register(
            nameof(Position), typeof(Position), typeof(Flyout), new PropertyMetadata(Position.Left, OnPositionChanged));

        public static readonly DependencyProperty CloseButtonVisibilityProperty = DependencyProperty.Register(
            nameof(CloseButtonVisibility), typeof(Visibility), typeof(Flyout), new PropertyMetadata(Visibility.Visible));

        private const string CloseButtonName = "PART_CloseButton";

        private static readonly ControlTemplate FlyoutTemplate = BuildTemplate();

        private Button? closeButton;

        public Flyout()
        {
            Template = FlyoutTemplate;
            Background = SystemColors.WindowBrush;
            BorderBrush = SystemColors.ActiveBorderBrush;
            BorderThickness = new Thickness(1);
            Padding = new Thickness(10);
            Visibility = Visibility.Collapsed;
            DockTo(Position);
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        public Position Position
        {
            get { return (Position)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        public Visibility CloseButtonVisibility
        {
            get { return (Visibility)GetValue(CloseButtonVisibilityProperty); }
            set { SetValue(CloseButtonVisibilityProperty, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            if (closeButton != null)
            {
                closeButton.Click -= OnCloseClick;
            }
            closeButton = GetTemplateChild(CloseButtonName) as Button;
            if (closeButton != null)
            {
                closeButton.Click += OnCloseClick;
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            // SetCurrentValue keeps the binding, which pushes false back to its source.
            SetCurrentValue(IsOpenProperty, false);
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Flyout)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((Flyout)d).DockTo((Position)e.NewValue);
        }

        private void DockTo(Position position)
        {
            HorizontalAlignment = position == Position.Left ? HorizontalAlignment.Left
                : position == Position.Right ? HorizontalAlignment.Right
                : HorizontalAlignment.Stretch;
            VerticalAlignment = position == Position.Top ? VerticalAlignment.Top
                : position == Position.Bottom ? VerticalAlignment.Bottom
                : VerticalAlignment.Stretch;
        }

        // Border > DockPanel: a header row (close button at its right), then the content.
        private static ControlTemplate BuildTemplate()
        {
            var close = new FrameworkElementFactory(typeof(Button), CloseButtonName);
            close.SetValue(DockPanel.DockProperty, Dock.Right);
            close.SetValue(ContentControl.ContentProperty, "\u2715");
            close.SetValue(Control.PaddingProperty, new Thickness(6, 0, 6, 0));
            close.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            close.SetValue(UIElement.VisibilityProperty, new TemplateBindingExtension(CloseButtonVisibilityProperty));

            var header = new FrameworkElementFactory(typeof(ContentPresenter));
            header.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(HeaderProperty));
            header.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(HeaderTemplateProperty));
            header.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Center);
            header.SetValue(TextElement.FontSizeProperty, 18.0);

            var headerRow = new FrameworkElementFactory(typeof(DockPanel));
            headerRow.SetValue(DockPanel.DockProperty, Dock.Top);
            headerRow.SetValue(FrameworkElement.MarginProperty, new Thickness(10, 8, 10, 0));
            headerRow.AppendChild(close);
            headerRow.AppendChild(header);

            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            content.SetValue(ContentPresenter.ContentTemplateProperty, new TemplateBindingExtension(ContentTemplateProperty));
            content.SetValue(FrameworkElement.MarginProperty, new TemplateBindingExtension(PaddingProperty));

            var dock = new FrameworkElementFactory(typeof(DockPanel));
            dock.AppendChild(headerRow);
            dock.AppendChild(content);

            var border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, new TemplateBindingExtension(BackgroundProperty));
            border.SetValue(Border.BorderBrushProperty, new TemplateBindingExtension(BorderBrushProperty));
            border.SetValue(Border.BorderThicknessProperty, new TemplateBindingExtension(BorderThicknessProperty));
            border.AppendChild(dock);

            return new ControlTemplate(typeof(Flyout)) { VisualTree = border };
        }
    }

    /// <summary>
    /// Holds a window's flyouts, laid over each other (and over the window's content) in a Grid.
    /// The Flyouts are their own item containers.
    /// </summary>
    public class FlyoutsControl : ItemsControl
    {
        private static readonly ItemsPanelTemplate OverlayPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)));

        public FlyoutsControl()
        {
            ItemsPanel = OverlayPanel;
            Focusable = false;

            // No background, so clicks pass through to the window content where no flyout is open.
            Background = null;
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is Flyout;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new Flyout();
        }
    }
}
