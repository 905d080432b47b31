/*
 * Gives each parser with recurrence its own recurrence parser, created at construction.
 */
namespace injector.eswrapper.xmlparser
{
    abstract class XmlParserWithRecurrence : XmlParser
    {
        protected XmlParserRecurrence m_recurrenceParser;

        public XmlParserWithRecurrence()
        {
            m_recurrenceParser = new XmlParserRecurrence();
        }
    }
}
