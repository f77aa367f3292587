/*
 * Tests of the editor's remote control and its mute/solo manager. The first test lets Game act as
 * the game side over loopback TCP and decodes each message the editor sends with Frame. The second
 * test drives solo and mute rules on objects of the sample project. Both tests set
 * Manager.Instance to null before and after they run, and each then reads it again expecting a
 * usable manager. Game waits for port 48000 to be free both before it starts and after it is
 * disposed, so tests that run one after another don't compete for the listener.
 */
using System;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using rage.ToolLib;
using Rave.Instance;
using Rave.MuteSoloManager.Model;
using Rave.Types.Infrastructure.Interfaces.Objects;
using Tests.Core;
using Xunit;
using Manager = Rave.MuteSoloManager.MuteSoloManager;

namespace Tests.BuildSearchRemote
{
    public class RemoteControlTests
    {
        /// <summary>
        /// A game on loopback: after CONNECT it is sent the sound to play and the solo list, and
        /// its view-object request reaches OnViewObject with the object.
        /// </summary>
        [Fact]
        public void GameGetsPlaySoundAndSoloListAndAsksToViewAnObject()
        {
            using (var project = new CoreProject())
            {
                project.Open();
                var remoteControl = new Rave.RemoteControl.RemoteControl();
                // This is assigned before the game connects. The solo-list frame expected below is
                // not sent by any direct call in this test; it comes after SoloXOR on the manager.
                RaveInstance.RemoteControl = remoteControl;
                IObjectInstance viewed = null;
                remoteControl.OnViewObject += objectInstance => viewed = objectInstance;
                try
                {
                    // The remote control is passed as a factory so that Start runs only once Game
                    // has found the port free.
                    using (var game = new Game(() =>
                    {
                        remoteControl.Start();
                        return remoteControl;
                    }))
                    {
                        remoteControl.PlaySound("SHOT");
                        // The payload "SHOT\0" ends in a nul, so Frame returns it as text after
                        // command 2.
                        Assert.Equal("2:SHOT\0", Frame(game.Stream));

                        Manager.Instance = null;
                        Manager.Instance.SoloedObjectsChanged += e => { };
                        Manager.Instance.SoloXOR(new MuteSoloObject("SHOT", "SimpleSound"));
                        // Expected frame: command 7, then a count of 1, the hash of the type and
                        // the hash of the name, each shown by Frame as eight hex digits.
                        Assert.Equal("7:" + Hex(1, Hash("SimpleSound"), Hash("SHOT")), Frame(game.Stream));

                        // Request built by hand: command 8, a payload length of 8, then the hashes
                        // of "SOUNDS" and "RELOAD", each four bytes in the machine's byte order.
                        byte[] request = new byte[16];
                        BitConverter.GetBytes(8u).CopyTo(request, 0);
                        BitConverter.GetBytes(8u).CopyTo(request, 4);
                        BitConverter.GetBytes(Hash("SOUNDS")).CopyTo(request, 8);
                        BitConverter.GetBytes(Hash("RELOAD")).CopyTo(request, 12);
                        game.Stream.Write(request, 0, request.Length);
                        // The view event can arrive after Write returns, so the test polls up to
                        // 100 times at 50 ms, about 5 s, before it reads viewed.
                        for (int wait = 0; viewed == null && wait < 100; wait++)
                        {
                            Thread.Sleep(50);
                        }
                        Assert.Equal("RELOAD", viewed.Name);
                    }
                }
                finally
                {
                    Manager.Instance = null;
                }
            }
        }

        /// <summary>
        /// XOR leaves the object soloed alone (not a same-named object of another type), latch
        /// adds it, soloing an all-soloed selection unsolos it; muting a selection mutes all
        /// unless all are muted, which unmutes them.
        /// </summary>
        [Fact]
        public void SoloXorAndLatchAndMuteSelection()
        {
            using (var project = new CoreProject())
            {
                // Adds a Category also named SHOT, so the test can check that soloing a
                // SimpleSound SHOT leaves this one alone.
                project.Write("audio/Objects/Categories/MORE.XML", "<Objects><Category name='SHOT' /></Objects>");
                project.Open();
                RaveInstance.RemoteControl = new Rave.RemoteControl.RemoteControl();
                Manager.Instance = null;
                Manager manager = Manager.Instance;
                manager.SoloedObjectsChanged += e => { };
                manager.MutedObjectsChanged += e => { };
                IObjectInstance shot = project.Bank("SOUNDS", "WEAPONS").FindObjectInstance("SHOT"), reload = project.Find("RELOAD");

                manager.SoloXOR(new MuteSoloObject("SHOT", "SimpleSound"));
                Assert.False(project.Bank("CATEGORIES", "MORE").FindObjectInstance("SHOT").IsSoloed);
                // XOR on RELOAD drops SHOT, leaving RELOAD as the only soloed object.
                manager.SoloXOR(new MuteSoloObject("RELOAD", "SimpleSound"));
                Assert.False(shot.IsSoloed);
                Assert.Equal(new[] { "RELOAD" }, manager.SoloedObjects.Select(o => o.Name));

                // Latch adds SHOT beside RELOAD rather than replacing it.
                manager.SoloLatch(new MuteSoloObject("SHOT", "SimpleSound"));
                Assert.True(shot.IsSoloed && reload.IsSoloed);
                // Both are already soloed, so soloing the selection unsolos them.
                manager.SoloSelection(new[] { shot, reload });
                Assert.False(shot.IsSoloed || reload.IsSoloed);
                Assert.Empty(manager.SoloedObjects);

                // Muting SHOT first makes the selection only partly muted, so the next
                // MuteSelection should mute both.
                manager.MuteToggle(shot);
                manager.MuteSelection(new[] { shot, reload });
                Assert.True(shot.IsMuted && reload.IsMuted);
                Assert.Equal(2, manager.MutedObjects.Count);
                // Now both are muted, so the same call should unmute them.
                manager.MuteSelection(new[] { shot, reload });
                Assert.False(shot.IsMuted || reload.IsMuted);
                Manager.Instance = null;
            }
        }

