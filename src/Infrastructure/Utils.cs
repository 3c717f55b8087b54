/*
 * Helpers that find the extension's AppData folder, creating it when missing, and search a WPF
 * visual tree for a descendant of a given type.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media;

namespace ClutchKeysViewExtension.Infrastructure
{
    public static class Utils
    {
        public static string GetExtensionDirectory()
        {
            string appDataDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string directory = Path.Combine(appDataDirectory, Properties.Resources.ClutchKeysViewExtensionFolderName);

            if (!Directory.Exists(directory))
            {
                Directory.CreateDirectory(directory);
            }

            return directory;
        }

        /// <summary>
        /// Searches depth-first in child order: a child of type T is returned before its own
        /// descendants are searched, so the first pre-order match is returned; a null input or no
        /// match gives null.
        /// </summary>
        public static T GetChildOfType<T>(this DependencyObject dependencyObj)
            where T : DependencyObject
        {
            if (dependencyObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(dependencyObj); i++)
            {
                var child = VisualTreeHelper.GetChild(dependencyObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }

            return null;
        }
    }
}
