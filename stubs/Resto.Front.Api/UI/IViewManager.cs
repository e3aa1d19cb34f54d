// Stand-in of iikoFront's API: only the members the plug-in calls.
namespace Resto.Front.Api.UI
{
    /// <summary>
    /// Front's dialogs, handed to a plug-ins menu button.
    /// </summary>
    public interface IViewManager
    {
        /// <returns>the text typed on Front's keyboard, or null when it was cancelled</returns>
        string ShowKeyboard(string caption, string initialText);
    }
}
