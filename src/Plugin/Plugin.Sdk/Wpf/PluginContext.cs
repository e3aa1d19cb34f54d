using Autofac;

namespace Plugin.Sdk.Wpf
{
    public static class PluginContext
    {
        /// <summary>
        /// The container that the plug-in's start builds.
        /// </summary>
        public static IContainer Container { get; set; }
    }
}
