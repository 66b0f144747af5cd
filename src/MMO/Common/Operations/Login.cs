/*
 * Login exchange: the request carries an access token and a protocol id, and the response gives a
 * result (ok, server full, wrong version) and the account id.
 */
namespace MMO.Common.Operations
{
    public enum ELoginType
    {
        Ok,
        ErrorServerFull,
        ErrorVersion,
    }

    public class Login
    {
        public const int PROTOCOL_ID = 1;

        public class Request
        {
            public string m_accessToken;
            public int m_protocolId;
        }

        public class Response
        {
            public ELoginType m_eLoginType;
            public int m_iAccountId;
        }
    }
}
