namespace ORWizard.Model
{
    /// <summary>Direction of the optimization criterion (index in the wizard's criterion type list).</summary>
    public enum ECriterionType
    {
        Maximal = 0,
        Minimal = 1
    }
}
