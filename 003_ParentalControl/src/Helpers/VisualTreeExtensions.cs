/*
 * Every element of type T in the visual tree below an element, depth first; ConversationWindow
 * finds the chat list's scroll bars with it.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ParentalControl.Helpers
{
    public static class VisualTreeExtensions
    {
        public static List<T> GetVisualChildCollection<T>(this DependencyObject parent) where T : Visual
        {
            var children = new List<T>();
            for (var i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T visual)
                {
                    children.Add(visual);
                }
                children.AddRange(child.GetVisualChildCollection<T>());
            }
            return children;
        }
    }
}
