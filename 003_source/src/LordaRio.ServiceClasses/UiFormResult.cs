namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Index of the pressed control of a yes/no form (text, No, Yes).
    /// </summary>
    public enum UiFormResult
    {
        Yes = 2
    }
}
