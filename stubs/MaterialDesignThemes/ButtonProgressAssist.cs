// Stand-in for the MaterialDesignThemes package (not served here): the attached flag that
// 001_DordeDor's MainWindow sets on a button while its work runs; it only holds the value.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    public static class ButtonProgressAssist
    {
        public static readonly DependencyProperty IsIndicatorVisibleProperty = DependencyProperty.RegisterAttached(
            "IsIndicatorVisible", typeof(bool), typeof(ButtonProgressAssist));

        public static void SetIsIndicatorVisible(DependencyObject element, bool value)
        {
            element.SetValue(IsIndicatorVisibleProperty, value);
        }
    }
}
