using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Resto.Front.Api.UI;

namespace Plugin.Sdk.Wpf.Controls
{
    /// <summary>
    /// A text input for a touch screen: a touch opens Front's keyboard, and what was typed there goes into <see cref="TextBox.Text"/>.
    /// </summary>
    public class TouchInputWithDescription : TextBox
    {
        public static readonly DependencyProperty ViewManagerProperty = DependencyProperty.Register(
            nameof(ViewManager), typeof(IViewManager), typeof(TouchInputWithDescription));

        public IViewManager ViewManager
        {
            get => (IViewManager)GetValue(ViewManagerProperty);
            set => SetValue(ViewManagerProperty, value);
        }

        protected override void OnPreviewMouseUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseUp(e);
            var text = ViewManager?.ShowKeyboard(string.Empty, Text);
            if (text != null)
            {
                Text = text;
            }
        }
    }
}
