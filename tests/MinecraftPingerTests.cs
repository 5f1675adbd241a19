using System.Threading.Tasks;
using MCServerStatus;
using Xunit;

namespace Tests
{
    public class MinecraftPingerTests
    {
        [Fact]
        public async Task PingAsyncReturnsEveryFieldOfALongStatus()
        {
            // A favicon of 5022 characters pushes both the string length and the packet length
            // above 127. Each of those lengths then needs a two-byte VarInt, so the pinger's
            // multi-byte decoding gets exercised.
            var favicon = "data:image/png;base64," + new string('A', 5000);
            var json = "{\"description\":{\"text\":\"Hello\"},\"version\":{\"name\":\"1.8.9\",\"protocol\":47},"
                + "\"players\":{\"max\":20,\"online\":2,\"sample\":[{\"name\":\"Alice\",\"id\":\"a-1\"},"
                + "{\"name\":\"Bob\",\"id\":\"b-2\"}]},\"favicon\":\"" + favicon + "\"}";

            using (var server = new StatusServer.StatusServer(25565, json))
            {
                IMinecraftPinger pinger = new MinecraftPinger("127.0.0.1", 25565);
                // This task is not awaited here because the server is still waiting on accept.
                // Awaiting it before the pinger connects would never finish.
                var serving = server.ServeOneAsync();
                var status = await pinger.PingAsync();
                Assert.Equal(25565, (await serving).Port);

                Assert.Equal("Hello", status.Description.Text);
                Assert.Equal("1.8.9", status.Version.Name);
                Assert.Equal(47, status.Version.Protocol);
                Assert.Equal(20, status.Players.Max);
                Assert.Equal(2, status.Players.Online);
                Assert.Equal(new[] { "Alice", "Bob" }, new[] { status.Players.Sample[0].Name, status.Players.Sample[1].Name });
                Assert.Equal(new[] { "a-1", "b-2" }, new[] { status.Players.Sample[0].Id, status.Players.Sample[1].Id });
                Assert.Equal(favicon, status.Favicon);
            }
        }

        [Fact]
        public async Task RequestAsyncReturnsNullWhenTheReplyIsNotJson()
        {
            using (var server = new StatusServer.StatusServer(25566, "not json"))
            {
                IMinecraftPinger pinger = new MinecraftPinger("127.0.0.1", 25566);
                var serving = server.ServeOneAsync();
                var status = await pinger.RequestAsync();
                await serving;

                Assert.Null(status);
            }
        }
    }
}
