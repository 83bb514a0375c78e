// Stand-in for the Discord client's local IPC, which this machine lacks. Listens on the Unix socket
// $XDG_RUNTIME_DIR/discord-ipc-0 and speaks its framing: a little-endian int32 opcode, a
// little-endian int32 length, then that many bytes of UTF-8 JSON. It answers a handshake with
// READY and SET_ACTIVITY with the activity it was given, which it prints, and serves one
// connection after another until it is stopped.
using System;
using System.Buffers.Binary;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Discord
{
    internal class Program
    {
        const int Handshake = 0, Frame = 1, Close = 2, Ping = 3, Pong = 4;

        static void Main(string[] args)
        {
            string path = Path.Combine(Environment.GetEnvironmentVariable("XDG_RUNTIME_DIR"), "discord-ipc-0");
            File.Delete(path);
            using Socket listener = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
            listener.Bind(new UnixDomainSocketEndPoint(path));
            listener.Listen();
            Console.WriteLine($"Listening on {path}");
            while (true)
            {
                using Socket connection = listener.Accept();
                using NetworkStream stream = new NetworkStream(connection);
                try
                {
                    Serve(new BinaryReader(stream), stream);
                }
                catch (IOException)
                {
                    // The end of the stream or a lost connection ends it, as a close does
                }
            }
        }

        static void Serve(BinaryReader reader, Stream writer)
        {
            while (true)
            {
                int opcode = reader.ReadInt32();
                string body = Encoding.UTF8.GetString(reader.ReadBytes(reader.ReadInt32()));
                switch (opcode)
                {
                    case Handshake:
                        Send(writer, Frame, new JObject
                        {
                            ["cmd"] = "DISPATCH",
                            ["evt"] = "READY",
                            ["data"] = new JObject
                            {
                                ["v"] = 1,
                                ["config"] = new JObject { ["cdn_host"] = "localhost", ["api_endpoint"] = "localhost", ["environment"] = "stand-in" },
                                ["user"] = new JObject { ["id"] = "1", ["username"] = "stand-in", ["discriminator"] = "0" }
                            }
                        }.ToString());
                        break;
                    case Frame:
                        JObject message = JObject.Parse(body);
                        if ((string)message["cmd"] == "SET_ACTIVITY")
                        {
                            JToken activity = message["args"]?["activity"];
                            Console.WriteLine($"Presence: details \"{activity?["details"]}\", state \"{activity?["state"]}\", " +
                                $"large image \"{activity?["assets"]?["large_image"]}\" (\"{activity?["assets"]?["large_text"]}\")");
                            Send(writer, Frame, new JObject
                            {
                                ["cmd"] = "SET_ACTIVITY",
                                ["data"] = activity,
                                ["evt"] = null,
                                ["nonce"] = message["nonce"]
                            }.ToString());
                        }
                        break;
                    case Close:
                        return;
                    case Ping:
                        Send(writer, Pong, body);
                        break;
                }
            }
        }

        static void Send(Stream writer, int opcode, string body)
        {
            // The whole frame goes out in one write, as the library reads a frame in one read
            byte[] bytes = Encoding.UTF8.GetBytes(body);
            byte[] frame = new byte[8 + bytes.Length];
            BinaryPrimitives.WriteInt32LittleEndian(frame, opcode);
            BinaryPrimitives.WriteInt32LittleEndian(frame.AsSpan(4), bytes.Length);
            bytes.CopyTo(frame, 8);
            writer.Write(frame);
        }
    }
}
