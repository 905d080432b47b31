namespace AsyncClient.DataTypes.Full
{
    /// <summary>
    /// A field of an item: what the injectors and the list build; the controller reads each as a SimpleField.
    /// </summary>
    public class Field : SimpleField
    {
    }
}
