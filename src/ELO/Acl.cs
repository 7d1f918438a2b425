/*
 * Declares combinable access-right flags for data-contract serialization with an empty namespace;
 * each member takes its own bit, so rights can be OR-ed together.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;


namespace velneVo.ELO
{
    [DataContract(Namespace = "")]
    [Flags]
    public enum Acl
    {
        [EnumMember]
        Read = 0x1,
        [EnumMember]
        Write = 0x2,
        [EnumMember]
        Delete = 0x4,
        [EnumMember]
        Edit = 0x8,
        [EnumMember]
        List = 0x10,
        [EnumMember]
        Error = 0x20
    }
}
