/*
 * An empty class that the boolean global-variable getters take by reference, passed in as null.
 */
namespace FENBEREL
{
    public class IEasyLanguageObject
    {
    }
}
