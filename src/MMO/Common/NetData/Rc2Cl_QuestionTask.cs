/*
 * Carries a question task's text with its m_guid string, two public fields.
 */
namespace MMO.Common.NetData
{
    public class Rc2Cl_QuestionTask
    {
        public string m_guid;
        public string m_text;
    }
}
