/*
 * Holds a generic FindChild extension on DependencyObject that returns null for any parent and
 * name.
 */
using System.Windows;
using System.Windows.Controls;

namespace hc_UdpTool
{
    static class testClass
    {

        public static T FindChild<T>(this DependencyObject parent, string childName)
      where T : DependencyObject
        {
            return null;
        }
    }
}
