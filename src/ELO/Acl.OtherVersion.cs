/*
 * Access rights as bit flags, so rights combine, e.g. Read | Write gives 0x3, serialisable as a
 * data contract.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace velneVo.ELO
{
	#region ACL
	[DataContract()]
	[FlagsAttribute()]
	public enum ACL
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
	#endregion
}
