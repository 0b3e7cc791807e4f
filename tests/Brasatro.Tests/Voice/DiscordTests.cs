/*
 * Stands in for the Discord client by serving a named pipe called discord-ipc-0 and speaking its
 * framing: an 8-byte header of opcode and length, then UTF-8 JSON. The tests write or clear the
 * app id file the game reads at start, then check that with an id the game sends a handshake and,
 * after a READY dispatch, a SET_ACTIVITY for the menu or the bakery, and that a bad length ends
 * the connection.
 */
using System;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading.Tasks;
using Brasatro.Host;
using UnityEngine;
using Xunit;

namespace Brasatro.Tests.Voice
{
    /// <summary>Discord presence, against a local pipe named as Discord's that the test serves.</summary>
    [Collection("Engine")]
    public sealed class DiscordTests : IDisposable
    {
        const string AppId = "123456789012345678";
        /// <summary>
        /// Beside the test binaries, where the game looks for the id; deleted in Dispose so other
        /// tests start without presence.
        /// </summary>
        static readonly string IdFile = Path.Combine(AppContext.BaseDirectory, "Resources", "DiscordAppId.txt");

        readonly string _data = Directory.CreateTempSubdirectory("brasatro-discord").FullName;

        public DiscordTests()
        {
            Environment.SetEnvironmentVariable("BRASATRO_DATA", _data);
            Directory.CreateDirectory(Path.GetDirectoryName(IdFile));
        }

        public void Dispose()
        {
            File.Delete(IdFile);
            Engine.Reset();
            Directory.Delete(_data, true);
        }

        /// <summary>The game from the start: its menu, or with <paramref name="solo"/> the bakery.</summary>
        static void Start(bool solo = false)
        {
            Engine.Reset();
            Program.Start();
            if (solo) { Program.Execute("click soloButton"); Program.Wait(0.2f); }
        }

        /// <summary>
        /// Allows one server instance at a time, so each one is disposed before the next game start
        /// serves again.
        /// </summary>
        static NamedPipeServerStream Serve() => new NamedPipeServerStream("discord-ipc-0", PipeDirection.InOut, 1);

        /// <summary>Waits for the game's connection and reads its handshake.</summary>
        static string Greeted(NamedPipeServerStream pipe)
        {
            // The first frame must be opcode 0, the handshake.
            Assert.True(pipe.WaitForConnectionAsync().Wait(5000), "the game never connected");
            var (op, json) = Read(pipe);
            Assert.Equal(0, op);
            return json;
        }

        static (int op, string json) Read(Stream pipe)
        {
            var header = Exactly(pipe, 8);
            // BitConverter reads the opcode from bytes 0 to 3 and the length from 4 to 7 in the
            // machine's byte order, as Write sends them.
            return (BitConverter.ToInt32(header, 0), Encoding.UTF8.GetString(Exactly(pipe, BitConverter.ToInt32(header, 4))));
        }

        static byte[] Exactly(Stream pipe, int count)
        {
            var buf = new byte[count];
            // A pipe read may return fewer bytes than asked, so this loops; a read of 0 means the
            // game closed its end.
            for (int n = 0; n < count;)
            {
                var read = pipe.ReadAsync(buf, n, count - n);
                Assert.True(read.Wait(5000), "the game sent nothing");
                if (read.Result == 0) throw new EndOfStreamException();
                n += read.Result;
            }
            return buf;
        }

        /// <summary>
        /// The length is passed apart from the JSON so a test can send one that does not match,
        /// such as -1.
        /// </summary>
        static void Write(Stream pipe, int op, int length, string json = "")
        {
            pipe.Write(BitConverter.GetBytes(op));
            pipe.Write(BitConverter.GetBytes(length));
            pipe.Write(Encoding.UTF8.GetBytes(json));
            pipe.Flush();
        }

        /// <summary>
        /// Opcode 1 with the true UTF-8 byte count, 2 for "{}".
        /// </summary>
        static void Reply(Stream pipe, string json) => Write(pipe, 1, Encoding.UTF8.GetByteCount(json), json);

        [Fact]
        public void WithAnIdTheGameGreetsDiscordAndShowsTheMenuThenTheBakeryAndWithoutOneStartsNothing()
        {
            // No id file, then a blank one, both leave the presence object uncreated.
            Start(solo: true);
            Assert.Null(GameObject.Find("DiscordPresence"));
            File.WriteAllText(IdFile, " \n");
            Start(solo: true);
            Assert.Null(GameObject.Find("DiscordPresence"));

            File.WriteAllText(IdFile, AppId + "\n");
            using (var menu = Serve())
            {
                Start();
                Assert.Equal("{\"v\":1,\"client_id\":\"" + AppId + "\"}", Greeted(menu));
                Reply(menu, "{\"cmd\":\"DISPATCH\",\"evt\":\"READY\"}");
                var (op, json) = Read(menu);
                Assert.Equal(1, op);
                Assert.StartsWith("{\"cmd\":\"SET_ACTIVITY\"", json);
                Assert.Contains("\"pid\":" + Environment.ProcessId + ",", json);
                // The menu's activity text; pid is this process, as the game runs inside the test.
                Assert.Contains("\"details\":\"In meniu\",\"state\":\"Brutarie in co-op\"", json);
                Reply(menu, "{}");
            }

            using var bakery = Serve();
            Start(solo: true);
            Greeted(bakery);
            Reply(bakery, "{\"cmd\":\"DISPATCH\",\"evt\":\"READY\"}");
            Assert.Contains("\"details\":\"In brutarie\"", Read(bakery).json);
        }

        [Fact]
        public void AReplyWithABadLengthDropsTheConnection()
        {
            File.WriteAllText(IdFile, AppId);
            using var pipe = Serve();
            Start();
            Greeted(pipe);
            // After a header with length -1 the game closes the pipe, so the next read ends.
            Write(pipe, 1, -1);
            Assert.Throws<EndOfStreamException>(() => Read(pipe));
        }
    }
}
