using System;

namespace PaintBrush.Core;

/// <summary>
///     Gives a feature class a display name.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
internal sealed class FeatureAttribute : Attribute
{
    /// <summary>
    /// Not inherited, so each feature class needs its own attribute.
    /// </summary>
    public FeatureAttribute(string name)
    {
        Name = name;
    }

    public string Name { get; }
}
