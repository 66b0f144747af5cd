/*
 * Two enums list the garage screen's states and the start button's states.
 */
namespace UI
{
    public enum EGarageScreenState
    {
        eMAIN,
        eGARAGE,
        eCASTOMIZE,
    }

    public enum StartButtonsState
    {
        START,
        READY,
        NOT_READY,
        MEMBERS_NOT_READY,
    }
}
