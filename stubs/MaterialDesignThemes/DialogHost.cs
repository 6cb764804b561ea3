// Stand-in for the MaterialDesignThemes package (not served here): the dialog host that
// 001_DordeDor's MainWindow uses, its DialogContent shown over its Content while IsOpen.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class DialogClosingEventArgs : System.EventArgs
    {
    }

    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogHost : ContentControl
    {
        public static readonly RoutedCommand OpenDialogCommand = new RoutedCommand();
        public static readonly RoutedCommand CloseDialogCommand = new RoutedCommand();

        public static readonly DependencyProperty DialogContentProperty = DependencyProperty.Register(
            nameof(DialogContent), typeof(object), typeof(DialogHost));

        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            nameof(IsOpen), typeof(bool), typeof(DialogHost), new PropertyMetadata(false, OnIsOpenChanged));

        /// <summary>
        /// Fires on every close of an open dialog, whoever closes it.
        /// </summary>
        public event DialogClosingEventHandler DialogClosing;

        /// <summary>
        /// The template puts the dialog in this host's visual tree, so a command routed up from a
        /// button inside it reaches the bindings here.
        /// </summary>
        public DialogHost()
        {
            CommandBindings.Add(new CommandBinding(OpenDialogCommand, (sender, e) => IsOpen = true));
            CommandBindings.Add(new CommandBinding(CloseDialogCommand, (sender, e) => IsOpen = false));

            var overlay = new FrameworkElementFactory(typeof(Border));
            overlay.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)));
            overlay.SetBinding(VisibilityProperty, new Binding(nameof(IsOpen))
            {
                RelativeSource = RelativeSource.TemplatedParent,
                Converter = new BooleanToVisibilityConverter()
            });
            var dialog = new FrameworkElementFactory(typeof(Border));
            dialog.SetValue(Border.BackgroundProperty, SystemColors.WindowBrush);
            dialog.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            dialog.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            var dialogContent = new FrameworkElementFactory(typeof(ContentPresenter));
            dialogContent.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(DialogContentProperty));
            dialog.AppendChild(dialogContent);
            overlay.AppendChild(dialog);

            var root = new FrameworkElementFactory(typeof(Grid));
            var content = new FrameworkElementFactory(typeof(ContentPresenter));
            content.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(ContentProperty));
            root.AppendChild(content);
            root.AppendChild(overlay);
            Template = new ControlTemplate(typeof(DialogHost)) { VisualTree = root };
        }

        public object DialogContent
        {
            get { return GetValue(DialogContentProperty); }
            set { SetValue(DialogContentProperty, value); }
        }

        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }

        private static void OnIsOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var host = (DialogHost)d;
            if ((bool)e.OldValue)
            {
                host.DialogClosing?.Invoke(host, new DialogClosingEventArgs());
            }
            else
            {
                // The dialog's buttons join this host's tree only once it shows, so their commands
                // are queried again.
                CommandManager.InvalidateRequerySuggested();
            }
        }
    }
}
