using Newtonsoft.Json.Serialization;
using Newtonsoft.Json.Utilities;

namespace Newtonsoft.Json.Linq
{
    /// <summary>
    /// Specify how to handle comments while loading <see cref="JToken"/> objects.
    /// </summary>
    public enum CommentHandling
    {
        /// <summary>
        /// Ignore comments.
        /// </summary>
        Ignore = 0,
        /// <summary>
        /// Load comments as a <see cref="JValue"/> with type of <see cref="JTokenType.Comment"/>.
        /// </summary>
        Load = 1,
    }
}
