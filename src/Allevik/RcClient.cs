namespace Allevik
{
    // The reception client under the name that some files import; it is Reseption.RcClient.
    public class RcClient : Reseption.RcClient
    {
    }
}
