// Kinds of volume warnings (volume times the volume factor out of the platform's range).
namespace BitfinexServer.Model
{
    public enum TypeWarningVolume
    {
        None = 0,
        Exceeded = 1,
        Deficiencyed = 2
    }
}
