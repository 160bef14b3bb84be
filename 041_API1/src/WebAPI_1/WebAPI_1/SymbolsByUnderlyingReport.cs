/*
 * Wraps a repeated list of Symbol messages under tag 1. The list starts empty and only grows.
 */
namespace WebAPI_1
{
	using System;
	using System.Collections.Generic;
	using ProtoBuf;
	
	[global::System.Serializable, ProtoContract(Name=@"SymbolsByUnderlyingReport")]
	public class SymbolsByUnderlyingReport : IExtensible
	{
		
		/// <summary>
		/// Getter-only and never null. Decoded symbols are appended in the order they arrive.
		/// </summary>
		private readonly List<Symbol> _symbol = new List<Symbol>();
		[ProtoMember(1, Name=@"symbol", DataFormat = DataFormat.Default)]
		public List<Symbol> symbol
		{
			get { return _symbol; }
		}
		private IExtension extensionObject;
		IExtension IExtensible.GetExtensionObject(bool createIfMissing)
		{ return Extensible.GetExtensionObject(ref extensionObject, createIfMissing); }
	}
}
