namespace MMO.Common.Operations
{
    // A player shows an emoji (its tag) to the others.
    public class SendEmojiMessage
    {
        public class Request
        {
            public string m_emoji;
        }
    }
}
