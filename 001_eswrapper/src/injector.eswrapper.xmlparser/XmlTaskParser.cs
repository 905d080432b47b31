/*
 * Converts between an XML "Task" element and a TaskType item in both directions. GetProperties
 * reads the child elements of the node held by the parser and fills matching fields. A field's
 * Specified flag is set only when its element holds a value. Recurrence is handed to the inherited
 * recurrence parser, and the creator's address becomes extended properties. GetXml builds the
 * element back, emitting only specified or non-null fields. Dates use German culture both ways and
 * PercentComplete uses invariant formatting, so written values parse back.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;
using injector.ExchangeWebServices;

namespace injector.eswrapper.xmlparser
{
    internal class XmlTaskParser : XmlParserWithRecurrence
    {
        /// <summary>
        /// Tags the parser as the Task type with item class "IPM.Task", which GetProperties stamps
        /// onto the item. The version defaults to ES2016 when none is given.
        /// </summary>
        public XmlTaskParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Task;
            m_parserTag = "Task";
            m_classType = "IPM.Task";
            verES = ver;
        }

        /// <summary>
        /// Precondition: item must be a TaskType, because the cast result is dereferenced straight
        /// away. Returns NoNode when no node is held.
        /// </summary>
        public override ParserError GetProperties(ref ItemType item)
        {
            if (m_node == null)
                return ParserError.NoNode;

            TaskType task = item as TaskType;

            task.ItemClass = this.m_classType;
            string s = null;

            // A missing or empty element leaves both the field and its Specified flag untouched.
            // Non-numeric text makes Convert.ToInt32 throw.
            s = GetNodeValueIfExist("ActualWork", this.m_node,null);

            if (!string.IsNullOrEmpty(s))
            {
               task.ActualWork = Convert.ToInt32(s);
               task.ActualWorkSpecified = true;
            }

            task.BillingInformation = GetNodeValueIfExist("BillingInformation", this.m_node,null);

            s = GetNodeValueIfExist("ChangeCount", this.m_node,null);

            if (!string.IsNullOrEmpty(s))
            {
               task.ChangeCount = Convert.ToInt32(s);
               task.ChangeCountSpecified = true;
            }

            // Each Companies/Company element is copied in document order into a freshly sized
            // array.
            XmlNodeList comps = this.m_node.SelectNodes("Companies/Company");
            if (comps != null)
            {
                task.Companies = new string[comps.Count];

                for (int i = 0; i < comps.Count; i++)
                    task.Companies[i] = comps[i].InnerText;
            }

            XmlNode completedate = this.m_node.SelectSingleNode("CompleteDate");
            if (completedate != null)
            {
                // Parsed with the de-DE culture, so day.month.year order is expected. This matches
                // the format GetXml writes.
                task.CompleteDate = DateTime.Parse(completedate.InnerText, new System.Globalization.CultureInfo("de-DE", false));
                task.CompleteDateSpecified = true;
            }

            XmlNode duedate = this.m_node.SelectSingleNode("DueDate");
            if (duedate != null)
            {
                task.DueDate = DateTime.Parse(duedate.InnerText, new System.Globalization.CultureInfo("de-DE", false));
                task.DueDateSpecified = true;
            }

            XmlNode startdate = this.m_node.SelectSingleNode("StartDate");
            if (startdate != null)
            {
                task.StartDate = DateTime.Parse(startdate.InnerText, new System.Globalization.CultureInfo("de-DE", false));
                task.StartDateSpecified = true;
            }

            task.Mileage = GetNodeValueIfExist("Mileage", this.m_node,null);

            s = GetNodeValueIfExist("PercentComplete", this.m_node,null);

            if (!string.IsNullOrEmpty(s))
            {
                // An empty NumberFormatInfo behaves like the invariant culture, so "12.5" parses
                // as 12.5 whatever the machine's locale.
                task.PercentComplete = Convert.ToDouble(s, new System.Globalization.NumberFormatInfo());
                task.PercentCompleteSpecified = true;
            }

            s = GetNodeValueIfExist("Status", this.m_node,null);

            if (!string.IsNullOrEmpty(s))
            {
                // Enum.Parse is case-sensitive and throws on an unknown name.
                task.Status = (TaskStatusType)Enum.Parse(typeof(TaskStatusType), s);
                task.StatusSpecified = true;
            }

            s = GetNodeValueIfExist("TotalWork", this.m_node,null);

            if (!string.IsNullOrEmpty(s))
            {
                task.TotalWork = Convert.ToInt32(s);
                task.TotalWorkSpecified = true;
            }

            // Read from the "Recurrence" child by the recurrence parser; the result is assigned
            // even when no such child exists.
            task.Recurrence = this.m_recurrenceParser.CreateTaskRecurrence("Recurrence", m_node);

            List<ExtendedPropertyType> lstPropsTask = new List<ExtendedPropertyType>();

            // The creator's address and display name are stored under MAPI tags 0x0C1F and 0x0C1A,
            // the sender email address and sender name properties, only when GetEmailAddress
            // returns a value.
            XmlNode creatorTask = this.m_node.SelectSingleNode("From/EmailAddress");
            
            if (creatorTask != null)
            {
                EmailAddressType eat = GetEmailAddress(creatorTask);
                if ( eat != null )
                {
                   lstPropsTask.Add(CreateExtendedProperty(0x0C1F, MapiPropertyTypeType.String, eat.EmailAddress));
                   lstPropsTask.Add(CreateExtendedProperty(0x0C1A, MapiPropertyTypeType.String, eat.Name));
                }
            }

            // Called even when the list is empty, that is when no creator was found.
            AddExtendedPropsToItem(ref item, lstPropsTask);

            return ParserError.OK;
        }

        /// <summary>
        /// Builds a detached "Task" element from m_XmlDoc that the caller must attach. The item
        /// must be a TaskType.
        /// </summary>
        public override XmlNode GetXml(ItemType item)
        {
            TaskType task = item as TaskType;

            XmlNode ret = m_XmlDoc.CreateElement("Task");

            if (task.ActualWorkSpecified)
            {
                XmlNode aw = ret.AppendChild(m_XmlDoc.CreateElement("ActualWork"));
                aw.InnerText = task.ActualWork.ToString();
            }
            if (task.BillingInformation != null)
            {
                XmlNode bi = ret.AppendChild(m_XmlDoc.CreateElement("BillingInformation"));
                bi.InnerText = task.BillingInformation;
            }
            if (task.ChangeCountSpecified)
            {
                XmlNode cc = ret.AppendChild(m_XmlDoc.CreateElement("ChangeCount"));
                cc.InnerText = task.ChangeCount.ToString();
            }
            if (task.Companies != null && task.Companies.Length > 0)
            {
                XmlNode companies = ret.AppendChild(m_XmlDoc.CreateElement("Companies"));
                foreach (string company in task.Companies)
                {
                    XmlNode child = companies.AppendChild(m_XmlDoc.CreateElement("Company"));
                    child.InnerText = company;
                }
            }
            if (task.CompleteDateSpecified)
            {
                XmlNode cd = ret.AppendChild(m_XmlDoc.CreateElement("CompleteDate"));
                cd.InnerText = task.CompleteDate.ToString(new System.Globalization.CultureInfo("de-DE", false));
            }
            if (task.DueDateSpecified)
            {
                XmlNode dd = ret.AppendChild(m_XmlDoc.CreateElement("DueDate"));
                dd.InnerText = task.DueDate.ToString(new System.Globalization.CultureInfo("de-DE", false));
            }
            // IsTeamTask and StatusDescription are written here, but GetProperties does not read
            // them.
            if (task.IsTeamTaskSpecified)
            {
                XmlNode itt = ret.AppendChild(m_XmlDoc.CreateElement("IsTeamTask"));
                // The bool is written as 1 or 0.
                itt.InnerText = Convert.ToInt32(task.IsTeamTask).ToString();
            }
            if (task.Mileage != null)
            {
                XmlNode m = ret.AppendChild(m_XmlDoc.CreateElement("Mileage"));
                m.InnerText = task.Mileage;
            }
            if (task.PercentCompleteSpecified)
            {
                XmlNode pc = ret.AppendChild(m_XmlDoc.CreateElement("PercentComplete"));
                // Invariant "G" formatting always uses a period as the decimal separator, which
                // the NumberFormatInfo parse in GetProperties expects.
                pc.InnerText = task.PercentComplete.ToString("G", CultureInfo.InvariantCulture);
            }
            if (task.StartDateSpecified)
            {
                XmlNode sd = ret.AppendChild(m_XmlDoc.CreateElement("StartDate"));
                sd.InnerText = task.StartDate.ToString(new System.Globalization.CultureInfo("de-DE", false));
            }
            if (task.StatusSpecified)
            {
                XmlNode sd = ret.AppendChild(m_XmlDoc.CreateElement("Status"));
                sd.InnerText = task.Status.ToString();
            }
            if (task.StatusDescription != null)
            {
                XmlNode descr = ret.AppendChild(m_XmlDoc.CreateElement("StatusDescription"));
                descr.InnerText = task.StatusDescription;
            }
            if (task.TotalWorkSpecified)
            {
                XmlNode tw = ret.AppendChild(m_XmlDoc.CreateElement("TotalWork"));
                tw.InnerText = task.TotalWork.ToString();
            }
            if (task.Recurrence != null)
            {
                // The recurrence parser builds its element from the whole item, not just the
                // Recurrence field.
                ret.AppendChild(m_recurrenceParser.GetXml(item));
            }
            return ret;
        }
    }
}
