/*
 * Gives an operation's response as a plain object, for callers that do not know its type.
 */
namespace MMO.Common
{
    public interface IOperationHandler
    {
        object GetResponse();
    }
}
