/*
 * An empty internal class with no members or behavior.
 */
namespace BoxV2_02.Resource.Style
{
    class TreeStyle
    {
    }
}
