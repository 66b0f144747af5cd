namespace MMO.Common.NetData
{
    public class Rc2Cl_GroupRequest
    {
        public int m_accId;
        public string m_name;
    }

    // The group state commands as GroupDlg names them, with the values of MMO.Common.Operations.EGroupStateCommand.
    public enum EGroupStateCommand : byte
    {
        Create = MMO.Common.Operations.EGroupStateCommand.Create,
        Delete = MMO.Common.Operations.EGroupStateCommand.Delete,
        Change = MMO.Common.Operations.EGroupStateCommand.Change,
        GAME_CREATED = MMO.Common.Operations.EGroupStateCommand.GAME_CREATED,
    }
}
