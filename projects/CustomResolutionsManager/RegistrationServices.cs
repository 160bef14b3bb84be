using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;

namespace CustomResolutionsManager
{
    /// <summary>
    /// The framework's registration services; where the runtime does not implement the list of registrable types
    /// (Mono), it is worked out by the same rules: public, non-abstract, non-generic COM-visible classes with a public
    /// default constructor.
    /// </summary>
    class RegistrationServices : System.Runtime.InteropServices.RegistrationServices
    {
        public override Type[] GetRegistrableTypesInAssembly(Assembly assembly)
        {
            try
            {
                return base.GetRegistrableTypesInAssembly(assembly);
            }
            catch (NotImplementedException)
            {
                return assembly.GetExportedTypes().Where(t => t.IsClass && !t.IsAbstract && !t.ContainsGenericParameters
                    && IsComVisible(t) && t.GetConstructor(Type.EmptyTypes) != null).ToArray();
            }
        }

        static bool IsComVisible(Type type)
        {
            var visible = (ComVisibleAttribute)Attribute.GetCustomAttribute(type, typeof(ComVisibleAttribute), false)
                ?? (ComVisibleAttribute)Attribute.GetCustomAttribute(type.Assembly, typeof(ComVisibleAttribute));
            return visible == null || visible.Value;
        }
    }
}
