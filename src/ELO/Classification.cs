using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

namespace velneVo.ELO
{
    /// <summary>
    /// One document configuration: how a document of a CRM document field is filed in the archive
    /// (mask, short description, storage paths, rights and the options around filing).
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(Reference))]
    [KnownType(typeof(ELOUser))]
    public class Classification : ICloneable
    {
        public Classification()
        {
            Mask = new Mask();
            KurzBez = new Level();
            References = new List<Reference> { new Reference() };
            ACLUsers = new List<ELOUser>();
        }

        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public string ClassificationName { get; set; }
        [DataMember]
        public Mask Mask { get; set; }
        [DataMember]
        public Level KurzBez { get; set; }
        /// <summary>
        /// Reference 0 is the storage path of the document; every further one gets a link.
        /// </summary>
        [DataMember]
        public List<Reference> References { get; set; }
        [DataMember]
        public bool FullReferencesOnly { get; set; }
        [DataMember]
        public List<ELOUser> ACLUsers { get; set; }
        [DataMember]
        public bool DeleteDocumentOnAdd { get; set; }
        [DataMember]
        public bool DeleteDocumentsOnEntry { get; set; }
        [DataMember]
        public bool ExternalFromPostbox { get; set; }

        public int ReferenceCount { get { return References.Count; } }

        public void CreateKurzBez()
        {
            KurzBez = new Level();
        }

        public void DeleteKurzBez()
        {
            KurzBez = null;
        }

        /// <summary>
        /// Deep copy through the data contract, so values that are not data members start empty.
        /// </summary>
        public object Clone()
        {
            var serializer = new DataContractSerializer(typeof(Classification));
            using (var stream = new MemoryStream())
            {
                serializer.WriteObject(stream, this);
                stream.Position = 0;
                return serializer.ReadObject(stream);
            }
        }

        public override string ToString()
        {
            return ClassificationName ?? "";
        }
    }

    /// <summary>
    /// One storage path: its levels are the folders from the top down.
    /// </summary>
    [DataContract(Namespace = "")]
    [KnownType(typeof(Level))]
    public class Reference
    {
        public Reference()
        {
            LevelList = new List<Level>();
        }

        [DataMember]
        public List<Level> LevelList { get; set; }

        public int LevelCount { get { return LevelList.Count; } }

        public int GetConfiguredCount()
        {
            return LevelList.Count(level => level != null && level.IsConfigured);
        }
    }
}
