
/*
 * Keeps Classification entries keyed by their integer ID in a dictionary that is serialized as a
 * data contract. Lookups hand out a clone, so edits stay private until SaveChangedConfiguration
 * writes the object back over an existing ID. New entries come either from
 * CreateNewDocumentConfiguration or from SaveNewConfiguration, and both refuse IDs already
 * present.
 */
using System.Runtime.Serialization;
using velneVo.ELO;

namespace velneVo.Config
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(int))]
    [KnownType(typeof(Classification))]
    [KnownType(typeof(SerializableDictionary<int, Classification>))]
    public class DocumentConfigurations
    {
        /// <summary>
        /// DataContractSerializer does not run constructors, so after deserialization the
        /// dictionary holds only what the serialized member supplied.
        /// </summary>
        public DocumentConfigurations()
        {
            DocumentConfiguations = new SerializableDictionary<int, Classification>();
        }

        [DataMember]
        public SerializableDictionary<int, Classification> DocumentConfiguations { get; set; }

        public bool TryGetDocumentConfiguration(int id, out Classification docConfig)
        {
            if (DocumentConfiguations.TryGetValue(id, out docConfig))
            {
                // Cloning keeps the caller's edits away from the stored entry.
                docConfig = docConfig.Clone() as Classification;
                return true;
            }
            else
                return false;
        }


        public bool CreateNewDocumentConfiguration(string name, int id, out Classification newConfig)
        {
            if (DocumentConfiguations.TryGetValue(id, out newConfig))
            {
                newConfig = null;
                return false;
            }
            else
            {
                // The returned object is the stored instance itself, so changes to it take effect
                // without saving.
                newConfig = new Classification() { ID = id, ClassificationName = name };
                DocumentConfiguations.Add(id, newConfig);
                return true;
            }
        }

        public bool SaveChangedConfiguration(Classification configuration)
        {
            if (DocumentConfiguations.ContainsKey(configuration.ID))
            {
                // Stores the passed object by reference, replacing the earlier entry.
                DocumentConfiguations[configuration.ID] = configuration;
                return true;
            }
            else
                return false;
        }

        public bool SaveNewConfiguration(Classification configuration)
        {
            if (DocumentConfiguations.ContainsKey(configuration.ID) == false)
            {
                DocumentConfiguations.Add(configuration.ID, configuration);
                return true;
            }
            else
                return false;
        }
    }
}
