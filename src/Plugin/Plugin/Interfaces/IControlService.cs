using Plugin.App.Enums;

namespace Plugin.App.Interfaces
{
    /// <summary>
    /// ControlService gives (Unconfigured, 0, 0) when the server is down or refuses.
    /// </summary>
    public interface IControlService
    {
        /// <returns>the point's status, the minutes left of its stop or boost, and the boost's ratio</returns>
        (PointStatus, int, float) GetStatus();
        void SetBoost(int minutes, float ratio);
        void SetUnBoost();
        void SetPause(int minutes);
        void SetResume();
    }
}
