using System;

namespace Plugin.Sdk.Interfaces
{
    /// <summary>
    /// A background worker that the plug-in's start creates, holds and disposes.
    /// </summary>
    public interface IWorker : IDisposable
    {
    }
}
