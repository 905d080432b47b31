using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    static class FactoryItemType
    {
        public static ItemType CreateItemType(ItemTypesEnum type)
        {
            switch (type)
            {
                case ItemTypesEnum.Appointment:
                    return new CalendarItemType();
                case ItemTypesEnum.Task:
                    return new TaskType();
                case ItemTypesEnum.Contact:
                    return new ContactItemType();
                case ItemTypesEnum.Post:
                    return new PostItemType();
                case ItemTypesEnum.DistList:
                    return new DistributionListType();
                case ItemTypesEnum.Item:
                    return new ItemType();
                default:
                    return new MessageType();
            }
        }
    }
}
