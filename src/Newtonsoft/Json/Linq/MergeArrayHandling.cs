using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Utilities;
using Newtonsoft.Json.Linq;

namespace Newtonsoft.Json.Linq
{
    /// <summary>
    /// Specifies how <see cref="JContainer.Merge(object, JsonMergeSettings?)"/>handles merging of array values.
    /// </summary>
    public enum MergeArrayHandling
    {
        /// <summary>
        /// Concatenate arrays.
        /// </summary>
        Concat = 0,
        /// <summary>
        /// Union arrays, skipping items that already exist.
        /// </summary>
        Union = 1,
        /// <summary>
        /// Replace all array items.
        /// </summary>
        Replace = 2,
        /// <summary>
        /// Merge array items together, matched by index.
        /// </summary>
        Merge = 3
    }
}
