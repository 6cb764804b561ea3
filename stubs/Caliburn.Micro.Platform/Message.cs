// Stand-in for Caliburn.Micro's WPF platform part (the Caliburn.Micro package is not served by
// NuGet here; only Caliburn.Micro.Core is). Written from ElviNex's callers: the Message.Attach
// attached property and ActionExecutionContext.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Media3D;

namespace Caliburn.Micro
{
    /// <summary>
    /// What $executionContext passes to an action: the element the message is attached to and
    /// the event's arguments.
    /// </summary>
    public class ActionExecutionContext
    {
        public FrameworkElement Source { get; set; }

        public EventArgs EventArgs { get; set; }
    }

    /// <summary>
    /// Message.Attach="[Event E] = [Action M(args)]; ..." or the short form "M(args)" (Click for
    /// buttons and menu items, Loaded otherwise). When the event fires, the action runs on the
    /// nearest DataContext up the tree that has a public method M taking that many arguments,
    /// unless a bool Can&lt;M&gt; property there is false; a returned Task is awaited. Arguments:
    /// $dataContext, $source, $eventArgs, $executionContext, or a literal (quotes stripped,
    /// converted to the parameter type).
    /// </summary>
    public static class Message
    {
        public static readonly DependencyProperty AttachProperty = DependencyProperty.RegisterAttached(
            "Attach", typeof(string), typeof(Message), new PropertyMetadata(null, OnAttachChanged));

        private static readonly DependencyProperty SubscriptionsProperty = DependencyProperty.RegisterAttached(
            "Subscriptions", typeof(List<KeyValuePair<EventInfo, Delegate>>), typeof(Message), new PropertyMetadata(null));

        private static readonly Regex LongForm = new Regex(@"^\[\s*Event\s+(\w+)\s*\]\s*=\s*\[\s*Action\s+(\w+)\s*(?:\((.*)\))?\s*\]$");
        private static readonly Regex ShortForm = new Regex(@"^(\w+)\s*(?:\((.*)\))?$");

        public static string GetAttach(DependencyObject d)
        {
            return (string)d.GetValue(AttachProperty);
        }

        public static void SetAttach(DependencyObject d, string value)
        {
            d.SetValue(AttachProperty, value);
        }

