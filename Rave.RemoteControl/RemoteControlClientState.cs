/*
 * Session with one connected game over TCP. Every message either way is a 4-byte command, a 4-byte
 * payload length and then the payload, written in the byte order the game showed in its CONNECT
 * header. The constructor starts a background receive thread. That thread checks for CONNECT, sets
 * the byte order, pushes the current mute and solo lists, then loops. It raises OnViewObject for
 * VIEWOBJECT requests and passes every other message to the RemoteControl's listeners. The public
 * methods may be called from other threads and all go through Send. When the receive thread ends
 * it closes the socket and removes the client.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Xml.Linq;
using rage;
using rage.Compiler;
using rage.Enums;
using rage.ToolLib;
using Rave.Instance;
using Rave.Metadata;
using Rave.Metadata.Infrastructure.Interfaces;
using Rave.RemoteControl.Infrastructure.Enums;
using Rave.RemoteControl.Infrastructure.Interfaces;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Rave.Utils;
using BinaryReader = rage.ToolLib.Reader.BinaryReader;
using BinaryWriter = rage.ToolLib.Writer.BinaryWriter;

namespace Rave.RemoteControl
{
    /// <summary>
    /// One connected game (see RemoteControlCommandEnums for the messages). The game's first
    /// message, CONNECT, tells its byte order; the editor then sends it the current mute and solo
    /// lists. VIEWOBJECT requests raise OnViewObject, other messages go to the listeners.
    /// </summary>
    public class RemoteControlClientState : IRemoteControlClientState
    {
        private readonly RemoteControl m_remoteControl;
        private readonly NetworkStream m_stream;
        private readonly object m_sendLock = new object();
        /// <summary>
        /// Set by the receive thread on CONNECT; messages sent before that are little-endian.
        /// </summary>
        private bool m_isBigEndian;

        public RemoteControlClientState(RemoteControl remoteControl, TcpClient tcpClient, IXmlBankMetaDataCompiler compiler)
        {
            m_remoteControl = remoteControl;
            TcpClient = tcpClient;
            m_stream = tcpClient.GetStream();
            // Without a compiler passed in, the session builds its own from the project settings.
            Compiler = compiler ?? new XmlBankMetaDataCompiler(RaveInstance.RaveLog, Configuration.ProjectSettings);
            // As a background thread, a blocked read does not keep the process alive.
            new Thread(ReceiveThreadMain) { IsBackground = true }.Start();
        }

        public event Action<IObjectInstance> OnViewObject;

        public TcpClient TcpClient { get; private set; }

        public IXmlBankMetaDataCompiler Compiler { get; private set; }

        public void Abort()
        {
            // Closing the socket ends the receive thread's pending read, so its finally block then
            // drops this client.
            TcpClient.Close();
        }

        public void OnObjectModified(IObjectInstance modifiedObject)
        {
            IMetadataManager manager;
            // Types without a metadata manager cannot be compiled, so no message is sent for them.
            if (!Compiler.MetadataManagers.TryGetValue(modifiedObject.Type, out manager))
            {
                return;
            }

            var document = new DocumentEntry
            {
                Document = new XDocument(new XElement("Objects", XElement.Parse(modifiedObject.Node.OuterXml))),
                DocumentPath = modifiedObject.Name
            };
            var data = new MemoryStream();
            var writer = new BinaryWriter(data, m_isBigEndian);
            // The object is compiled alone, wrapped in an Objects root, into the game's byte
            // order.
            manager.Compiler.Compile(new List<DocumentEntry> { document }, writer, Configuration.GetMetadataFile(modifiedObject.Type), 0, EnumRuntimeMode.rmodDev, null, true);
            Send(RemoteControlCommandEnums.OBJECTMODIFIED, w =>
            {
                // The type goes as the hash of its name, the same hash FindObject compares,
                // followed by the object's name hash and then the compiled bytes.
                w.Write(new Hash { Value = modifiedObject.Type }.Key);
                w.Write(modifiedObject.NameHash);
                w.BinWriter.Write(data.ToArray());
            });
        }

        public void PlaySound(string soundName)
        {
            Send(RemoteControlCommandEnums.PLAYSOUND, w => w.WriteCString(soundName));
        }

        public void SendBankPreviewUpdated(string path)
        {
            Send(RemoteControlCommandEnums.BANKPREVIEWUPDATED, w => w.WriteCString(path));
        }

        public void SetMuteList(List<KeyValuePair<uint, uint>> muteList)
        {
            Send(RemoteControlCommandEnums.MUTELIST, w => WriteList(w, muteList));
        }

        public void SetSoloList(List<KeyValuePair<uint, uint>> soloList)
        {
            Send(RemoteControlCommandEnums.SOLOLIST, w => WriteList(w, soloList));
        }

        public void StartAuditioningObject(uint metadataTypeHash, uint objectNameHash)
        {
            Send(RemoteControlCommandEnums.STARTAUDITION, w => WriteObject(w, metadataTypeHash, objectNameHash));
        }

        public void StopAuditioningObject(uint metadataTypeHash, uint objectNameHash)
        {
            Send(RemoteControlCommandEnums.STOPAUDITION, w => WriteObject(w, metadataTypeHash, objectNameHash));
        }

        public void StopSound()
        {
            Send(RemoteControlCommandEnums.STOPSOUND, w => { });
        }

        public void ViewObject(uint metadataTypeHash, uint objectNameHash)
        {
            Send(RemoteControlCommandEnums.VIEWOBJECT, w => WriteObject(w, metadataTypeHash, objectNameHash));
        }

        private static void WriteObject(BinaryWriter writer, uint metadataTypeHash, uint objectNameHash)
        {
            writer.Write(metadataTypeHash);
            writer.Write(objectNameHash);
        }

        private static void WriteList(BinaryWriter writer, List<KeyValuePair<uint, uint>> list)
        {
            // The count goes first, then each pair as two uints, so an empty list sends just a
            // zero count.
            writer.Write((uint)list.Count);
            foreach (KeyValuePair<uint, uint> entry in list)
            {
                WriteObject(writer, entry.Key, entry.Value);
            }
        }

        /// <summary>
        /// Sends a message; a game that has gone is dropped when its receive thread ends.
        /// </summary>
        private void Send(RemoteControlCommandEnums command, Action<BinaryWriter> writePayload)
        {
            var payload = new MemoryStream();
            // The payload is built first so that its length is known for the header.
            writePayload(new BinaryWriter(payload, m_isBigEndian));
            var message = new MemoryStream();
            var writer = new BinaryWriter(message, m_isBigEndian);
            writer.Write((uint)command);
            writer.Write((uint)payload.Length);
            writer.BinWriter.Write(payload.ToArray());
            try
            {
                // The lock keeps messages from several threads from interleaving on the stream.
                lock (m_sendLock)
                {
                    m_stream.Write(message.ToArray(), 0, (int)message.Length);
                }
            }
            catch (Exception e)
            {
                // Write failures are only logged; the broken connection is left to the receive
                // thread to detect.
                System.Diagnostics.Debug.WriteLine(e.ToString());
            }
        }

        private void ReceiveThreadMain()
        {
            try
            {
                byte[] header = ReadExactly(8);
                // CONNECT's value sits in the low byte of the command, which is the first byte in
                // little-endian order and the fourth in big-endian order. Anything else as the
                // first message ends the session.
                if (header == null || (header[0] != (byte)RemoteControlCommandEnums.CONNECT && header[3] != (byte)RemoteControlCommandEnums.CONNECT))
                {
                    return;
                }
                m_isBigEndian = header[3] == (byte)RemoteControlCommandEnums.CONNECT;
                // The CONNECT payload is read only to consume it; its length comes from the header
                // in the order just chosen.
                ReadExactly((int)new BinaryReader(new MemoryStream(header, 4, 4), m_isBigEndian).ReadUInt());
                if (m_remoteControl.CurrentMuteList != null)
                {
                    SetMuteList(m_remoteControl.CurrentMuteList);
                }
                if (m_remoteControl.CurrentSoloList != null)
                {
                    SetSoloList(m_remoteControl.CurrentSoloList);
                }

                while ((header = ReadExactly(8)) != null)
                {
                    var reader = new BinaryReader(new MemoryStream(header), m_isBigEndian);
                    var command = (RemoteControlCommandEnums)reader.ReadUInt();
                    // A closed connection in the middle of a payload ends the loop just as one
                    // between messages does.
                    byte[] payload = ReadExactly((int)reader.ReadUInt());
                    if (payload == null)
                    {
                        break;
                    }

                    if (command == RemoteControlCommandEnums.VIEWOBJECT)
                    {
                        var payloadReader = new BinaryReader(new MemoryStream(payload), m_isBigEndian);
                        IObjectInstance objectInstance = FindObject(payloadReader.ReadUInt(), payloadReader.ReadUInt());
                        if (objectInstance != null)
                        {
                            // Handlers run on this receive thread; an object that is not found is
                            // ignored.
                            OnViewObject.Raise(objectInstance);
                        }
                    }
                    else
                    {
                        // The listener list is copied so that listeners can be added or removed
                        // while a message is being handled.
                        foreach (IRemoteMessageListener listener in m_remoteControl.Listeners.ToList())
                        {
                            listener.ReceiveMessage(command, payload, m_isBigEndian);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                System.Diagnostics.Debug.WriteLine(e.ToString());
            }
            finally
            {
                TcpClient.Close();
                // This runs however the thread ends (closed socket, bad first message or
                // exception), so a session never stays registered after its reader stops.
                m_remoteControl.RemoveClient(this);
            }
        }

        private static IObjectInstance FindObject(uint metadataTypeHash, uint objectNameHash)
        {
            // Returns the first object with the given name hash among the tables whose type name
            // hashes to the given type hash, or null.
            return RaveInstance.ObjectLookupTables
                .Where(table => new Hash { Value = table.Key.Type }.Key == metadataTypeHash)
                .SelectMany(table => table.Value.Values)
                .FirstOrDefault(objectInstance => objectInstance.NameHash == objectNameHash);
        }

        /// <summary>
        /// Null when the connection closes first.
        /// </summary>
        private byte[] ReadExactly(int count)
        {
            var buffer = new byte[count];
            int read = 0;
            // Read may return fewer bytes than asked for, so it loops until the count is met. A
            // count of zero returns an empty array without reading.
            while (read < count)
            {
                int n = m_stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    return null;
                }
                read += n;
            }
            return buffer;
        }
    }
}
