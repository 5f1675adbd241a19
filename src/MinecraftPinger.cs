/*
 * Asks a Minecraft-protocol server for its status over TCP and turns the JSON reply into a Status
 * object. RequestAsync connects and has Handshake announce the address and port and request the
 * status state. It then sends the status request and reads a reply framed by VarInt length
 * prefixes. GetVarInt and GetString build outgoing fields, while ReadVarInt and ReadBody parse
 * incoming ones.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using MCServerStatus.Models;

namespace MCServerStatus
{
    public class MinecraftPinger : IMinecraftPinger
    {
        private string Address { get; }
        private short Port { get; }
        
        public MinecraftPinger(string address, short port)
        {
            Address = address;
            Port = port;
        }

        private static int ReadVarInt(IEnumerable<byte> input) => ReadVarInt(input, out int _);

        /// <summary>
        /// Each byte carries 7 value bits, lowest group first, and a set high bit means another
        /// byte follows, so 0xAC 0x02 gives 44 | 2 &lt;&lt; 7 = 300. After more than five bytes it
        /// returns 0.
        /// </summary>
        private static int ReadVarInt(BinaryReader reader)
        {
            int value = 0;
            int length = 0;
            byte part;

            do
            {
                part = reader.ReadByte();
                value |= (part & 0x7F) << length++ * 7;

                if (length > 5)
                    return 0;
            } while ((part & 0x80) == 0x80);

            return value;
        }

        private static int ReadVarInt(IEnumerable<byte> input, out int count)
        {
            var inputList = input.ToList();

            var value = 0;
            var length = 0;

            count = 0;
            byte part;
            do
            {
                count++;
                part = inputList.First();
                inputList.RemoveAt(0);

                value |= (part & ~128) << length++ * 7;

                if (length > 5)
                    return 0;
            } while (part >= 128);

            return value;
        }

        /// <summary>
        /// Emits the low 7 bits first and sets the high bit on every byte but the last, so 300
        /// becomes 0xAC (44 | 128) and then 0x02.
        /// </summary>
        private static byte[] GetVarInt(int value)
        {
            var list = new List<byte>();

            while (true)
            {
                if ((value & ~127) == 0)
                {
                    list.Add((byte) value);
                    return list.ToArray();
                }

                list.Add((byte) (value & 127 | 128));
                value >>= 7;
            }
        }

        /// <summary>
        /// The VarInt prefix counts UTF-8 bytes, not characters, so "é" is sent as 0x02 followed by
        /// its two bytes.
        /// </summary>
        private static byte[] GetString(string content)
        {
            var list = new List<byte>();

            var bytes = Encoding.UTF8.GetBytes(content);
            list.AddRange(GetVarInt(bytes.Length));

            list.AddRange(bytes);

            return list.ToArray();
        }

        /// <summary>
        /// Runs the same status exchange as RequestAsync; no separate ping packet is sent.
        /// </summary>
        public Task<Status> PingAsync() => RequestAsync();
        
        public async Task<Status> RequestAsync()
        {
            using (var tcpclient = new TcpClient())
            {
                // Connection failures throw here, outside the try block, so they reach the caller
                // instead of becoming null.
                await tcpclient.ConnectAsync(Address, Port);
                if (!tcpclient.Connected)
                    return null;

                try
                {
                    Handshake(tcpclient);

                    var networkStream = tcpclient.GetStream();
                    var outwriter = new BinaryWriter(networkStream);
                    var inreader = new BinaryReader(networkStream);

                    // Written little-endian as 0x01 0x00, this is a packet of length 1 holding
                    // only packet id 0, the status request.
                    outwriter.Write((short)1);
                    outwriter.Flush();

                    // Skips the reply's packet length and then its packet id.
                    ReadVarInt(inreader);
                    ReadVarInt(inreader);

                    // Byte length of the JSON string that fills the rest of the packet.
                    var length = ReadVarInt(inreader);
                    if (length < 0)
                        return null;

                    var body = ReadBody(inreader, length);
                    var json = Encoding.UTF8.GetString(body);

                    // A connection that closes before the whole reply, or unreadable or malformed
                    // JSON, yields null rather than an exception.
                    return JsonConvert.DeserializeObject<Status>(json);
                }
                catch (Exception)
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Reads at most 4096 bytes at a time, so 10000 bytes arrive as 4096, 4096 and 1808; if the
        /// stream ends first, only the bytes received are returned.
        /// </summary>
        private static byte[] ReadBody(BinaryReader reader, int length)
        {
            using (var body = new MemoryStream())
            {
                var chunk = new byte[4096];
                var remaining = length;
                while (remaining > 0)
                {
                    var read = reader.Read(chunk, 0, Math.Min(chunk.Length, remaining));
                    if (read == 0)
                        break;
                    body.Write(chunk, 0, read);
                    remaining -= read;
                }
                return body.ToArray();
            }
        }

        private void Handshake(TcpClient tcpclient)
        {
            var packet = new MemoryStream();
            var writer = new BinaryWriter(packet);
            // Handshake packet id 0.
            writer.Write((byte)0);

            // Protocol version 4, then the address as a length-prefixed string.
            writer.Write(GetVarInt(4));
            writer.Write(GetString(Address));
            // The protocol sends the port big-endian, high byte first.
            writer.Write(new[] { (byte)(Port >> 8), (byte)Port });

            // Next state 1 asks the server to switch to status.
            writer.Write(GetVarInt(1));

            writer.Flush();
            packet.TryGetBuffer(out var buffer);

            var outwriter = new BinaryWriter(tcpclient.GetStream());
            // The packet goes out after a VarInt of its byte length, the framing used for every
            // packet.
            outwriter.Write(GetVarInt((int)packet.Length));

            outwriter.Write(buffer.ToArray(), 0, (int)packet.Length);
            outwriter.Flush();
        }
    }
}
