/*
 * A translucent black overlay with centred white text that a view lays over its content while it
 * waits; an alpha of 160 out of 255 lets the content show through dimly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Plugin.Sdk.Wpf.Controls
{
    /// <summary>
    /// Covers a view while it waits.
    /// </summary>
    public class WaitBorder : Border
    {
        public WaitBorder()
        {
            Background = new SolidColorBrush(Color.FromArgb(160, 0, 0, 0));
            Child = new TextBlock
            {
                Text = "Подождите…",
                Foreground = Brushes.White,
                FontSize = 24,
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
        }
    }
}
