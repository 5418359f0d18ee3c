/*
 * Lists the display modes, with values running from 0 to 6 in order.
 */
namespace Common.Enums
{
    public enum ViewType
    {
        Tiles, // 0
        Images, // 1
        Link, // 2
        ImagesInsideParent, // 3
        List, // 4
        None, // 5
        ListWithChildren //6
    }
}
