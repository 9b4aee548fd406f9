// Stand-in for Unity's DownloadHandler and DownloadHandlerAudioClip (UnityEngine.Networking): the received bytes, as text or decoded audio.
using System.Text;

namespace UnityEngine.Networking
{
    public class DownloadHandler
    {
        public byte[] data { get; internal set; }

        public string text
        {
            get { return data == null ? null : Encoding.UTF8.GetString(data); }
        }
    }

    public class DownloadHandlerAudioClip : DownloadHandler
    {
        private AudioClip m_Clip;

        /// <summary>The decoded clip; decoding a bad file throws InvalidDataException.</summary>
        public AudioClip audioClip
        {
            get
            {
                if (m_Clip == null && data != null)
                {
                    m_Clip = AudioDecoder.Decode(data);
                }
                return m_Clip;
            }
        }

        public static AudioClip GetContent(UnityWebRequest www)
        {
            return ((DownloadHandlerAudioClip)www.downloadHandler).audioClip;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        /// <summary>The file's own first bytes tell its format, so audioType is not needed.</summary>
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAudioClip());
        }
    }
}
