// Stand-in for the game server: one connected client, as the server sees it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using com.zenmerix;
using RentaBex.PlayReal.Plugin.Network;

namespace Server.Game
{
    public class GameSession
    {
        private readonly TcpClient m_Client;
        private readonly object m_SendLock = new object();

        /// <summary>Null until the client has authenticated.</summary>
        public Player Player;
        public bool InLobby;
        public bool WantsStatistics;
        public bool WantsPresence;
        /// <summary>The game the player looks at, 0 for none.</summary>
        public long CurrentGame;
        /// <summary>Account ids whose presence the player follows.</summary>
        public readonly HashSet<int> Watched = new HashSet<int>();

        public GameSession(TcpClient aClient)
        {
            m_Client = aClient;
        }

        public int UserId
        {
            get { return Player != null ? Player.w_w_w_id : 0; }
        }

        /// <summary>Reads requests until the link ends, handing each to the server.</summary>
        public void Run()
        {
            try
            {
                BinaryReader vReader = new BinaryReader(m_Client.GetStream());
                while (true)
                {
                    ClientRequest vRequest = Packet.Read(vReader) as ClientRequest;
                    if (vRequest != null)
                    {
                        GameServer.Handle(this, vRequest);
                    }
                }
            }
            catch (Exception)
            {
            }
            Close();
            GameServer.Left(this);
        }

        public void Send(object aMessage)
        {
            try
            {
                lock (m_SendLock)
                {
                    Packet.Write(m_Client.GetStream(), aMessage);
                }
            }
            catch (Exception)
            {
                Close();
            }
        }

        public void Close()
        {
            m_Client.Dispose();
        }
    }
}
