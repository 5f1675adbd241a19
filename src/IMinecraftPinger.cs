using MCServerStatus.Models;
using System.Threading.Tasks;

namespace MCServerStatus
{
    /// <summary>
    /// Both members perform the same status request; null when no reply can be read.
    /// </summary>
    public interface IMinecraftPinger
    {
        /// <summary>
        /// Returns a task to ping the server.
        /// </summary>
        Task<Status> PingAsync();

        /// <summary>
        /// Returns a task to request the server.
        /// </summary>
        Task<Status> RequestAsync();
    }
}
