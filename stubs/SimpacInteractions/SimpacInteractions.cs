// Stand-in for the controller maker's library ObriRa.DALNOLOR.Lib.SimpacInteractions, working on a
// device stand-in that is a plain folder: SIMPAC_DEVICES\<host>\ (default: the working folder).
// Its `variables` file holds the controller's RTS variables as NAME=VALUE lines, its `files\`
// folder is the controller's file system. Connecting to a host without a device folder fails.
using System;
using System.IO;
using ObriRa.DALNOLOR.Simpati.Driver.C3K;
using StandIn;

namespace ObriRa.DALNOLOR.Lib.SimpacInteractions
{
    [Flags]
    public enum ConnectCommands
    {
        Rts = 1,
        FileTransfer = 2,
        RtsPCore = 4
    }

    public enum DisconnectCommands
    {
        All
    }

    public class SimpacInteractions
    {
        public Rts.Rts Rts { get; } = new Rts.Rts();

        public FileTransfer.FileTransfer FileTransfer { get; } = new FileTransfer.FileTransfer();

        /// <summary>Every device reached through this stand-in speaks the protocol of Simpac 1.1.</summary>
        public bool IsSimpac11 => Rts.IsConnected;

        public Return Connect(string host, ConnectCommands commands)
        {
            return Connect(host, commands, null, null);
        }

        public Return Connect(string host, ConnectCommands commands, string userName, string password)
        {
            var device = Path.Combine(KeyValueFile.SettingFolder("SIMPAC_DEVICES"), host);
            if (!Directory.Exists(device))
            {
                return new Return(false, $"Connect {commands} to {host}: no controller answers");
            }

            if ((commands & (ConnectCommands.Rts | ConnectCommands.RtsPCore)) != 0) Rts.Connect(device);
            if ((commands & ConnectCommands.FileTransfer) != 0) FileTransfer.Connect(device);
            return new Return(true, $"Connect {commands} to {host}: connected");
        }

        public void Disconnect()
        {
            Disconnect(DisconnectCommands.All, null);
        }

        public void Disconnect(DisconnectCommands commands, object state)
        {
            Rts.Disconnect();
            FileTransfer.Disconnect();
        }
    }
}
