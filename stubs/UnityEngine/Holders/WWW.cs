// Stand-in for the Unity engine (UnityEngine core): WWW, a real HTTP GET through HttpClient; a coroutine that
// yields it waits until the reply is in.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class WWW : CustomYieldInstruction
    {
        static readonly HttpClient s_Client = new HttpClient();

        readonly string m_Url;
        readonly Task m_Task;
        volatile bool m_Done;
        byte[] m_Bytes = new byte[0];
        string m_Error;

        public WWW(string url)
        {
            m_Url = url;
            m_Task = Fetch();
        }

        async Task Fetch()
        {
            try
            {
                using (HttpResponseMessage r = await s_Client.GetAsync(m_Url).ConfigureAwait(false))
                {
                    m_Bytes = await r.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                    if (!r.IsSuccessStatusCode)
                        m_Error = (int)r.StatusCode + " " + r.ReasonPhrase;
                }
            }
            catch (Exception e)
            {
                m_Error = e.GetBaseException().Message;
            }
            finally
            {
                m_Done = true;
            }
        }

        public override bool keepWaiting { get { return !m_Done; } }

        // null on success; read once the request is done.
        public string error { get { return m_Done ? m_Error : null; } }

        public string text { get { return m_Done ? Encoding.UTF8.GetString(m_Bytes) : ""; } }
    }
}
