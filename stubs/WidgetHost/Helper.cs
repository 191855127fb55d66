// Stand-in (not project code) for the widget host's iFr library: its animation helper.
using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace iFr
{
    public static class Helper
    {
        /// <summary>
        /// Animates the property of the element to the value over the given time.
        /// </summary>
        public static void Animate(UIElement element, DependencyProperty property, int milliseconds, double to)
        {
            element.BeginAnimation(property, new DoubleAnimation(to, TimeSpan.FromMilliseconds(milliseconds)));
        }
    }
}
