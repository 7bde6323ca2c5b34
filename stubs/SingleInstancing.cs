// Stand-in for the SingleInstancing library (no package): the first process of a given name
// owns a loopback port derived from that name; a later process finds the port taken, connects
// and hands its message over, and the first process passes it to its enforcer.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;

namespace SingleInstancing
{
    public interface ISingleInstanceEnforcer
    {
        void OnMessageReceived(MessageEventArgs e);

        void OnNewInstanceCreated(EventArgs e);
    }

    [Serializable]
    public class MessageEventArgs : EventArgs
    {
        public MessageEventArgs(object message)
        {
            Message = message;
        }

        public object Message { get; private set; }
    }

    public delegate ISingleInstanceEnforcer SingleInstanceEnforcerRetriever();

    public class SingleInstanceTracker : IDisposable
    {
        private readonly int port;
        private readonly TcpListener listener;

        /// <summary>
        /// The enforcer is asked for only when this is the first instance.
        /// </summary>
        public SingleInstanceTracker(string name, SingleInstanceEnforcerRetriever enforcerRetriever)
        {
            uint hash = 2166136261;
            foreach (char c in name)
            {
                hash = (hash ^ c) * 16777619;
            }

            port = 20000 + (int)(hash % 10000);
            try
            {
                listener = new TcpListener(IPAddress.Loopback, port);
                listener.Start();
            }
            catch (SocketException)
            {
                listener = null;
                return;
            }

            Enforcer = enforcerRetriever();
            new Thread(Listen) { IsBackground = true }.Start();
        }

        public bool IsFirstInstance
        {
            get { return listener != null; }
        }

        public ISingleInstanceEnforcer Enforcer { get; private set; }

        public void SendMessageToFirstInstance(object message)
        {
            using (var client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, port);
                using (NetworkStream stream = client.GetStream())
                {
                    new BinaryFormatter().Serialize(stream, message);
                }
            }
        }

        public void Dispose()
        {
            listener?.Stop();
        }

        private void Listen()
        {
            while (true)
            {
                object message;
                try
                {
                    using (TcpClient client = listener.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        message = new BinaryFormatter().Deserialize(stream);
                    }
                }
                catch (Exception ex) when (ex is SocketException || ex is ObjectDisposedException)
                {
                    return;
                }
                catch (Exception ex) when (ex is IOException || ex is System.Runtime.Serialization.SerializationException)
                {
                    continue;
                }

                Enforcer.OnNewInstanceCreated(EventArgs.Empty);
                Enforcer.OnMessageReceived(new MessageEventArgs(message));
            }
        }
    }
}
