// Stand-in for Unity's DownloadHandler and DownloadHandlerAudioClip (UnityEngine.Networking): the received bytes, as text or decoded audio.
using System;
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

        public DownloadHandlerAudioClip(string uri, AudioType audioType)
        {
            this.audioType = audioType;
        }

        public AudioType audioType { get; private set; }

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
            DownloadHandlerAudioClip handler = www.downloadHandler as DownloadHandlerAudioClip;
            if (handler == null)
            {
                throw new InvalidOperationException("The request's download handler is not a DownloadHandlerAudioClip.");
            }
            return handler.audioClip;
        }
    }

    public static class UnityWebRequestMultimedia
    {
        public static UnityWebRequest GetAudioClip(string uri, AudioType audioType)
        {
            return new UnityWebRequest(uri, new DownloadHandlerAudioClip(uri, audioType));
        }
    }
}
