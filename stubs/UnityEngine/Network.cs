// Stand-in for the Unity engine: the legacy Network class and NetworkPlayer (this machine's loopback address).
using System;

namespace UnityEngine
{
    public static class Network
    {
        private static readonly string s_Guid = Guid.NewGuid().ToString("N");

        /// <summary>
        /// Always loopback and port 0, unlike Unity's real network address.
        /// </summary>
        public static NetworkPlayer player { get { return new NetworkPlayer("127.0.0.1", 0, s_Guid); } }
    }

    public struct NetworkPlayer
    {
        private readonly string m_Ip;
        private readonly int m_Port;
        private readonly string m_Guid;

        internal NetworkPlayer(string ip, int port, string guid)
        {
            m_Ip = ip;
            m_Port = port;
            m_Guid = guid;
        }

        public string ipAddress { get { return m_Ip ?? string.Empty; } }
        public int port { get { return m_Port; } }
        public string externalIP { get { return m_Ip ?? string.Empty; } }
        public int externalPort { get { return m_Port; } }
        public string guid { get { return m_Guid ?? string.Empty; } }

        public override string ToString() { return ipAddress; }
    }
}