        /// <summary>
        /// Gives the same key that the test expects inside the remote control's frames.
        /// </summary>
        private static uint Hash(string name)
        {
            return new Hash { Value = name }.Key;
        }

        /// <summary>
        /// X8 gives eight uppercase hex digits per value, so 1 becomes "00000001".
        /// </summary>
        private static string Hex(params uint[] values)
        {
            return string.Concat(values.Select(value => value.ToString("X8")));
        }

        /// <summary>
        /// The next message from the editor: "command:payload", a payload of u32s in hex unless
        /// it ends in a nul (a name).
        /// </summary>
        private static string Frame(Stream stream)
        {
            // System.IO.BinaryReader reads little-endian: first the command, then the payload
            // length, then that many bytes.
            var reader = new BinaryReader(stream);
            uint command = reader.ReadUInt32();
            byte[] payload = reader.ReadBytes((int)reader.ReadUInt32());
            // An 8-byte payload without a trailing nul becomes two u32 values in hex. "SHOT\0" is
            // kept as ASCII text, nul included.
            string text = payload.Length > 0 && payload[payload.Length - 1] == 0
                              ? Encoding.ASCII.GetString(payload)
                              : Hex(Enumerable.Range(0, payload.Length / 4).Select(i => BitConverter.ToUInt32(payload, i * 4)).ToArray());
            return command + ":" + text;
        }
    }

    /// <summary>
    /// A game connected to the editor's remote control on loopback (port 48000), which it has sent
    /// CONNECT (little-endian). Disposed, it disconnects and shuts the remote control down, and
    /// waits until the port is free again.
    /// </summary>
    internal sealed class Game : IDisposable
    {
        private readonly TcpClient m_client = new TcpClient();

        /// <summary>
        /// Starts the remote control (once the port is free) and connects to it.
        /// </summary>
        public Game(Func<Rave.RemoteControl.RemoteControl> start)
        {
            // A listener left from an earlier test would block Start, so the port has to be free
            // first.
            WaitForFreePort();
            RemoteControl = start();
            try
            {
                // The listener may not be accepting yet, so the connect is retried every 100 ms.
                // The assert fails the test after 50 failed attempts.
                for (int attempt = 0; !m_client.Connected; attempt++)
                {
                    try
                    {
                        m_client.Connect("127.0.0.1", 48000);
                    }
                    catch (SocketException)
                    {
                        Assert.True(attempt < 50);
                        Thread.Sleep(100);
                    }
                }
                Stream = m_client.GetStream();
                // If no message comes, Frame fails after 10 s instead of hanging.
                Stream.ReadTimeout = 10000;
                // CONNECT is command 1 as a little-endian u32, followed by a zero payload length.
                Stream.Write(new byte[] { 1, 0, 0, 0, 0, 0, 0, 0 }, 0, 8);
                // NumClients may update after the connect, so the test waits up to about 5 s
                // before it asserts exactly one client.
                for (int wait = 0; RemoteControl.NumClients == 0 && wait < 100; wait++)
                {
                    Thread.Sleep(50);
                }
                Assert.Equal(1, RemoteControl.NumClients);
            }
            catch
            {
                // Closes the socket and shuts the remote control down so the port is freed for the
                // next test, then rethrows the original failure.
                Dispose();
                throw;
            }
        }

        public Rave.RemoteControl.RemoteControl RemoteControl { get; private set; }

        public NetworkStream Stream { get; private set; }

        public void Dispose()
        {
            m_client.Close();
            RemoteControl.Shutdown();
            WaitForFreePort();
        }

        private static void WaitForFreePort()
        {
            // Binding a listener to the port and stopping it again succeeds only when nothing else
            // holds the port. The test fails after 50 tries at 100 ms each.
            for (int attempt = 0; ; attempt++)
            {
                var listener = new TcpListener(IPAddress.Any, 48000);
                try
                {
                    listener.Start();
                    listener.Stop();
                    return;
                }
                catch (SocketException)
                {
                    Assert.True(attempt < 50);
                    Thread.Sleep(100);
                }
            }
        }
    }
}
