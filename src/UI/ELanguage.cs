/*
 * Language codes, each with an equal full-name alias; NOT_INITED is -1.
 */
namespace UI
{
    public enum ELanguage
    {
        NOT_INITED = -1,
        EN = 0,
        English = EN,
        RU = 1,
        Russian = RU,
        PL = 2,
        Polish = PL,
    }
}
