/*
 * The request carries only the item id, which the codec sends as key 0.
 */
namespace MMO.Common.Operations
{
    // An item jumps.
    public class Jump
    {
        public class Request
        {
            public int m_itemId;
        }
    }
}
