/*
 * Two enums list the kinds of banner and of sale pack.
 */
namespace UI
{
    public enum EBannerType
    {
        OpenTank,
        Info,
    }

    public enum ESalePackType
    {
        STARTER,
        FREEDOM,
    }
}
