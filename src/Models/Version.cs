/*
 * Server version name and protocol number as reported in the status JSON.
 */
using System;
using Newtonsoft.Json;

namespace MCServerStatus.Models
{
    public class Version
    {
        public string Name { get; set; }
        public int Protocol { get; set; }
    }
}
