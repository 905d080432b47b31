/*
 * Converts recurrence data in both directions between the parsers' XML form and the Exchange Web
 * Services recurrence types. Reading starts at CreateAppointmentRecurrence or
 * CreateTaskRecurrence. These split a Recurrence node into its Pattern and Range children and
 * build each part through CreateSimplePattern, CreateRegenPattern and CreateRecurrenceRange.
 * Writing starts at GetXml, which picks the task or calendar branch and emits Pattern and Range
 * elements through GetRecurrencePatternXml and GetRecurrenceRangeXml, creating every node from the
 * inherited m_XmlDoc. Both directions share the element names, the IsRegenerating flag, the use of
 * DayOfMonth to tell absolute from relative patterns, and de-DE date text.
 */
namespace injector.eswrapper.xmlparser
{
    using System;
    using System.Xml;
    using System.Globalization;
    using injector.ExchangeWebServices;

    /// <summary>
    /// Inherits m_XmlDoc and the node-reading helpers GetNodeValueIfExist, TryToGetNodeValue and
    /// GetEnumByName from BaseXmlParser, and keeps no state of its own.
    /// </summary>
    internal class XmlParserRecurrence : BaseXmlParser
    {
        /// <summary>
        /// These names are written to and read from the RecurrenceType element, and comparisons
        /// against them are exact and case-sensitive. None is the fallback for missing or
        /// unrecognized text, and it makes both pattern builders return null.
        /// </summary>
        private enum PatternType
        {
            Yearly,
            Monthly,
            Weekly,
            Daily,
            None
        }

        /// <summary>
        /// Values of the optional EndType element. When that element is absent,
        /// CreateRecurrenceRange infers one of these from which range children exist.
        /// </summary>
        private enum EndType
        {
            NoEnd,
            Occurrences,
            EndBy
        }

        public XmlParserRecurrence() { }

        /// <summary>
        /// xmlPath is resolved relative to node first, and if nothing matches the result is null
        /// rather than a recurrence.
        /// </summary>
        public RecurrenceType CreateAppointmentRecurrence(string xmlPath, XmlNode node)
        {
            return CreateAppointmentRecurrence(node.SelectSingleNode(xmlPath));
        }

        /// <summary>
        /// On the calendar path the pattern goes straight to CreateSimplePattern, so IsRegenerating
        /// is not consulted here, unlike the task path. A null node yields null, so an item without
        /// recurrence data stays without one.
        /// </summary>
        public RecurrenceType CreateAppointmentRecurrence(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }

            RecurrenceType type = new RecurrenceType()
            {
                Item = CreateSimplePattern(node.SelectSingleNode("Pattern")),
                Item1 = CreateRecurrenceRange(node.SelectSingleNode("Range"))
            };

            return type;
        }

        public TaskRecurrenceType CreateTaskRecurrence(string xmlPath, XmlNode node)
        {
            return CreateTaskRecurrence(node.SelectSingleNode(xmlPath));
        }

        /// <summary>
        /// On the task path the pattern goes through CreateRecurrencePattern, which honours
        /// IsRegenerating and can yield one of the regenerating pattern types.
        /// </summary>
        public TaskRecurrenceType CreateTaskRecurrence(XmlNode node)
        {
            if (node == null)
            {
                return null;
            }

            TaskRecurrenceType type = new TaskRecurrenceType()
            {
                Item = CreateRecurrencePattern(node.SelectSingleNode("Pattern")),
                Item1 = CreateRecurrenceRange(node.SelectSingleNode("Range"))
            };

            return type;
        }

        /// <summary>
        /// Returns null for any item that is neither a task nor a calendar item, and also when the
        /// matched item has no Recurrence, so callers must handle a null node.
        /// </summary>
        public override XmlNode GetXml(ItemType item)
        {
            XmlNode recurrenceNode = null;

            if (item is TaskType)
            {
                recurrenceNode = GetTaskRecurrenceXml(item as TaskType);
            }
            else if (item is CalendarItemType)
            {
                recurrenceNode = GetRecurrenceXml(item as CalendarItemType);
            }
            else
            {
                return null;
            }

            return recurrenceNode;
        }

