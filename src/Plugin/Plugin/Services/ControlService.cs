/*
 * Turns the control client's status response into a tuple of point state, minutes and boost ratio,
 * and passes boost, unboost, pause and resume commands straight to the same client. GetStatus
 * catches all exceptions and reports them as Unconfigured, while the four setters let client
 * exceptions reach the caller.
 */
using System;
using System.Net;
using Clients.EvoKitchen.Interfaces;
using Plugin.App.Enums;
using Plugin.App.Interfaces;
using Serilog;

// ReSharper disable InheritdocConsiderUsage

namespace Plugin.App.Services
{
    public sealed class ControlService : IControlService
    {
        private readonly IControlClient _controlClient;
        private readonly ILogger _logger;
        public ControlService(IControlClient controlClient, ILogger logger)
        {
            _controlClient = controlClient;
            _logger = logger;
        }

        /// <summary>
        /// The tuple holds the state, the minutes left for a pause or boost, and the boost ratio,
        /// which is non-zero only in the Boosted case.
        /// </summary>
        public (PointStatus, int, float) GetStatus()
        {
            try
            {
                var status = _controlClient.GetStatus();
                // Any non-OK HTTP status is reported as Unconfigured without reading Data.
                if (status.StatusCode != HttpStatusCode.OK)
                {
                    return (PointStatus.Unconfigured, 0, 0f);
                }

                // Pause is checked before boost, so if both counts are positive the pause wins:
                // PausedFor 10 and BoostedFor 5 gives (Stopped, 10, 0).
                if (status.Data?.PausedFor > 0)
                {
                    _logger.Information("Point status: stop for {minutes} min.", status.Data.PausedFor);
                    return (PointStatus.Stopped, status.Data.PausedFor, 0);
                }

                if (status.Data?.BoostedFor > 0)
                {
                    _logger.Information("Point status: boost for {minutes} min.", status.Data.BoostedFor);
                    return (PointStatus.Boosted, status.Data.BoostedFor, status.Data.BoostRatio);
                }

                _logger.Information("Point status: normal", status.Data.BoostedFor);
                return (PointStatus.Normal, 0, 0);
            }
            catch (Exception e)
            {
                // A thrown error gives the same Unconfigured result as a non-OK response, so
                // callers can't tell the two apart.
                _logger.Information(e, "Failed to get point status: {ErrorMessage}", e.Message);
                return (PointStatus.Unconfigured, 0, 0f);
            }
        }

        public void SetBoost(int minutes, float ratio)
        {
            _controlClient.Boost(minutes, ratio);
        }

        public void SetUnBoost()
        {
            _controlClient.UnBoost();
        }

        public void SetPause(int minutes)
        {
            _controlClient.Pause(minutes);
        }

        public void SetResume()
        {
            _controlClient.Resume();
        }
    }
}
