// Stand-in for the Xceed.Wpf.Toolkit package (not served here): VisualTreeHelperEx.FindDescendantByType,
// the one member ConversationWindow calls. Written from its caller.
using System.Windows;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit.Core.Utilities
{
    public static class VisualTreeHelperEx
    {
        /// <summary>
        /// The first element of type T below <paramref name="element"/> (depth first), or null.
        /// </summary>
        public static T FindDescendantByType<T>(Visual element) where T : Visual
        {
            if (element == null)
            {
                return null;
            }
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                var child = VisualTreeHelper.GetChild(element, i) as Visual;
                var found = child as T ?? FindDescendantByType<T>(child);
                if (found != null)
                {
                    return found;
                }
            }
            return null;
        }
    }
}
