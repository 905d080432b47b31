namespace LordaRio.ServiceClasses
{
    /// <summary>
    /// Code run on the main form's thread that returns the pressed control of a form.
    /// </summary>
    public delegate int FormRet();
}
