using System.Windows;
using ReactiveUI;

namespace Plugin.Sdk.Wpf.ViewModels
{
    /// <summary>
    /// A screen whose <see cref="View"/> is the window it shows.
    /// </summary>
    public class AppRouterScreen : IScreen
    {
        public RoutingState Router { get; } = new RoutingState();

        public Window View { get; } = new Window
        {
            Title = "EvoKitchen",
            SizeToContent = SizeToContent.WidthAndHeight,
            WindowStartupLocation = WindowStartupLocation.CenterScreen,
            Topmost = true
        };

        /// <summary>
        /// Shows the view in the window, modal, until the window is closed.
        /// </summary>
        public void Show(IViewFor view)
        {
            View.Content = view;
            View.ShowDialog();
        }
    }
}
