using System;

namespace PhoenixPoint.Geoscape.Levels
{
    /// <summary>
    /// An image that differs by language.
    /// </summary>
    [Serializable]
    public class LocalizedImageBind
    {
    }
}
