namespace NorvaTec.Classes.UI
{
    /// <summary>
    /// The levels of the satisfaction selector, in the order its buttons are added: the first
    /// button takes the default value 0, so UNDEFINED (nothing chosen) lies outside that range.
    /// </summary>
    public enum SatisfactionLevel
    {
        UNDEFINED = -1,
        VERY_UNSATISFIED = 0,
        UNSATISFIED,
        NEUTRAL,
        SATISFIED,
        VERY_SATISFIED
    }
}
