/*
 * A serializable user, group or key entry with its Acl, ID and Name. The three-argument
 * constructor builds users or groups, while the (keyID, name) constructor sets IsKey and leaves
 * IsGroup false.
 */
using System.Runtime.Serialization;


namespace velneVo.ELO
{
    [DataContract(Namespace = "")]
    [KnownType(typeof(Acl))]
    public class ELOUser
    {
        [DataMember]
        public Acl ACL;
        [DataMember]
        public bool IsGroup=false;
        [DataMember]
        public int ID=0;
        [DataMember]
        public string Name="";
        [DataMember]
        public bool IsKey=false;

        public ELOUser(string name, int id, bool isGroup)
        {
            this.Name = name;
            this.ID = id;
            this.IsGroup = isGroup;
        }

        public ELOUser(int keyID, string name)
        {
            this.ID = keyID;
            this.IsKey = true;
            this.Name = name;
        }

        public ELOUser() 
        {
        }

        public override string ToString()
        {
            // A null Name shows as an empty string, so display lists never get null.
            return (Name != null ? this.Name : "");
        }
    }
}
