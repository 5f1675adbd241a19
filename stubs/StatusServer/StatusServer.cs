// A plain stand-in for a game server, not a game server: it answers the status request with the
// JSON text it is given and does nothing else.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StatusServer
{
    /// <summary>
    /// The handshake values as the stand-in read them.
    /// </summary>
    public record Handshake(int Length, int PacketId, int Protocol, string Address, int Port, int NextState);

    public class StatusServer : IDisposable
    {
        private readonly TcpListener listener;
        private readonly string status;

        public StatusServer(int port, string status)
        {
            this.status = status;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
        }

        public static async Task Main(string[] args)
        {
            using (var server = new StatusServer(int.Parse(args[0]), File.ReadAllText(args[1])))
            {
                while (true)
                {
                    try
                    {
                        Console.WriteLine(await server.ServeOneAsync());
                    }
                    catch (IOException e)
                    {
                        Console.WriteLine(e.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Serves one connection: reads the handshake and the status request, then answers with
        /// the status text.
        /// </summary>
        public async Task<Handshake> ServeOneAsync()
        {
            using (var client = await listener.AcceptTcpClientAsync())
            {
                var stream = client.GetStream();
                var reader = new BinaryReader(stream);
                var handshake = new Handshake(ReadVarInt(reader), ReadVarInt(reader), ReadVarInt(reader),
                    Encoding.UTF8.GetString(reader.ReadBytes(ReadVarInt(reader))),
                    reader.ReadByte() << 8 | reader.ReadByte(), ReadVarInt(reader));

                reader.ReadBytes(ReadVarInt(reader));

                var text = Encoding.UTF8.GetBytes(status);
                var packet = new MemoryStream();
                WriteVarInt(packet, 0);
                WriteVarInt(packet, text.Length);
                packet.Write(text, 0, text.Length);

                WriteVarInt(stream, (int)packet.Length);
                packet.WriteTo(stream);
                return handshake;
            }
        }

        private static int ReadVarInt(BinaryReader reader)
        {
            var value = 0;
            // There is no limit on how many bytes this loop reads, whereas the protocol caps a
            // VarInt at five bytes.
            for (var shift = 0; ; shift += 7)
            {
                var part = reader.ReadByte();
                value |= (part & 0x7F) << shift;
                if (part < 0x80)
                    return value;
            }
        }

        private static void WriteVarInt(Stream stream, int value)
        {
            for (; value >= 0x80; value >>= 7)
                stream.WriteByte((byte)(value & 0x7F | 0x80));
            stream.WriteByte((byte)value);
        }

        public void Dispose() => listener.Stop();
    }
}
