/*
 * Reads a host and a port from the command line, pings that server once and prints each field of
 * the status it gets back, or a short message when it gets none.
 */
using System;
using System.Threading.Tasks;
using MCServerStatus;
using MCServerStatus.Models;

namespace Example
{
    public static class Program
    {
        public static async Task Main(string[] args)
        {
            IMinecraftPinger pinger = new MinecraftPinger(args[0], short.Parse(args[1]));
            var status = await pinger.PingAsync();
            if (status == null)
            {
                Console.WriteLine("No status could be read.");
                return;
            }

            // Any part of the status may be missing, so each access uses ?. and prints empty text
            // for a missing part.
            Console.WriteLine($"Description: {status.Description?.Text}");
            Console.WriteLine($"Version: {status.Version?.Name} (protocol {status.Version?.Protocol})");
            Console.WriteLine($"Players: {status.Players?.Online} of {status.Players?.Max}");
            // A missing sample list becomes an empty array, so the loop prints no player lines.
            foreach (var player in status.Players?.Sample ?? Array.Empty<Player>())
                Console.WriteLine($"  {player.Name} {player.Id}");
            Console.WriteLine($"Favicon: {status.Favicon}");
        }
    }
}
