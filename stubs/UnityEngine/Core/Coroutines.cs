// Stand-in for Unity's coroutine types and WWW (stubs/UnityEngine): the player loop resumes them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net.Http;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_owner;
        internal IEnumerator m_routine;
        internal string m_methodName;
        internal readonly Stack<IEnumerator> m_stack = new Stack<IEnumerator>();
        internal bool m_done;
        internal Func<bool> m_waitUntil;
        internal bool m_endOfFrame;
        internal int m_lastFrame = -1;
    }

    // A real HTTP request, run in the background; the coroutine waits on isDone.
    public class WWW : IDisposable
    {
        static readonly HttpClient s_client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
        volatile bool m_isDone;

        public WWW(string url)
        {
            this.url = url;
            s_client.GetAsync(url).ContinueWith(t =>
            {
                try
                {
                    HttpResponseMessage response = t.Result;
                    bytes = response.Content.ReadAsByteArrayAsync().Result;
                    if (!response.IsSuccessStatusCode) error = (int)response.StatusCode + " " + response.ReasonPhrase;
                }
                catch (Exception e)
                {
                    error = (e.InnerException ?? e).Message;
                }
                m_isDone = true;
            });
        }

        public string url { get; private set; }
        public bool isDone { get { return m_isDone; } }
        public string error { get; private set; }
        public byte[] bytes { get; private set; }
        /// <summary>
        /// Always decodes the bytes as UTF-8; Unity's WWW follows the charset given in the response
        /// headers.
        /// </summary>
        public string text { get { return bytes == null ? "" : System.Text.Encoding.UTF8.GetString(bytes); } }
        /// <summary>
        /// Does nothing here, even while the request is still running; Unity's Dispose aborts a
        /// transfer still in progress.
        /// </summary>
        public void Dispose() { }

        public static string EscapeURL(string s) { return System.Net.WebUtility.UrlEncode(s); }
    }
}
