/*
 * Holds the server description text read from the status JSON.
 */
using Newtonsoft.Json;

namespace MCServerStatus.Models
{
    public class Description
    {
        public string Text { get; set; }
    }
}
