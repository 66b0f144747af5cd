/*
 * Group operations on Rc: a group action from EGroupAction, and the player's yes-or-no answer to a
 * server question identified by a guid string. Both get an empty Response.
 */
using System;
using MMO.Common;
using MMO.Common.Operations;
using MMO.Client.Unity.Reseption;

namespace MMO.Client.Unity.Operations
{
    public class Cl2Rc_GroupAction
    {
        public class Request
        {
            public EGroupAction m_action;
        }

        public class Response
        {
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, EGroupAction action, Action<IOperationHandler, EOpRet> callback)
        {
            rc.SendOperation(EOperationCode.GroupAction, new Request { m_action = action }, new Handler(), callback);
        }
    }

    // The player's answer to a question that the server asked (Rc2Cl_QuestionTask).
    public class Cl2Rc_ServerQuestionResult
    {
        public class Request
        {
            public string m_guid;
            public bool m_bResult;
        }

        public class Response
        {
        }

        public class Handler : OperationHandler<Response>
        {
        }

        public static void SendRequest(Rc rc, string guid, bool bResult, Action<IOperationHandler, EOpRet> callback)
        {
            // OpenQuestions drops by one before the send on every call, whatever the server later
            // replies. Calling this twice for one guid lowers it twice.
            rc.OpenQuestions--;
            rc.SendOperation(EOperationCode.ServerQuestionResult, new Request { m_guid = guid, m_bResult = bResult }, new Handler(), callback);
        }
    }
}
