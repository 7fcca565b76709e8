using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using VALRAVIA.Fmsg.Networking;

namespace VALRAVIA.Fmsg.Protocol
{
    public interface IFmsgStream
    {
        string Id { get; }

        FmsgStreamState State { get; }

        bool IsServer { get; }

        ConnectionInformation ConnectionInformation { get; set; }

        bool Connected { get; }

        bool Disconnected { get; }

        event EventHandler<FmsgStreamStateChangedEventArgs> StateChanged;

        event EventHandler<FmsgStreamSentEventArgs> MessageSent;

        event EventHandler MessageReceived;

        void Connect(string address, int port, bool encrypted = false);

        void Connect(Socket socket, ConnectionInformation info, X509Certificate encryptionCertificate = null);

        void Disconnect();

        FmsgMessage Receive();

        IEnumerable<FmsgMessage> ReceiveAll();

        void Send(FmsgMessage msg, Action onMessageQueued = null, Action onMessageDequeued = null);

        bool TrySend(FmsgMessage msg);
    }
}
