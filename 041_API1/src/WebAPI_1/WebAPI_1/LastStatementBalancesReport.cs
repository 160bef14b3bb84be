/*
 * Wraps a repeated list of Balance messages under tag 1, with an extension object for unknown
 * fields.
 */
namespace WebAPI_1
{
	using System;
	using System.Collections.Generic;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"LastStatementBalancesReport")]
	public class LastStatementBalancesReport : IExtensible
	{
		
		/// <summary>
		/// Readonly and never null. With no balances nothing is written, and reading gives an empty
		/// list.
		/// </summary>
		private readonly List<Balance> _balance = new List<Balance>();
		[ProtoMember(1, Name=@"balance", DataFormat = DataFormat.Default)]
		public List<Balance> balance
		{
			get { return _balance; }
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