        private static void OnAttachChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d.GetValue(SubscriptionsProperty) is List<KeyValuePair<EventInfo, Delegate>> old)
            {
                foreach (var subscription in old)
                {
                    subscription.Key.RemoveEventHandler(d, subscription.Value);
                }
            }
            var subscriptions = new List<KeyValuePair<EventInfo, Delegate>>();
            foreach (var part in ((string)e.NewValue ?? string.Empty).Split(';'))
            {
                var text = part.Trim();
                if (text.Length == 0)
                {
                    continue;
                }
                string eventName, method, arguments;
                var match = LongForm.Match(text);
                if (match.Success)
                {
                    eventName = match.Groups[1].Value;
                    method = match.Groups[2].Value;
                    arguments = match.Groups[3].Value;
                }
                else if ((match = ShortForm.Match(text)).Success)
                {
                    // In this stub, a short form on a TextBox or a Selector fires on Loaded.
                    // Caliburn.Micro's conventions use TextChanged and SelectionChanged for those
                    // controls.
                    eventName = d is ButtonBase || d is MenuItem ? "Click" : "Loaded";
                    method = match.Groups[1].Value;
                    arguments = match.Groups[2].Value;
                }
                else
                {
                    throw new ArgumentException("Cannot parse Message.Attach text: " + text);
                }

                var eventInfo = d.GetType().GetEvents(BindingFlags.Public | BindingFlags.Instance).FirstOrDefault(x => x.Name == eventName)
                    ?? throw new ArgumentException("Message.Attach: " + d.GetType().Name + " has no event " + eventName);
                var trigger = new Trigger(d, method, arguments.Split(',').Select(a => a.Trim()).Where(a => a.Length > 0).ToArray());
                var handler = Delegate.CreateDelegate(eventInfo.EventHandlerType, trigger, Trigger.HandleMethod);
                eventInfo.AddEventHandler(d, handler);
                subscriptions.Add(new KeyValuePair<EventInfo, Delegate>(eventInfo, handler));
            }
            d.SetValue(SubscriptionsProperty, subscriptions);
        }

        private static async void Invoke(DependencyObject source, string methodName, string[] arguments, EventArgs eventArgs)
        {
            object target = null;
            MethodInfo method = null;
            var node = source;
            while (node != null && method == null)
            {
                target = DataContextOf(node);
                method = target?.GetType().GetMethods(BindingFlags.Public | BindingFlags.Instance)
                    .FirstOrDefault(m => m.Name == methodName && m.GetParameters().Length == arguments.Length);
                node = ParentOf(node);
            }
            // In this stub, when no DataContext up the tree has the method, it only writes a debug
            // line and returns. Caliburn.Micro throws instead.
            if (method == null)
            {
                Debug.WriteLine("Message.Attach: no DataContext up the tree has " + methodName + " with " + arguments.Length + " parameter(s).");
                return;
            }

            var guard = target.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .FirstOrDefault(p => p.Name == "Can" + methodName && p.PropertyType == typeof(bool) && p.GetIndexParameters().Length == 0);
            // This stub reads the Can guard only when the event fires. Unlike Caliburn.Micro, it
            // never sets the element's IsEnabled from the guard or follows changes to it.
            if (guard != null && !(bool)guard.GetValue(target))
            {
                return;
            }

            var parameters = method.GetParameters();
            var values = new object[arguments.Length];
            for (var i = 0; i < arguments.Length; i++)
            {
                values[i] = Resolve(arguments[i], parameters[i].ParameterType, source, eventArgs);
            }
            if (method.Invoke(target, BindingFlags.DoNotWrapExceptions, null, values, null) is Task task)
            {
                await task;
            }
        }

        private static object Resolve(string argument, Type type, DependencyObject source, EventArgs eventArgs)
        {
            switch (argument.ToLowerInvariant())
            {
                case "$datacontext":
                    return DataContextOf(source);
                case "$source":
                    return source;
                case "$eventargs":
                    return eventArgs;
                case "$executioncontext":
                    return new ActionExecutionContext { Source = source as FrameworkElement, EventArgs = eventArgs };
            }
            if (argument.Length >= 2 && (argument[0] == '\'' || argument[0] == '"') && argument[argument.Length - 1] == argument[0])
            {
                argument = argument.Substring(1, argument.Length - 2);
            }
            if (type == typeof(string) || type == typeof(object))
            {
                return argument;
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(argument);
        }

        private static object DataContextOf(DependencyObject d)
        {
            return d is FrameworkElement element ? element.DataContext
                : d is FrameworkContentElement contentElement ? contentElement.DataContext
                : null;
        }

        private static DependencyObject ParentOf(DependencyObject d)
        {
            var parent = d is Visual || d is Visual3D ? VisualTreeHelper.GetParent(d) : null;
            return parent ?? LogicalTreeHelper.GetParent(d);
        }

        /// <summary>
        /// One parsed message; its Handle method is bound to the event's delegate type (any
        /// handler of the form (object, EventArgs-derived)).
        /// </summary>
        private sealed class Trigger
        {
            public static readonly MethodInfo HandleMethod = typeof(Trigger).GetMethod(nameof(Handle));

            private readonly DependencyObject element;
            private readonly string method;
            private readonly string[] arguments;

            public Trigger(DependencyObject element, string method, string[] arguments)
            {
                this.element = element;
                this.method = method;
                this.arguments = arguments;
            }

            public void Handle(object sender, EventArgs e)
            {
                Invoke(element, method, arguments, e);
            }
        }
    }
}
