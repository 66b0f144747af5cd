/*
 * Asks to delete a friend by id; the response echoes that id with success.
 */
namespace MMO.Common.Operations
{
    public class Cl2Rc_DeleteFriend
    {
        public class Request
        {
            public int m_friendId;
        }

        public class Response
        {
            public bool m_success;
            public int m_friendId;
        }
    }
}
