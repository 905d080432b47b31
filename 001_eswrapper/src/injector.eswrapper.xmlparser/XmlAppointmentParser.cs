/*
 * Converts appointment XML into an Exchange calendar item and back again. GetProperties reads the
 * source node field by field and sets the matching Specified flags. Attendees are sorted into
 * required, optional, resource and organizer slots, recurrence is handed to the shared recurrence
 * parser, and extended properties are collected and attached last. Server version decides between
 * the old MeetingTimeZone form and the newer start and end time zone ids. GetXml writes the same
 * fields in the same text formats, so dates and flags survive a round trip.
 */
using System;
using System.Xml;
using System.Collections.Generic;

using System.Globalization;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    class XmlAppointmentParser : XmlParserWithRecurrence
    {
        /// <summary>
        /// Fixes the parser kind, element tag and item class; the version defaults to ES2016 unless
        /// the caller passes an older one.
        /// </summary>
        public XmlAppointmentParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016) 
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Appointment;
            m_parserTag = "Appointment";
            m_classType = "IPM.Appointment";
            this.verES = ver;
        }

        /// <summary>
        /// Expects item to be a CalendarItemType already created for this parser kind, as GetItem
        /// does through the factory; returns NoNode without touching the item when no source node
        /// is set.
        /// </summary>
        public override ParserError GetProperties(ref ItemType item)
        {
            if (this.m_node == null) { return ParserError.NoNode; }

            var itemAppointment = item as CalendarItemType;
            var addExtProps = new List<ExtendedPropertyType>();
            // The item class is always overwritten with IPM.Appointment, whatever the factory set.
            itemAppointment.ItemClass = this.m_classType;

            // One buffer serves every optional field because TryToGetNodeValue writes it only on a
            // hit.
            string strTmp = "";
            if (TryToGetNodeValue(ref strTmp, "ConferenceType", this.m_node))
            {
                // Convert.ToInt32 throws on non-numeric text such as "video", and that exception
                // leaves GetProperties.
                itemAppointment.ConferenceType = Convert.ToInt32(strTmp);
                itemAppointment.ConferenceTypeSpecified = true;
            }

            if (TryToGetNodeValue(ref strTmp, "Start", this.m_node))
            {
                // Parses with the de-DE culture, so "31.12.2016 10:00:00" reads as the last day of
                // the year; GetXml formats with the same culture so both directions agree.
                itemAppointment.Start = DateTime.Parse(strTmp, new CultureInfo("de-DE", false));
                itemAppointment.StartSpecified = true;
            }

            if (TryToGetNodeValue(ref strTmp, "End", this.m_node))
            {
                itemAppointment.End = DateTime.Parse(strTmp, new CultureInfo("de-DE", false));
                itemAppointment.EndSpecified = true;
            }

            if (TryToGetNodeValue(ref strTmp, "IsAllDayEvent", this.m_node))
            {
                // Only the exact text "1" means true; "true" or "0" both give false.
                itemAppointment.IsAllDayEvent = strTmp == "1" ? true : false;
                itemAppointment.IsAllDayEventSpecified = true;
                // The raw flag text is also stored as an integer extended property in the given
                // property set, id 0x8207, alongside the typed field.
                addExtProps.Add(CreateExtendedProperty("00062002-0000-0000-C000-000000000046", 0x8207, MapiPropertyTypeType.Integer, strTmp));
            }

            if (TryToGetNodeValue(ref strTmp, "IsOnlineMeeting", this.m_node))
            {
                itemAppointment.IsOnlineMeeting = strTmp == "1" ? true : false;
                itemAppointment.IsOnlineMeetingSpecified = true;
            }

            if (TryToGetNodeValue(ref strTmp, "LegacyFreeBusyStatus", this.m_node))
            {
                // An unknown status name falls back to the enum's zero value through
                // GetEnumByName.
                itemAppointment.LegacyFreeBusyStatus = GetEnumByName<LegacyFreeBusyType>(strTmp);
                // WorkingElsewhere is replaced by Tentative when the target version is older than
                // ES2013.
                if (itemAppointment.LegacyFreeBusyStatus == LegacyFreeBusyType.WorkingElsewhere && verES < ExchangeVersion.ES2013)
                {
                    itemAppointment.LegacyFreeBusyStatus = LegacyFreeBusyType.Tentative;
                }
                itemAppointment.LegacyFreeBusyStatusSpecified = true;
            }

            // Set on every call, so a missing Location element clears any value already on the
            // item to null.
            itemAppointment.Location = TryToGetNodeValue("Location", this.m_node);

            // Servers up to ES2007 get a MeetingTimeZone with a base offset, a name and daylight
            // rules; later versions get only start and end time zone ids.
            if (verES <= ExchangeVersion.ES2007)
            {
                var node = this.m_node.SelectSingleNode("MeetingTimeZone");
                if (node != null)
                {
                    itemAppointment.MeetingTimeZone = new TimeZoneType();
                    itemAppointment.MeetingTimeZone.BaseOffset = TryToGetNodeValue("BaseOffset", node);
                    var mtz = TryToGetNodeValue("TimeZoneName", node);
                    itemAppointment.MeetingTimeZone.TimeZoneName = mtz;
                    // Must run after MeetingTimeZone is created just above, because
                    // SetDaylightSavingTime writes into its Standard and Daylight parts.
                    SetDaylightSavingTime(item, mtz);

                }
            }
            else
            {
                if (TryToGetNodeValue(ref strTmp, "StartTimeZone", this.m_node))
                {
                    itemAppointment.StartTimeZone = new TimeZoneDefinitionType();
                    itemAppointment.StartTimeZone.Id = strTmp;
                }

                if (TryToGetNodeValue(ref strTmp, "EndTimeZone", this.m_node))
                {
                    itemAppointment.EndTimeZone = new TimeZoneDefinitionType();
                    itemAppointment.EndTimeZone.Id = strTmp;
                }
            }

            itemAppointment.NetShowUrl = TryToGetNodeValue("NetShowUrl", this.m_node);
            // Each Attendees/EmailAddress element becomes one attendee; entries with neither
            // address nor name give a null mailbox and are skipped.
            var nodeAttendees = this.m_node.SelectNodes("Attendees/EmailAddress");
            if (nodeAttendees.Count > 0)
            {
                var required = new List<AttendeeType>();
                var optional = new List<AttendeeType>();
                var resources = new List<AttendeeType>();
                for (int i = 0; i < nodeAttendees.Count; i++)
                {
                    var item2 = new AttendeeType();
                    item2.Mailbox = GetEmailAddress(nodeAttendees[i]);
                    if (item2.Mailbox == null)
                    {
                        continue;
                    }
                    // Attendees default to one-off addresses; only the organizer is later switched
                    // to a mailbox type.
                    item2.Mailbox.MailboxType = MailboxTypeType.OneOff;

                    // A missing AttendeeType child is passed as the empty string, which
                    // GetEnumByName turns into the enum's zero value.
                    var strValueType = GetNodeValueIfExist("AttendeeType", nodeAttendees[i], "");
                    var AttType = GetEnumByName<AttendeeTypeEnum>(strValueType);
                    switch (AttType)
                    {
                        case AttendeeTypeEnum.Optional:
                            optional.Add(item2);
                            break;
                        // The organizer is not an attendee entry; if several entries claim it, the
                        // last one wins, and the mailbox object is shared with item2 so its type
                        // changes to Mailbox.
                        case AttendeeTypeEnum.Organizer:
                            itemAppointment.Organizer = new SingleRecipientType();
                            itemAppointment.Organizer.Item = item2.Mailbox;
                            itemAppointment.Organizer.Item.MailboxType = MailboxTypeType.Mailbox;
                            break;
                        case AttendeeTypeEnum.Resources:
                            resources.Add(item2);
                            break;
                        // Any type other than Optional, Organizer or Resources, including an
                        // unrecognized one, counts as required.
                        default:
                            required.Add(item2);
                            break;
                    }
                }
                // Arrays are assigned only when non-empty, so a category with no entries stays
                // null on the item.
                if (required.Count > 0)
                {
                    itemAppointment.RequiredAttendees = required.ToArray();
                }
                if (optional.Count > 0)
                {
                    itemAppointment.OptionalAttendees = optional.ToArray();
                }
                if (resources.Count > 0)
                {
                    itemAppointment.Resources = resources.ToArray();
                }
            }

            // Recurrence parsing is left to the shared recurrence parser, which reads the
            // Recurrence child of the same node.
            itemAppointment.Recurrence = m_recurrenceParser.CreateAppointmentRecurrence("Recurrence", this.m_node);

            var nodeFrom = this.m_node.SelectSingleNode("From/EmailAddress");
            if (nodeFrom != null)
            {
                var From = GetEmailAddress(nodeFrom);
                if (From != null)
                {
                    // When a From address is present, its address goes to tag 0x0C1F and its name
                    // to both 0x0C1A and 0x0042 as string properties.
                    addExtProps.Add(CreateExtendedProperty(0x0C1F, MapiPropertyTypeType.String, From.EmailAddress));
                    addExtProps.Add(CreateExtendedProperty(0x0C1A, MapiPropertyTypeType.String, From.Name));
                    addExtProps.Add(CreateExtendedProperty(0x0042, MapiPropertyTypeType.String, From.Name));
                }
            }

            // Extended properties are attached last so all those gathered above go onto the item
            // in one merge.
            this.AddExtendedPropsToItem(ref item, addExtProps);

            return ParserError.OK;
        }

        /// <summary>
        /// Fills the Standard and Daylight rules of an already created MeetingTimeZone from the
        /// time zone name; it returns at once if the item is not a calendar item.
        /// </summary>
        private void SetDaylightSavingTime(ItemType item, string timeZone)
        {
            CalendarItemType itemAppointment = item as CalendarItemType;
            if (itemAppointment == null)
            {
                return;
            }
            RelativeYearlyRecurrencePatternType standardDesctription = null;
            RelativeYearlyRecurrencePatternType daylightDesctription = null;

            // Both parts are created before the switch because every case sets their Time.
            itemAppointment.MeetingTimeZone.Standard = new TimeChangeType();
            itemAppointment.MeetingTimeZone.Daylight = new TimeChangeType();
            switch (timeZone)
            {
                case "Pacific Standard Time":
                    standardDesctription = CreateTimeDescription(DayOfWeekType.Sunday, DayOfWeekIndexType.First, MonthNamesType.November);
                    daylightDesctription = CreateTimeDescription(DayOfWeekType.Sunday, DayOfWeekIndexType.Second, MonthNamesType.March);
                    // The change time uses today's date with only the hour fixed, here 2:00; the
                    // rule itself comes from the recurrence pattern.
                    itemAppointment.MeetingTimeZone.Standard.Time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 2, 0, 0);
                    itemAppointment.MeetingTimeZone.Daylight.Time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 2, 0, 0);
                    break;
                case "AUS Eastern Standard Time":
                    standardDesctription = CreateTimeDescription(DayOfWeekType.Sunday, DayOfWeekIndexType.First, MonthNamesType.October);
                    daylightDesctription = CreateTimeDescription(DayOfWeekType.Sunday, DayOfWeekIndexType.First, MonthNamesType.April);
                    itemAppointment.MeetingTimeZone.Standard.Time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 2, 0, 0);
                    itemAppointment.MeetingTimeZone.Daylight.Time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 2, 0, 0);
                    break;
                case "Russian Standard Time":
                    standardDesctription = CreateTimeDescription(DayOfWeekType.Sunday, DayOfWeekIndexType.Last, MonthNamesType.October);
                    daylightDesctription = CreateTimeDescription(DayOfWeekType.Sunday, DayOfWeekIndexType.Last, MonthNamesType.March);
                    itemAppointment.MeetingTimeZone.Standard.Time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 2, 0, 0);
                    itemAppointment.MeetingTimeZone.Daylight.Time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 2, 0, 0);
                    break;
                // These four zone names share one rule: last Sunday of October and of April, at
                // 1:00.
                case "W. Europe Standard Time":
                case "Central Europe Standard Time":
                case "Central European Standard Time":
                case "Romance Standard Time":
                    standardDesctription = CreateTimeDescription(DayOfWeekType.Sunday, DayOfWeekIndexType.Last, MonthNamesType.October);
                    daylightDesctription = CreateTimeDescription(DayOfWeekType.Sunday, DayOfWeekIndexType.Last, MonthNamesType.April);
                    itemAppointment.MeetingTimeZone.Standard.Time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 1, 0, 0);
                    itemAppointment.MeetingTimeZone.Daylight.Time = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 1, 0, 0);
                    break;
                default:
                    break;
            }
            // Any name not listed above, including null, falls back to first Sunday of October and
            // April, with fixed dates of 2 May and 1 April at 2:00 in the current year.
            if (standardDesctription == null)
            {
                standardDesctription = CreateTimeDescription(DayOfWeekType.Sunday, DayOfWeekIndexType.First, MonthNamesType.October);
                daylightDesctription = CreateTimeDescription(DayOfWeekType.Sunday, DayOfWeekIndexType.First, MonthNamesType.April);
                itemAppointment.MeetingTimeZone.Standard.Time = new DateTime(DateTime.Now.Year, 5, 2, 2, 0, 0);
                itemAppointment.MeetingTimeZone.Daylight.Time = new DateTime(DateTime.Now.Year, 4, 1, 2, 0, 0);
            }

            itemAppointment.MeetingTimeZone.Standard.Item = standardDesctription;
            // Offsets are the same for every zone: none for standard time, minus sixty minutes for
            // daylight time.
            itemAppointment.MeetingTimeZone.Standard.Offset = "PT0M";
            itemAppointment.MeetingTimeZone.Daylight.Item = daylightDesctription;
            itemAppointment.MeetingTimeZone.Daylight.Offset = "-PT60M";
        }

        /// <summary>
        /// Stores the weekday as its enum name, so Sunday becomes the string "Sunday".
        /// </summary>
        private RelativeYearlyRecurrencePatternType CreateTimeDescription(DayOfWeekType dayOfWeek, DayOfWeekIndexType dayOfWeekIndex, MonthNamesType month)
        {
            return new RelativeYearlyRecurrencePatternType
            {
                DaysOfWeek = dayOfWeek.ToString(),
                DayOfWeekIndex = dayOfWeekIndex,
                Month = month
            };
        }

        /// <summary>
        /// Writes each attendee as an EmailAddress element with an AttendeeType child holding the
        /// enum name, so GetProperties can sort it back into the same slot; a null array writes
        /// nothing.
        /// </summary>
        private void AppendAttendeesXml(XmlNode parent, AttendeeType[] attendees, AttendeeTypeEnum type)
        {
            if (attendees == null) { return; }
            foreach (var attendee in attendees)
            {
                var xmlAtt = parent.AppendChild(this.GetEmailAdressXml(attendee.Mailbox));
                xmlAtt.AppendChild(m_XmlDoc.CreateElement("AttendeeType")).InnerText = type.ToString();
            }
        }

        /// <summary>
        /// Builds an Appointment element in m_XmlDoc and returns it unattached; the caller decides
        /// where to append it.
        /// </summary>
        public override XmlNode GetXml(ItemType item)
        {
            var itemApp = item as CalendarItemType;
            XmlNode cur_node = m_XmlDoc.CreateElement("Appointment");

            // CalendarItemType1 and MyResponseType are written here although GetProperties does
            // not read them back.
            if (itemApp.CalendarItemType1Specified)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("CalendarItemType1"));
                xmlTmp.InnerText = itemApp.CalendarItemType1.ToString();
            }

            if (itemApp.ConferenceTypeSpecified)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("ConferenceType"));
                xmlTmp.InnerText = itemApp.ConferenceType.ToString();
            }

            if (itemApp.StartSpecified)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("Start"));
                // Same de-DE format that GetProperties parses, for example "31.12.2016 10:00:00".
                xmlTmp.InnerText = itemApp.Start.ToString(new CultureInfo("de-DE", false));
            }

            if (itemApp.EndSpecified)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("End"));
                xmlTmp.InnerText = itemApp.End.ToString(new CultureInfo("de-DE", false));
            }

            if (itemApp.IsAllDayEventSpecified)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("IsAllDayEvent"));
                // Booleans become "1" or "0", which GetProperties maps back to true and false.
                xmlTmp.InnerText = Convert.ToInt32(itemApp.IsAllDayEvent).ToString();
            }

            if (itemApp.IsOnlineMeetingSpecified)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("IsOnlineMeeting"));
                xmlTmp.InnerText = Convert.ToInt32(itemApp.IsOnlineMeeting).ToString();
            }

            if (itemApp.LegacyFreeBusyStatusSpecified)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("LegacyFreeBusyStatus"));
                xmlTmp.InnerText = itemApp.LegacyFreeBusyStatus.ToString();
            }

            if (itemApp.Location != null)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("Location"));
                xmlTmp.InnerText = itemApp.Location;
            }

            // Only the base offset and name are written; the Standard and Daylight rules are
            // rebuilt from the name when the XML is parsed for an old server.
            if (itemApp.MeetingTimeZone != null)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("MeetingTimeZone"));
                var xmlTz = xmlTmp.AppendChild(m_XmlDoc.CreateElement("BaseOffset"));
                xmlTz.InnerText = itemApp.MeetingTimeZone.BaseOffset;
                xmlTz = xmlTmp.AppendChild(m_XmlDoc.CreateElement("TimeZoneName"));
                xmlTz.InnerText = itemApp.MeetingTimeZone.TimeZoneName;
            }

            if (itemApp.MyResponseTypeSpecified)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("MyResponseType"));
                xmlTmp.InnerText = itemApp.MyResponseType.ToString();
            }

            if (itemApp.NetShowUrl != null)
            {
                var xmlTmp = cur_node.AppendChild(m_XmlDoc.CreateElement("NetShowUrl"));
                xmlTmp.InnerText = itemApp.NetShowUrl;
            }

            // The Attendees element is emitted only if at least one category has entries or an
            // organizer exists.
            if ((itemApp.RequiredAttendees != null && itemApp.RequiredAttendees.Length > 0)
                || (itemApp.OptionalAttendees != null && itemApp.OptionalAttendees.Length > 0)
                || (itemApp.Resources != null && itemApp.Resources.Length > 0)
                || (itemApp.Organizer != null && itemApp.Organizer.Item != null))
            {
                var xmlTz = cur_node.AppendChild(m_XmlDoc.CreateElement("Attendees"));
                if (itemApp.RequiredAttendees != null)
                {
                    // Required attendees are written without an AttendeeType child.
                    foreach (var attendee in itemApp.RequiredAttendees)
                    {
                        xmlTz.AppendChild(this.GetEmailAdressXml(attendee.Mailbox));
                    }
                }
                AppendAttendeesXml(xmlTz, itemApp.OptionalAttendees, AttendeeTypeEnum.Optional);
                AppendAttendeesXml(xmlTz, itemApp.Resources, AttendeeTypeEnum.Resources);
                if (itemApp.Organizer != null && itemApp.Organizer.Item != null)
                {
                    // The organizer is wrapped in a one-element array so it gets the same
                    // EmailAddress layout with an Organizer tag.
                    AppendAttendeesXml(xmlTz, new AttendeeType[] { new AttendeeType { Mailbox = itemApp.Organizer.Item } }, AttendeeTypeEnum.Organizer);
                }
            }

            if (itemApp.Recurrence != null)
            {
                // Recurrence XML comes from the shared recurrence parser, which reads the item
                // itself.
                cur_node.AppendChild(m_recurrenceParser.GetXml(item));
            }

            return cur_node;
        }
    }
}
