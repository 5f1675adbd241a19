/*
 * One player entry, with name and id, from the reply's sample list.
 */
namespace MCServerStatus.Models
{
    public class Player
    {
        public string Name { get; set; }
        public string Id { get; set; }
    }
}
