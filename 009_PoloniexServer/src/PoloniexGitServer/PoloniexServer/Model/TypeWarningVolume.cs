/*
 * Three-state volume warning, with None as the zero default.
 */
namespace PoloniexServer.Model
{
    public enum TypeWarningVolume
    {
        None = 0,
        Exceeded = 1,
        Deficiencyed = 2
    }
}
