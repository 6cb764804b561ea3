// Stand-in for Caliburn.Micro's WPF platform part (the Caliburn.Micro package is not served by
// NuGet here; only Caliburn.Micro.Core is). Written from ElviNex's callers: view location by name,
// ViewModelBinder.Bind with the x:Name conventions its views use, and the View.Model property.
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Caliburn.Micro
{
    /// <summary>
    /// Finds a view by name: Foo.BarViewModel is shown by Foo.BarView from the same assembly.
    /// </summary>
    public static class ViewLocator
    {
        /// <summary>
        /// Creates the view for the model, or a TextBlock saying none was found. A model that is
        /// already a UIElement is returned as is; nothing is cached.
        /// </summary>
        public static UIElement LocateForModel(object model)
        {
            if (model is UIElement element)
            {
                return element;
            }
            var type = model.GetType();
            var name = type.FullName;
            var viewType = name.EndsWith("ViewModel") ? type.Assembly.GetType(name.Substring(0, name.Length - "Model".Length)) : null;
            if (viewType == null || !typeof(UIElement).IsAssignableFrom(viewType))
            {
                return new TextBlock { Text = "Cannot find view for " + name };
            }
            return (UIElement)System.Activator.CreateInstance(viewType);
        }
    }

    /// <summary>
    /// Attached View.Model: the ContentControl (or ContentPresenter) shows the located and bound
    /// view of the model; a null model clears the content.
    /// </summary>
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d)
        {
            return d.GetValue(ModelProperty);
        }

        public static void SetModel(DependencyObject d, object value)
        {
            d.SetValue(ModelProperty, value);
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UIElement view = null;
            if (e.NewValue != null)
            {
                view = ViewLocator.LocateForModel(e.NewValue);
                if (!ReferenceEquals(view, e.NewValue))
                {
                    ViewModelBinder.Bind(e.NewValue, view, null);
                }
            }
            if (d is ContentControl contentControl)
            {
                contentControl.Content = view;
            }
            else if (d is ContentPresenter presenter)
            {
                presenter.Content = view;
            }
        }
    }

    /// <summary>
    /// Binds a view to its model: DataContext, a window's Title and the x:Name conventions.
    /// </summary>
    public static class ViewModelBinder
    {
        /// <summary>
        /// Sets the view's DataContext, binds a Window's Title to DisplayName (IHaveDisplayName),
        /// then, for every named element of the view (logical tree, not inside nested
        /// UserControls or Windows) whose name is a member of the model:
        /// method → a ButtonBase's Click calls it (guarded by Can&lt;Name&gt;, which also drives
        /// IsEnabled), unless the button has a Message.Attach;
        /// property → ToggleButton.IsChecked / TextBox.Text (two-way when settable),
        /// TextBlock.Text, an ItemsControl's ItemsSource (a Selector named Items also binds
        /// SelectedItem to ActiveItem; a TabControl gets DisplayName headers and view content), a
        /// ContentControl with no content yet gets View.Model (Content itself for string or
        /// value-type properties). A target property that is already data bound is left alone.
        /// </summary>
        public static void Bind(object viewModel, DependencyObject view, object context)
        {
            if (view is FrameworkElement root)
            {
                root.DataContext = viewModel;
            }
            else
            {
                return;
            }
            if (viewModel == null)
            {
                return;
            }
            if (root is Window window)
            {
                BindTitle(window, viewModel);
            }

            var type = viewModel.GetType();
            var named = new List<FrameworkElement>();
            CollectNamed(root, root, named);
            foreach (var element in named)
            {
                var property = FindProperty(type, element.Name);
                if (property != null)
                {
                    BindProperty(element, viewModel, property);
                    continue;
                }
                var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == element.Name && !m.IsSpecialName && m.GetParameters().All(p => p.IsOptional));
                if (method != null)
                {
                    BindMethod(element, viewModel, method);
                }
            }
        }

        internal static void BindTitle(Window window, object viewModel)
        {
            if (viewModel is IHaveDisplayName && !BindingOperations.IsDataBound(window, Window.TitleProperty))
            {
                window.SetBinding(Window.TitleProperty, new Binding(nameof(IHaveDisplayName.DisplayName)) { Source = viewModel, Mode = BindingMode.OneWay });
            }
        }

        private static void CollectNamed(DependencyObject node, DependencyObject root, List<FrameworkElement> found)
        {
            if (node != root)
            {
                if (node is UserControl || node is Window)
                {
                    return;
                }
                if (node is FrameworkElement element && !string.IsNullOrEmpty(element.Name))
                {
                    found.Add(element);
                }
            }
            foreach (var child in LogicalTreeHelper.GetChildren(node))
            {
                if (child is DependencyObject d)
                {
                    CollectNamed(d, root, found);
                }
            }
        }

        private static PropertyInfo FindProperty(System.Type type, string name)
        {
            return type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == name && p.GetIndexParameters().Length == 0);
        }

        private static void BindMethod(FrameworkElement element, object viewModel, MethodInfo method)
        {
            if (!(element is ButtonBase button) || Message.GetAttach(button) != null)
            {
                return;
            }
            var guard = FindProperty(viewModel.GetType(), "Can" + method.Name);
            if (guard != null)
            {
                SetBindingIfFree(button, UIElement.IsEnabledProperty, viewModel, guard.Name, BindingMode.OneWay);
            }
            var arguments = method.GetParameters().Select(p => p.HasDefaultValue ? p.DefaultValue : System.Type.Missing).ToArray();
            button.Click += async (sender, e) =>
            {
                if (guard != null && guard.GetValue(viewModel) is false)
                {
                    return;
                }
                if (method.Invoke(viewModel, BindingFlags.DoNotWrapExceptions, null, arguments, null) is Task task)
                {
                    await task;
                }
            };
        }

        private static void BindProperty(FrameworkElement element, object viewModel, PropertyInfo property)
        {
            var mode = property.SetMethod != null && property.SetMethod.IsPublic ? BindingMode.TwoWay : BindingMode.OneWay;
            switch (element)
            {
                case ToggleButton toggle:
                    SetBindingIfFree(toggle, ToggleButton.IsCheckedProperty, viewModel, property.Name, mode);
                    break;
                case ButtonBase _:
                    break;
                case TextBox textBox:
                    SetBindingIfFree(textBox, TextBox.TextProperty, viewModel, property.Name, mode, UpdateSourceTrigger.PropertyChanged);
                    break;
                case TextBlock textBlock:
                    SetBindingIfFree(textBlock, TextBlock.TextProperty, viewModel, property.Name, BindingMode.OneWay);
                    break;
                case ItemsControl items:
                    BindItems(items, viewModel, property);
                    break;
                case ContentControl content:
                    if (content.Content != null)
                    {
                        break;
                    }
                    if (property.PropertyType == typeof(string) || property.PropertyType.IsValueType)
                    {
                        SetBindingIfFree(content, ContentControl.ContentProperty, viewModel, property.Name, BindingMode.OneWay);
                    }
                    else if (!BindingOperations.IsDataBound(content, ContentControl.ContentProperty))
                    {
                        Stretch(content);
                        SetBindingIfFree(content, View.ModelProperty, viewModel, property.Name, BindingMode.OneWay);
                    }
                    break;
            }
        }

        private static void BindItems(ItemsControl items, object viewModel, PropertyInfo property)
        {
            SetBindingIfFree(items, ItemsControl.ItemsSourceProperty, viewModel, property.Name, BindingMode.OneWay);
            var active = FindProperty(viewModel.GetType(), "ActiveItem");
            if (items is Selector selector && property.Name == "Items" && active != null)
            {
                var mode = active.SetMethod != null && active.SetMethod.IsPublic ? BindingMode.TwoWay : BindingMode.OneWay;
                SetBindingIfFree(selector, Selector.SelectedItemProperty, viewModel, active.Name, mode);
            }
            if (items is TabControl tabs)
            {
                if (tabs.ItemTemplate == null && tabs.ItemTemplateSelector == null && string.IsNullOrEmpty(tabs.DisplayMemberPath))
                {
                    var header = new FrameworkElementFactory(typeof(TextBlock));
                    header.SetBinding(TextBlock.TextProperty, new Binding(nameof(IHaveDisplayName.DisplayName)));
                    tabs.ItemTemplate = new DataTemplate { VisualTree = header };
                }
                if (tabs.ContentTemplate == null && tabs.ContentTemplateSelector == null)
                {
                    var content = new FrameworkElementFactory(typeof(ContentControl));
                    content.SetValue(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Stretch);
                    content.SetValue(Control.VerticalContentAlignmentProperty, VerticalAlignment.Stretch);
                    content.SetBinding(View.ModelProperty, new Binding());
                    tabs.ContentTemplate = new DataTemplate { VisualTree = content };
                }
            }
        }

        private static void Stretch(Control control)
        {
            if (control.ReadLocalValue(Control.HorizontalContentAlignmentProperty) == DependencyProperty.UnsetValue)
            {
                control.HorizontalContentAlignment = HorizontalAlignment.Stretch;
            }
            if (control.ReadLocalValue(Control.VerticalContentAlignmentProperty) == DependencyProperty.UnsetValue)
            {
                control.VerticalContentAlignment = VerticalAlignment.Stretch;
            }
        }

        private static void SetBindingIfFree(FrameworkElement element, DependencyProperty property, object source, string path, BindingMode mode, UpdateSourceTrigger trigger = UpdateSourceTrigger.Default)
        {
            if (!BindingOperations.IsDataBound(element, property))
            {
                element.SetBinding(property, new Binding(path) { Source = source, Mode = mode, UpdateSourceTrigger = trigger });
            }
        }
    }
}
