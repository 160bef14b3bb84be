/*
 * Adds only an on/off Active switch to IElement for line-based settings.
 */
namespace torlelio.interop
{
    using System;
    using System.Runtime.InteropServices;
    
    [ComImport, TypeIdentifier, Guid("4FBCB0DE-22BA-4EAD-9ED1-C760AC961D2A")]
    public interface ILineElement : IElement
    {
        bool Active { get; [param: In] set; }
    }
}
