using System.Windows;

namespace Plugin.Sdk.Wpf.Services
{
    /// <summary>
    /// Keeps the plug-in's theme; a view merges it into its resources.
    /// </summary>
    public class ResourceService
    {
        public ResourceDictionary Theme { get; } = new ResourceDictionary
        {
            // Scroll bars wide enough for a finger.
            [SystemParameters.VerticalScrollBarWidthKey] = 32.0,
            [SystemParameters.HorizontalScrollBarHeightKey] = 32.0
        };

        public void SetTheme(ResourceDictionary resources) => resources.MergedDictionaries.Add(Theme);
    }
}
