using System;

namespace Plugin.Sdk.Attributes
{
    /// <summary>
    /// The plug-in's start creates every class that carries this attribute.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PrecreationAttribute : Attribute
    {
    }
}
