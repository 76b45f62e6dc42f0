using System.Collections.Generic;
using System.Xml.Serialization;

namespace DDBS_test
{
    /// <summary>
    /// The root of Shard_config.xml: one Shard element a shard.
    /// </summary>
    [XmlRoot("Shards")]
    public class Shards
    {
        [XmlElement("Shard")]
        public List<Shard> ShardList { get; set; }
    }
}
