/*
 * Implements IDialogService with a window built in code. ShowNotification creates a
 * NotificationDialog and shows it modally, so the call returns only after the user closes it. The
 * dialog sizes itself to its content, opens centred and on top, and its single button closes it.
 */
using System.Windows;
using System.Windows.Controls;
using Plugin.Sdk.Wpf.Interfaces;

namespace Plugin.Sdk.Wpf.Services
{
    public class DialogService : IDialogService
    {
        public void ShowNotification(string title, string message, string button) =>
            new NotificationDialog(title, message, button).ShowDialog();
    }

    /// <summary>
    /// A modal window with a title, a message and one button that closes it.
    /// </summary>
    public class NotificationDialog : Window
    {
        public NotificationDialog(string title, string message, string button)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            Topmost = true;

            // IsDefault and IsCancel make both Enter and Escape press this button, so the keyboard
            // closes the dialog the same way a click does.
            var closeButton = new Button { Content = button, IsDefault = true, IsCancel = true, MinWidth = 120, Margin = new Thickness(0, 16, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            closeButton.Click += (sender, args) => Close();
            // A MaxWidth of 480 with wrapping text keeps a long message from stretching the
            // self-sizing window. The title appears both in the caption and in bold inside the
            // window.
            Content = new StackPanel
            {
                Margin = new Thickness(16),
                MaxWidth = 480,
                Children =
                {
                    new TextBlock { Text = title, FontSize = 20, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap },
                    new TextBlock { Text = message, FontSize = 16, TextWrapping = TextWrapping.Wrap },
                    closeButton
                }
            };
        }
    }
}
