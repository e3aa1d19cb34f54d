namespace Plugin.Sdk.Wpf.Interfaces
{
    public interface IDialogService
    {
        /// <summary>
        /// Shows a modal notification with one button that closes it.
        /// </summary>
        void ShowNotification(string title, string message, string button);
    }
}