        private XmlNode GetTaskRecurrenceXml(TaskType item)
        {
            if (item.Recurrence == null)
            {
                return null;
            }

            // The element is created from m_XmlDoc but not attached anywhere; the caller decides
            // where it goes.
            XmlNode recurrenceNode = m_XmlDoc.CreateElement("Recurrence");
            TaskRecurrenceType type = item.Recurrence;

            // Pattern is appended before Range, so Recurrence always holds them in that order.
            recurrenceNode.AppendChild(GetRecurrencePatternXml(type.Item));
            recurrenceNode.AppendChild(GetRecurrenceRangeXml(type.Item1));

            return recurrenceNode;
        }

        private XmlNode GetRecurrenceXml(CalendarItemType item)
        {
            if (item.Recurrence == null)
            {
                return null;
            }

            XmlNode recurrenceNode = m_XmlDoc.CreateElement("Recurrence");
            RecurrenceType type = item.Recurrence;

            recurrenceNode.AppendChild(GetRecurrencePatternXml(type.Item));
            recurrenceNode.AppendChild(GetRecurrenceRangeXml(type.Item1));

            return recurrenceNode;
        }

        private XmlNode GetRecurrencePatternXml(RecurrencePatternBaseType pattern)
        {
            // Pattern starts with RecurrenceType and IsRegenerating. IsRegenerating starts as 0,
            // and only the four regenerating branches set it to 1, which is the value
            // CreateRecurrencePattern tests. If the pattern matches no branch, RecurrenceType
            // stays empty and the element carries only those two children.
            XmlNode parentNode = m_XmlDoc.CreateElement("Pattern");

            XmlNode typeNode = parentNode.AppendChild(m_XmlDoc.CreateElement("RecurrenceType"));
            XmlNode regenNode = parentNode.AppendChild(m_XmlDoc.CreateElement("IsRegenerating"));
            regenNode.InnerText = "0";

            XmlNode childNode = null;

            // Absolute kinds write DayOfMonth and relative kinds omit it. On reading, a missing
            // DayOfMonth becomes 0 and selects the relative type, and this difference is what
            // keeps the two apart.
            if (pattern is AbsoluteYearlyRecurrencePatternType)
            {
                typeNode.InnerText = PatternType.Yearly.ToString();

                AbsoluteYearlyRecurrencePatternType yearPattern = pattern as AbsoluteYearlyRecurrencePatternType;

                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("DayOfMonth"));
                childNode.InnerText = yearPattern.DayOfMonth.ToString();
                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Month"));
                childNode.InnerText = yearPattern.Month.ToString();
            }
            else if (pattern is AbsoluteMonthlyRecurrencePatternType)
            {
                typeNode.InnerText = PatternType.Monthly.ToString();

                AbsoluteMonthlyRecurrencePatternType monthPattern = pattern as AbsoluteMonthlyRecurrencePatternType;

                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("DayOfMonth"));
                childNode.InnerText = monthPattern.DayOfMonth.ToString();
                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                childNode.InnerText = monthPattern.Interval.ToString();
            }
            else if (pattern is RelativeYearlyRecurrencePatternType)
            {
                // Relative yearly uses the same Yearly type text as the absolute form and differs
                // from it by writing DayOfWeekIndex instead of DayOfMonth.
                typeNode.InnerText = PatternType.Yearly.ToString();

                RelativeYearlyRecurrencePatternType type = pattern as RelativeYearlyRecurrencePatternType;

                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeekIndex"));
                childNode.InnerText = type.DayOfWeekIndex.ToString();
                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Days"));
                // The DaysOfWeek string is written as is, and CreateSimplePattern reads it back
                // from Days for this kind.
                childNode.InnerText = type.DaysOfWeek;
                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Month"));
                childNode.InnerText = type.Month.ToString();
            }
            else if (pattern is RelativeMonthlyRecurrencePatternType)
            {
                typeNode.InnerText = PatternType.Monthly.ToString();

                RelativeMonthlyRecurrencePatternType type = pattern as RelativeMonthlyRecurrencePatternType;

                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeekIndex"));
                childNode.InnerText = type.DayOfWeekIndex.ToString();
                // Relative monthly writes a DayOfWeek element holding the enum name, which matches
                // the name chain in CreateSimplePattern, rather than the Days string used by the
                // yearly and weekly kinds.
                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("DayOfWeek"));
                childNode.InnerText = type.DaysOfWeek.ToString();
                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                childNode.InnerText = type.Interval.ToString();
            }
            else if (pattern is DailyRecurrencePatternType)
            {
                typeNode.InnerText = PatternType.Daily.ToString();

                DailyRecurrencePatternType dailyType = pattern as DailyRecurrencePatternType;

                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                childNode.InnerText = dailyType.Interval.ToString();
            }
            else if (pattern is WeeklyRecurrencePatternType)
            {
                typeNode.InnerText = PatternType.Weekly.ToString();

                WeeklyRecurrencePatternType type = pattern as WeeklyRecurrencePatternType;

                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Days"));
                childNode.InnerText = type.DaysOfWeek;
                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                childNode.InnerText = type.Interval.ToString();
            }
            else if (pattern is YearlyRegeneratingPatternType)
            {
                // Regenerating kinds reuse the ordinary type names and carry only Interval. The
                // IsRegenerating flag is what routes them to CreateRegenPattern when they are read
                // on the task path.
                regenNode.InnerText = "1";
                typeNode.InnerText = PatternType.Yearly.ToString();

                YearlyRegeneratingPatternType yearPattern = pattern as YearlyRegeneratingPatternType;

                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                childNode.InnerText = yearPattern.Interval.ToString();
            }
            else if (pattern is MonthlyRegeneratingPatternType)
            {
                regenNode.InnerText = "1";
                typeNode.InnerText = PatternType.Monthly.ToString();

                MonthlyRegeneratingPatternType monthPattern = pattern as MonthlyRegeneratingPatternType;

                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                childNode.InnerText = monthPattern.Interval.ToString();
            }
            else if (pattern is WeeklyRegeneratingPatternType)
            {
                regenNode.InnerText = "1";
                typeNode.InnerText = PatternType.Weekly.ToString();

                WeeklyRegeneratingPatternType type = pattern as WeeklyRegeneratingPatternType;

                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                childNode.InnerText = type.Interval.ToString();
            }
            else if (pattern is DailyRegeneratingPatternType)
            {
                regenNode.InnerText = "1";
                typeNode.InnerText = PatternType.Daily.ToString();

                DailyRegeneratingPatternType dailyType = pattern as DailyRegeneratingPatternType;

                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("Interval"));
                childNode.InnerText = dailyType.Interval.ToString();
            }

            return parentNode;
        }

        private XmlNode GetRecurrenceRangeXml(RecurrenceRangeBaseType range)
        {
            XmlNode parentNode = m_XmlDoc.CreateElement("Range");
            XmlNode childNode = null;

            childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("StartDate"));
            // StartDate is written with the de-DE culture, the same culture CreateRecurrenceRange
            // parses with, so writer and reader agree on day, month and time order whatever the
            // machine's current culture is.
            childNode.InnerText = range.StartDate.ToString(new CultureInfo("de-DE", false));

            // No EndType element is written. The reader infers the end kind from whether
            // NumberOfOccurrences or EndDate is present, and a no-end range carries StartDate
            // alone.
            if (range is NumberedRecurrenceRangeType)
            {
                NumberedRecurrenceRangeType type = range as NumberedRecurrenceRangeType;
                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("NumberOfOccurrences"));
                childNode.InnerText = type.NumberOfOccurrences.ToString();
            }
            else if (range is EndDateRecurrenceRangeType)
            {
                EndDateRecurrenceRangeType type = range as EndDateRecurrenceRangeType;
                childNode = parentNode.AppendChild(m_XmlDoc.CreateElement("EndDate"));
                childNode.InnerText = type.EndDate.ToString(new CultureInfo("de-DE", false));
            }

            return parentNode;
        }

        private RecurrencePatternBaseType CreateRecurrencePattern(XmlNode node)
        {
            // IsRegenerating defaults to 0 when missing, so only an explicit 1 selects the
            // regenerating builder.
            bool isRegenerating = GetNodeValueIfExist("IsRegenerating", node, "0") == "1";

            if (isRegenerating)
            {
                return CreateRegenPattern(node);
            }
            else
            {
                return CreateSimplePattern(node);
            }
        }

        private RecurrenceRangeBaseType CreateRecurrenceRange(XmlNode node)
        {
            // The end kind comes from EndType when that element is present. Otherwise
            // NumberOfOccurrences implies Occurrences, then EndDate implies EndBy, and neither
            // implies NoEnd. Text matching no EndType name becomes NoEnd through GetEndType.
            // Example: a Range with StartDate and EndDate but no EndType or NumberOfOccurrences
            // resolves to EndBy.
            EndType endType = GetEndType(GetNodeValueIfExist("EndType", node, node.SelectSingleNode("NumberOfOccurrences") != null ? EndType.Occurrences.ToString() : (node.SelectSingleNode("EndDate") != null ? EndType.EndBy.ToString() : EndType.NoEnd.ToString())));
            // The no-end range is created up front, so the default switch branch only has to set
            // its StartDate.
            RecurrenceRangeBaseType range = new NoEndRecurrenceRangeType();
            // Without a StartDate element the range starts at the current local time.
            DateTime startDate = DateTime.Now;
            XmlNode nodeDate = node.SelectSingleNode("StartDate");

            if (nodeDate != null)
            {
                startDate = DateTime.Parse(nodeDate.InnerText, new CultureInfo("de-DE", false));
            }

            // With the null default, a missing NumberOfOccurrences converts to 0, while
            // non-numeric text makes Convert throw.
            Int32 numberOfOccurrences = Convert.ToInt32(GetNodeValueIfExist("NumberOfOccurrences", node, null));
            DateTime endDate = DateTime.Now;
            nodeDate = node.SelectSingleNode("EndDate");

            if (nodeDate != null)
            {
                endDate = DateTime.Parse(nodeDate.InnerText, new CultureInfo("de-DE", false));
            }

            // An end date equal to the start date forces a count-based range, overriding whatever
            // EndType said. The count is then whatever NumberOfOccurrences gave, or 0 if it was
            // absent.
            if (endDate == startDate)
            {
                endType = EndType.Occurrences;
            }

            switch (endType)
            {
                case EndType.Occurrences:
                    range = new NumberedRecurrenceRangeType
                    {
                        NumberOfOccurrences = numberOfOccurrences,
                        StartDate = startDate
                    };
                    break;
                case EndType.EndBy:
                    range = new EndDateRecurrenceRangeType
                    {
                        EndDate = endDate,
                        StartDate = startDate
                    };
                    break;
                default:
                    range.StartDate = startDate;
                    break;
            }

            return range;
        }

        /// <summary>
        /// Maps exact enum names to PatternType, and anything else, including null, yields None.
        /// </summary>
        private PatternType GetPatternType(string type)
        {
            if (type == PatternType.Yearly.ToString())
            {
                return PatternType.Yearly;
            }
            else if (type == PatternType.Monthly.ToString())
            {
                return PatternType.Monthly;
            }
            else if (type == PatternType.Weekly.ToString())
            {
                return PatternType.Weekly;
            }
            else if (type == PatternType.Daily.ToString())
            {
                return PatternType.Daily;
            }

            return PatternType.None;
        }

        /// <summary>
        /// Works like GetPatternType, except that unknown text falls back to NoEnd rather than to a
        /// separate value.
        /// </summary>
        private EndType GetEndType(string type)
        {
            if (type == EndType.NoEnd.ToString())
            {
                return EndType.NoEnd;
            }
            else if (type == EndType.Occurrences.ToString())
            {
                return EndType.Occurrences;
            }
            else if (type == EndType.EndBy.ToString())
            {
                return EndType.EndBy;
            }

            return EndType.NoEnd;
        }

        /// <summary>
        /// Builds a regenerating pattern from RecurrenceType and Interval only. Daily keeps the
        /// pre-built daily instance, unknown types return null, and a missing Interval becomes 0.
        /// Example: RecurrenceType Weekly with Interval 2 gives a weekly regenerating pattern with
        /// Interval 2.
        /// </summary>
        private RecurrencePatternBaseType CreateRegenPattern(XmlNode node)
        {
            PatternType type = GetPatternType(GetNodeValueIfExist("RecurrenceType", node, null));
            Int32 interval = Convert.ToInt32(GetNodeValueIfExist("Interval", node, "0"));
            RegeneratingPatternBaseType pattern = new DailyRegeneratingPatternType();

            switch (type)
            {
                case PatternType.Yearly:
                    pattern = new YearlyRegeneratingPatternType();
                    break;
                case PatternType.Monthly:
                    pattern = new MonthlyRegeneratingPatternType();
                    break;
                case PatternType.Weekly:
                    pattern = new WeeklyRegeneratingPatternType();
                    break;
                case PatternType.Daily:
                    break;
                default:
                    return null;
            }

            pattern.Interval = interval;

            return pattern;
        }

        /// <summary>
        /// Gathers every field that any ordinary pattern kind could need, each with a default. The
        /// switch on RecurrenceType then picks the kind and uses only that kind's fields.
        /// </summary>
        private RecurrencePatternBaseType CreateSimplePattern(XmlNode node)
        {
            PatternType type = GetPatternType(GetNodeValueIfExist("RecurrenceType", node, null));
            Int32 interval = Convert.ToInt32(GetNodeValueIfExist("Interval", node, "0"));

            String days = "";
            // Days may hold a list of Day children or plain text.
            XmlNode daysNode = node.SelectSingleNode("Days");
            if (daysNode != null)
            {
                XmlNodeList list = daysNode.SelectNodes("Day");

                if (list.Count > 0)
                {
                    // Every child node of Days, not only Day elements, is joined, each followed by
                    // a space. For example, Day children Monday and Friday give "Monday Friday "
                    // with a trailing space.
                    foreach (XmlNode item in daysNode)
                    {
                        days = days + item.InnerText + " ";
                    }
                }
                else
                {
                    days = daysNode.InnerText;
                }
            }

            // DayOfWeek stays Sunday when the element is missing or its text matches no
            // DayOfWeekType name exactly.
            DayOfWeekType dayOfWeek = DayOfWeekType.Sunday;
            // The raw text is kept as well, because a relative yearly pattern uses it when Days
            // gave nothing.
            String type2 = GetNodeValueIfExist("DayOfWeek", node, null);
            if (type2 == DayOfWeekType.Day.ToString())
            {
                dayOfWeek = DayOfWeekType.Day;
            }
            else if (type2 == DayOfWeekType.Friday.ToString())
            {
                dayOfWeek = DayOfWeekType.Friday;
            }
            else if (type2 == DayOfWeekType.Monday.ToString())
            {
                dayOfWeek = DayOfWeekType.Monday;
            }
            else if (type2 == DayOfWeekType.Saturday.ToString())
            {
                dayOfWeek = DayOfWeekType.Saturday;
            }
            else if (type2 == DayOfWeekType.Sunday.ToString())
            {
                dayOfWeek = DayOfWeekType.Sunday;
            }
            else if (type2 == DayOfWeekType.Thursday.ToString())
            {
                dayOfWeek = DayOfWeekType.Thursday;
            }
            else if (type2 == DayOfWeekType.Tuesday.ToString())
            {
                dayOfWeek = DayOfWeekType.Tuesday;
            }
            else if (type2 == DayOfWeekType.Wednesday.ToString())
            {
                dayOfWeek = DayOfWeekType.Wednesday;
            }
            else if (type2 == DayOfWeekType.Weekday.ToString())
            {
                dayOfWeek = DayOfWeekType.Weekday;
            }
            else if (type2 == DayOfWeekType.WeekendDay.ToString())
            {
                dayOfWeek = DayOfWeekType.WeekendDay;
            }

            // A DayOfMonth of 0, the default when the element is missing, signals a relative
            // pattern in the switch below.
            Int32 dayOfMonth = Convert.ToInt32(GetNodeValueIfExist("DayOfMonth", node, "0"));
            DayOfWeekIndexType dayOfWeekIndex = DayOfWeekIndexType.First;
            string strTmp = "";
            // Without a DayOfWeekIndex element the index stays First.
            if (TryToGetNodeValue(ref strTmp, "DayOfWeekIndex", node))
            {
                dayOfWeekIndex = GetEnumByName<DayOfWeekIndexType>(strTmp);
            }

            // Month stays January when the element is missing, empty or not an exact month name.
            MonthNamesType month = MonthNamesType.January;
            String monthName = GetNodeValueIfExist("Month", node, null);

            if (!String.IsNullOrEmpty(monthName))
            {
                if (monthName == MonthNamesType.April.ToString())
                {
                    month = MonthNamesType.April;
                }
                else if (monthName == MonthNamesType.August.ToString())
                {
                    month = MonthNamesType.August;
                }
                else if (monthName == MonthNamesType.December.ToString())
                {
                    month = MonthNamesType.December;
                }
                else if (monthName == MonthNamesType.February.ToString())
                {
                    month = MonthNamesType.February;
                }
                else if (monthName == MonthNamesType.January.ToString())
                {
                    month = MonthNamesType.January;
                }
                else if (monthName == MonthNamesType.July.ToString())
                {
                    month = MonthNamesType.July;
                }
                else if (monthName == MonthNamesType.June.ToString())
                {
                    month = MonthNamesType.June;
                }
                else if (monthName == MonthNamesType.March.ToString())
                {
                    month = MonthNamesType.March;
                }
                else if (monthName == MonthNamesType.May.ToString())
                {
                    month = MonthNamesType.May;
                }
                else if (monthName == MonthNamesType.November.ToString())
                {
                    month = MonthNamesType.November;
                }
                else if (monthName == MonthNamesType.October.ToString())
                {
                    month = MonthNamesType.October;
                }
                else if (monthName == MonthNamesType.September.ToString())
                {
                    month = MonthNamesType.September;
                }
            }

            // Examples: Monthly with DayOfMonth 15 and Interval 2 gives an absolute monthly
            // pattern. Monthly without DayOfMonth but with DayOfWeekIndex Second and DayOfWeek
            // Tuesday gives a relative monthly pattern, with Interval 0 if that element is
            // missing. Yearly patterns carry no interval.
            switch (type)
            {
                case PatternType.Yearly:
                    if (dayOfMonth == 0)
                    {
                        // Relative yearly takes the Days text, or the raw DayOfWeek text when Days
                        // was empty or absent.
                        return new RelativeYearlyRecurrencePatternType
                        {
                            Month = month,
                            DaysOfWeek = String.IsNullOrEmpty(days) ? type2 : days,
                            DayOfWeekIndex = dayOfWeekIndex
                        };
                    }
                    else
                    {
                        return new AbsoluteYearlyRecurrencePatternType
                        {
                            Month = month,
                            DayOfMonth = dayOfMonth
                        };
                    }
                case PatternType.Monthly:
                    if (dayOfMonth == 0)
                    {
                        return new RelativeMonthlyRecurrencePatternType
                        {
                            DaysOfWeek = dayOfWeek,
                            DayOfWeekIndex = dayOfWeekIndex,
                            Interval = interval
                        };
                    }
                    else
                    {
                        return new AbsoluteMonthlyRecurrencePatternType
                        {
                            DayOfMonth = dayOfMonth,
                            Interval = interval
                        };
                    }
                case PatternType.Weekly:
                    return new WeeklyRecurrencePatternType
                    {
                        Interval = interval,
                        DaysOfWeek = days
                    };
                case PatternType.Daily:
                    return new DailyRecurrencePatternType
                    {
                        Interval = interval
                    };
            }

            // Reached for None, meaning RecurrenceType was missing or unrecognized, and the caller
            // then stores a null pattern.
            return null;
        }
    }
}
