/*
 * Loads a .NET assembly from a file and keeps the first COM-registrable type in it that implements
 * an interface with the given GUID; CreateInstance then makes objects of that type on request.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.InteropServices;
using BrineLia;

namespace CustomResolutionsManager
{
    class NetCOMFactory : ICOMFactory
    {
        private Type m_ComClassType;
        private Assembly asm;
        public NetCOMFactory(string FilePath, Guid _iface)
        {
            Trace.TraceInformation(String.Format("NetCOMFactory"));

            asm = AssemblyHelper.Load(FilePath);

            RegistrationServices regSvcs = new RegistrationServices();
            Type[] findArr;
            foreach (Type type in regSvcs.GetRegistrableTypesInAssembly(asm))
            {
                Trace.TraceInformation(type.FullName);
                // FindInterfaces calls TypeFilter for each interface the type implements, passing
                // _iface as the criteria, so a match is a plain GUID comparison; the loop returns
                // at the first type that matches.
                findArr = type.FindInterfaces(new TypeFilter(TypeFilter), _iface);
                if (findArr.Length > 0)
                {
                    m_ComClassType = type;
                    Trace.TraceInformation(String.Format("NetCOMFactory found type: {0}", m_ComClassType.ToString()));
                    return;
                }
            }
        }

        /// <summary>
        /// Returns null when creation throws, which includes the case where no type matched and
        /// m_ComClassType is still null.
        /// </summary>
        public object CreateInstance()
        {
            try
            {
                return Activator.CreateInstance(m_ComClassType);
            }
            catch (Exception)
            {
                return null;
            }
        }

        private static bool TypeFilter(Type t, object filterCriteria)
        {
            return t.GUID == (Guid)filterCriteria;
        }
    }
}
