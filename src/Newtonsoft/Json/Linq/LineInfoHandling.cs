using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Linq
{
    /// <summary>
    /// Specifies how line information is handled when loading <see cref="JToken"/> objects.
    /// </summary>
    public enum LineInfoHandling
    {
        /// <summary>
        /// Ignore line information.
        /// </summary>
        Ignore = 0,
        /// <summary>
        /// Load line information.
        /// </summary>
        Load = 1,
    }
}
