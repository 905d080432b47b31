using injector.ExchangeWebServices;

namespace injector.eswrapper
{
    public class ExtendedPropertyDefinition
    {
        public ExtendedPropertyDefinition(string propertySetId, int id, MapiPropertyTypeType type)
        {
            PropertySetId = propertySetId;
            Id = id;
            Type = type;
        }

        public string PropertySetId { get; private set; }
        public int Id { get; private set; }
        public MapiPropertyTypeType Type { get; private set; }
    }
}
