namespace MMO.Common
{
    // The events that the reception server pushes to the client.
    public enum EEventCode : byte
    {
        AccountInfo = 1,
        ChangeGroupState,
        QuestionTask,
        RequestJoinGame,
        HaveReward,
        ChatMessage,
        ChangeFriendState,
        AddFriendRequest,
        GroupRequest,
        SalesInfo,
        Gift,
    }
}
