using System.Collections.Generic;
using System.Runtime.Serialization;

namespace velneVo.Config
{
    /// <summary>
    /// A dictionary that the data contract serializer writes as a list of key/value items and reads
    /// back.
    /// </summary>
    [CollectionDataContract(Namespace = "", ItemName = "Item", KeyName = "Key", ValueName = "Value")]
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
    }
}
