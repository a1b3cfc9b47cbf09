/*
 * Enumerates JSON container kinds; None means no container.
 */
namespace Newtonsoft.Json
{
    internal enum JsonContainerType
    {
        None,
        Object,
        Array,
        Constructor
    }
}
