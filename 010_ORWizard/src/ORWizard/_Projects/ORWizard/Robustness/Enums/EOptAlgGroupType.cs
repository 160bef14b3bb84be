/*
 * Three optimization algorithm groups: one exhaustive and two genetic variants, numbered 0 to 2.
 */
namespace ORWizard.Enums
{
    public enum EOptAlgGroupType
    {
        Exhaustive = 0,
        Genetic_Optimal = 1,
        Genetic_Custom = 2
    }
}
