/*
 * Converts contact data between an XML element and an Exchange Web Services ContactItemType, in
 * both directions. GetProperties reads child elements of the node set in the constructor and fills
 * the item. Fields with no direct item property, such as the title and the sender address, go onto
 * the item as MAPI extended properties. GetXml does the reverse and builds an unattached "Contact"
 * element from an item through the inherited m_XmlDoc. Both directions use the same element names,
 * and both write and parse dates in the de-DE culture, so XML that one side writes can be read
 * back by the other.
 */
using System;
using System.Xml;
using System.Globalization;
using System.Collections.Generic;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Parser for the "Contact" tag and the "IPM.Contact" message class. It relies on inherited
    /// helpers for node lookup, enum conversion, e-mail parsing and extended properties.
    /// </summary>
    internal class XmlContactParser : XmlParser
    {
        /// <summary>
        /// Both arguments are optional, so a parser can be built without a node when only GetXml
        /// will be used. verES is kept for GetProperties, where it decides whether e-mail entries
        /// get a Name.
        /// </summary>
        public XmlContactParser(XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node as XmlNode);
            m_parserType = ItemTypesEnum.Contact;
            m_parserTag = "Contact";
            m_classType = "IPM.Contact";
            verES = ver;
        }

        /// <summary>
        /// Returns NoNode without touching the item when no node was set, and OK otherwise. The
        /// caller must pass a ContactItemType: "as" yields null for any other type, and the first
        /// assignment then throws. Optional elements that are missing leave the matching item
        /// properties as they were.
        /// </summary>
        public override ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            if (m_node == null)
                return ParserError.NoNode;
            // val is shared by every bool-returning TryToGetNodeValue call below. Each block reads
            // it only inside the branch where that call returned true, so a value left over from
            // an earlier lookup is never used.
            string val = "";
            var contactItem = item as ExchangeWebServices.ContactItemType;
            contactItem.ItemClass = m_classType;
            contactItem.AssistantName = TryToGetNodeValue("AssistantName", m_node);
            if (TryToGetNodeValue(ref val, "Birthday", m_node))
            {
                // The de-DE culture reads dates as day.month.year, so "03.04.1980" becomes 3 April
                // 1980. Setting the Specified flag is what makes the value part of the item,
                // because a DateTime cannot be null.
                contactItem.Birthday = DateTime.Parse(val, new CultureInfo("de-DE", false));
                contactItem.BirthdaySpecified = true;
            }

            contactItem.BusinessHomePage = TryToGetNodeValue("BusinessHomePage", m_node);

            // Children
            XmlNodeList nodesChildren = m_node.SelectNodes("Children/Child");
            // When no Child elements exist, Children stays null rather than becoming an empty
            // array. GetXml treats null and empty the same way.
            if (nodesChildren.Count != 0)
            {
                contactItem.Children = new string[nodesChildren.Count];
                for (int i = 0; i < nodesChildren.Count; i++)
                {
                    contactItem.Children[i] = nodesChildren[i].InnerText;
                }
            }

            // Companies
            XmlNodeList nodesCompanies = m_node.SelectNodes("Companies/Company");
            // Each Company element's inner text is copied as is, in document order.
            if (nodesCompanies.Count != 0)
            {
                contactItem.Companies = new string[nodesCompanies.Count];
                for (int i = 0; i < nodesCompanies.Count; i++)
                {
                    contactItem.Companies[i] = nodesCompanies[i].InnerText;
                }
            }

            contactItem.CompanyName = TryToGetNodeValue("CompanyName", m_node);

            // CompleteName
            XmlNode nodeCompleteName = m_node.SelectSingleNode("CompleteName") as XmlNode;
            // Without a CompleteName element, none of the five name properties is assigned. The
            // Title child is not read here; it is read near the end as an extended property.
            if (nodeCompleteName != null)
            {
                contactItem.GivenName = TryToGetNodeValue("Firstname", nodeCompleteName);
                contactItem.MiddleName = TryToGetNodeValue("MiddleName", nodeCompleteName);
                contactItem.Surname = TryToGetNodeValue("LastName", nodeCompleteName);
                contactItem.Nickname = TryToGetNodeValue("Nickname", nodeCompleteName);
                contactItem.Generation = TryToGetNodeValue("Suffix", nodeCompleteName);
            }

            contactItem.Department = TryToGetNodeValue("Department", m_node);
            
            // EmailAddresses
            XmlNodeList nodesEmail = m_node.SelectNodes("EmailAddresses/DictionaryEntry");
            // The array is sized to all DictionaryEntry nodes, so its length always equals that
            // count. An entry without a Key element leaves its slot null.
            if (nodesEmail.Count != 0)
            {
                contactItem.EmailAddresses = new ExchangeWebServices.EmailAddressDictionaryEntryType[nodesEmail.Count];
                for (int i = 0; i < nodesEmail.Count; i++)
                {
                    if (TryToGetNodeValue(ref val, "Key", nodesEmail[i] as XmlNode))
                    {
                        contactItem.EmailAddresses[i] = new ExchangeWebServices.EmailAddressDictionaryEntryType();
                        contactItem.EmailAddresses[i].Value = TryToGetNodeValue("Value", nodesEmail[i] as XmlNode);
                        // The Key text is converted into the EmailAddressKeyType enum. GetXml
                        // writes keys with the enum's ToString, so a key written by GetXml
                        // round-trips back to the same member.
                        contactItem.EmailAddresses[i].Key = GetEnumByName<ExchangeWebServices.EmailAddressKeyType>(val);
                        // Name is only filled when verES compares greater than ES2007. For ES2007
                        // and lower, any Name element in the XML is ignored.
                        if (verES > ExchangeVersion.ES2007)
                            contactItem.EmailAddresses[i].Name = TryToGetNodeValue("Name", nodesEmail[i] as XmlNode);;
                    }
                }
            }

            contactItem.FileAs = TryToGetNodeValue("FileAs", m_node);
            if (TryToGetNodeValue(ref val, "FileAsMapping", m_node))
            {
                // FileAsMapping is an enum, so its Specified flag must be set alongside it or the
                // value is not taken as present.
                contactItem.FileAsMapping = GetEnumByName<ExchangeWebServices.FileAsMappingType>(val);
                contactItem.FileAsMappingSpecified = true;
            }

            // ImAddresses
            XmlNodeList nodesImAddress = m_node.SelectNodes("ImAddresses/DictionaryEntry");
            // Built the same way as e-mail entries: one slot per DictionaryEntry, a key parsed as
            // ImAddressKeyType, and no Name field.
            if (nodesImAddress.Count != 0)
            {
                contactItem.ImAddresses = new ExchangeWebServices.ImAddressDictionaryEntryType[nodesImAddress.Count];
                for (int i = 0; i < nodesImAddress.Count; i++)
                {
                    if (TryToGetNodeValue(ref val, "Key", nodesImAddress[i] as XmlNode))
                    {
                        contactItem.ImAddresses[i] = new ExchangeWebServices.ImAddressDictionaryEntryType();
                        contactItem.ImAddresses[i].Value = TryToGetNodeValue("Value", nodesImAddress[i] as XmlNode);
                        contactItem.ImAddresses[i].Key = GetEnumByName<ExchangeWebServices.ImAddressKeyType>(val);
                    }
                }
            }

            contactItem.JobTitle = TryToGetNodeValue("JobTitle", m_node);
            contactItem.Manager = TryToGetNodeValue("Manager", m_node);
            contactItem.OfficeLocation = TryToGetNodeValue("OfficeLocation", m_node);

            // PhoneNumbers
            XmlNodeList nodesPhone = m_node.SelectNodes("PhoneNumbers/DictionaryEntry");
            // Phone entries follow the same pattern, with keys parsed as PhoneNumberKeyType.
            if (nodesPhone.Count != 0)
            {
                contactItem.PhoneNumbers = new ExchangeWebServices.PhoneNumberDictionaryEntryType[nodesPhone.Count];
                for (int i = 0; i < nodesPhone.Count; i++)
                {
                    if (TryToGetNodeValue(ref val, "Key", nodesPhone[i] as XmlNode))
                    {
                        contactItem.PhoneNumbers[i] = new ExchangeWebServices.PhoneNumberDictionaryEntryType();
                        contactItem.PhoneNumbers[i].Value = TryToGetNodeValue("Value", nodesPhone[i] as XmlNode);
                        contactItem.PhoneNumbers[i].Key = GetEnumByName<ExchangeWebServices.PhoneNumberKeyType>(val);
                    }
                }
            }

            // PhysicalAddresses
            XmlNodeList nodesPhyAddress = m_node.SelectNodes("PhysicalAddresses/DictionaryEntry");
            if (nodesPhyAddress.Count != 0)
            {
                contactItem.PhysicalAddresses = new ExchangeWebServices.PhysicalAddressDictionaryEntryType[nodesPhyAddress.Count];
                for (int i = 0; i < nodesPhyAddress.Count; i++)
                {
                    // Each address is assembled from five separate child elements. The XML element
                    // "Country" feeds CountryOrRegion, and GetXml writes that property back under
                    // the same "Country" tag.
                    if (TryToGetNodeValue(ref val, "Key", nodesPhyAddress[i] as XmlNode))
                    {
                        contactItem.PhysicalAddresses[i] = new ExchangeWebServices.PhysicalAddressDictionaryEntryType();
                        contactItem.PhysicalAddresses[i].Key = GetEnumByName<ExchangeWebServices.PhysicalAddressKeyType>(val);
                        contactItem.PhysicalAddresses[i].City = TryToGetNodeValue("City", nodesPhyAddress[i] as XmlNode);
                        contactItem.PhysicalAddresses[i].CountryOrRegion = TryToGetNodeValue("Country", nodesPhyAddress[i] as XmlNode);
                        contactItem.PhysicalAddresses[i].PostalCode = TryToGetNodeValue("PostalCode", nodesPhyAddress[i] as XmlNode);
                        contactItem.PhysicalAddresses[i].State = TryToGetNodeValue("State", nodesPhyAddress[i] as XmlNode);
                        contactItem.PhysicalAddresses[i].Street = TryToGetNodeValue("Street", nodesPhyAddress[i] as XmlNode);
                    }
                }
            }
            if (TryToGetNodeValue(ref val, "PostalAddressIndex", m_node))
            {
                // This stores which of the physical address keys is the postal address. Like the
                // other enum properties, it needs its Specified flag.
                contactItem.PostalAddressIndex = GetEnumByName<ExchangeWebServices.PhysicalAddressIndexType>(val);
                contactItem.PostalAddressIndexSpecified = true;
            }

            contactItem.Profession = TryToGetNodeValue("Profession", m_node);
            contactItem.SpouseName = TryToGetNodeValue("SpouseName", m_node);

            if (TryToGetNodeValue(ref val, "WeddingAnniversary", m_node))
            {
                // Parsed in the same de-DE day.month.year format as Birthday.
                contactItem.WeddingAnniversary = DateTime.Parse(val, new CultureInfo("de-DE", false));
                contactItem.WeddingAnniversarySpecified = true;
            }

            // extended properties (Some missing properties can be set here)
            List<ExchangeWebServices.ExtendedPropertyType> propList = new System.Collections.Generic.List<ExchangeWebServices.ExtendedPropertyType>();

            // The path is relative to m_node, so this branch works even when the earlier
            // CompleteName lookup was skipped.
            if (TryToGetNodeValue(ref val, "CompleteName/Title", m_node))
            {
                propList.Add(CreateExtendedProperty(0x3A45, ExchangeWebServices.MapiPropertyTypeType.String, val)); // 0x3A45 - PR_DISPLAY_NAME_PREFIX
            }
            // The sender properties are added only when a From/EmailAddress element exists and
            // GetEmailAddress returns a non-null address. The address and the name are added
            // together.
            XmlNode nodeEmail = m_node.SelectSingleNode("From/EmailAddress") as XmlNode;
            if (nodeEmail != null)
            {
                var fromEmail = GetEmailAddress(nodeEmail);
                if (fromEmail != null)
                {
                    propList.Add(CreateExtendedProperty(0x0C1F, ExchangeWebServices.MapiPropertyTypeType.String, fromEmail.EmailAddress)); // 0x0C1F - PR_SENDER_EMAIL_ADDRESS
                    propList.Add(CreateExtendedProperty(0x0C1A, ExchangeWebServices.MapiPropertyTypeType.String, fromEmail.Name)); // 0x0C1A - PR_SENDER_NAME
                }
            }

            // This runs even when propList is empty, because both extended-property branches are
            // optional.
            AddExtendedPropsToItem(ref item, propList);

            return ParserError.OK;
        }

        /// <summary>
        /// Builds a Contact element from a ContactItemType, writing fields in the same order that
        /// GetProperties reads them. String and array properties are written only when non-null.
        /// Enum and date properties are written only when their Specified flag is true.
        /// </summary>
        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            var contactItem = item as ExchangeWebServices.ContactItemType;

            // m_XmlDoc must already be set before this call. The element is created unattached,
            // and the caller appends the returned node wherever it needs it.
            XmlNode contactNode = m_XmlDoc.CreateElement("Contact");

            // AssistantName
            if (contactItem.AssistantName != null)
            {
                XmlNode contactAssistantName = contactNode.AppendChild(m_XmlDoc.CreateElement("AssistantName"));
                contactAssistantName.InnerText = contactItem.AssistantName;
            }

            // Birthday
            if (contactItem.BirthdaySpecified)
            {
                XmlNode contactBirthday = contactNode.AppendChild(m_XmlDoc.CreateElement("Birthday"));
                // Written in the de-DE format so that GetProperties can parse it back with the
                // same culture.
                contactBirthday.InnerText = contactItem.Birthday.ToString(new CultureInfo("de-DE", false));
            }

            // BusinessHomePage
            if (contactItem.BusinessHomePage != null)
            {
                XmlNode contactBusinessHomePage = contactNode.AppendChild(m_XmlDoc.CreateElement("BusinessHomePage"));
                contactBusinessHomePage.InnerText = contactItem.BusinessHomePage;
            }

            // Children
            if (contactItem.Children != null && contactItem.Children.Length > 0)
            {
                // The wrapper element is written only for a non-empty array, so null and empty
                // both produce no Children element.
                XmlNode childrenNode = contactNode.AppendChild(m_XmlDoc.CreateElement("Children"));
                foreach (string child in contactItem.Children)
                {
                    XmlNode childNode = childrenNode.AppendChild(m_XmlDoc.CreateElement("Child"));
                    childNode.InnerText = child;
                }
            }

            // Companies
            if (contactItem.Companies != null && contactItem.Companies.Length > 0)
            {
                XmlNode companiesNode = contactNode.AppendChild(m_XmlDoc.CreateElement("Companies"));
                foreach (string company in contactItem.Companies)
                {
                    XmlNode companyNode = companiesNode.AppendChild(m_XmlDoc.CreateElement("Company"));
                    companyNode.InnerText = company;
                }
            }

            // CompanyName
            if (contactItem.CompanyName != null)
            {
                XmlNode contactCompanyName = contactNode.AppendChild(m_XmlDoc.CreateElement("CompanyName"));
                contactCompanyName.InnerText = contactItem.CompanyName;
            }

            // CompleteName
            if (contactItem.CompleteName != null)
            {
                // All six children are written whenever CompleteName exists, whatever their
                // values. The Title child written here is the CompleteName/Title path that
                // GetProperties reads back into an extended property.
                XmlNode contactCompleteName = contactNode.AppendChild(m_XmlDoc.CreateElement("CompleteName"));

                XmlNode completeNameFirstName = contactCompleteName.AppendChild(m_XmlDoc.CreateElement("Firstname"));
                completeNameFirstName.InnerText = contactItem.CompleteName.FirstName;
                XmlNode completeNameMiddleName = contactCompleteName.AppendChild(m_XmlDoc.CreateElement("MiddleName"));
                completeNameMiddleName.InnerText = contactItem.CompleteName.MiddleName;
                XmlNode completeNameLastName = contactCompleteName.AppendChild(m_XmlDoc.CreateElement("LastName"));
                completeNameLastName.InnerText = contactItem.CompleteName.LastName;
                XmlNode completeNameNickname = contactCompleteName.AppendChild(m_XmlDoc.CreateElement("Nickname"));
                completeNameNickname.InnerText = contactItem.CompleteName.Nickname;
                XmlNode completeNameSuffix = contactCompleteName.AppendChild(m_XmlDoc.CreateElement("Suffix"));
                completeNameSuffix.InnerText = contactItem.CompleteName.Suffix;
                XmlNode completeNameTitle = contactCompleteName.AppendChild(m_XmlDoc.CreateElement("Title"));
                completeNameTitle.InnerText = contactItem.CompleteName.Title;
            }

            // Department
            if (contactItem.Department != null)
            {
                XmlNode contactDepartment = contactNode.AppendChild(m_XmlDoc.CreateElement("Department"));
                contactDepartment.InnerText = contactItem.Department;
            }

            // EmailAddresses
            if (contactItem.EmailAddresses != null && contactItem.EmailAddresses.Length > 0)
            {
                XmlNode emailAddressesNode = contactNode.AppendChild(m_XmlDoc.CreateElement("EmailAddresses"));
                foreach (ExchangeWebServices.EmailAddressDictionaryEntryType emailAddress in contactItem.EmailAddresses)
                {
                    XmlNode dictionaryEntryNode = emailAddressesNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    XmlNode keyNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("Key"));
                    // The enum member name is written as the Key, which is the form GetEnumByName
                    // reads on the parse side. The entry's Name is not written.
                    keyNode.InnerText = emailAddress.Key.ToString();
                    XmlNode valueNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("Value"));
                    valueNode.InnerText = emailAddress.Value;
                }
            }

            // FileAs
            if (contactItem.FileAs != null)
            {
                XmlNode contactFileAs = contactNode.AppendChild(m_XmlDoc.CreateElement("FileAs"));
                contactFileAs.InnerText = contactItem.FileAs;
            }

            // FileAsMapping
            if (contactItem.FileAsMappingSpecified)
            {
                XmlNode contactFileAsMapping = contactNode.AppendChild(m_XmlDoc.CreateElement("FileAsMapping"));
                // ToString gives the enum member name, matching what GetProperties converts back.
                contactFileAsMapping.InnerText = contactItem.FileAsMapping.ToString();
            }

            // ImAddresses
            if (contactItem.ImAddresses != null && contactItem.ImAddresses.Length > 0)
            {
                XmlNode imAddressesNode = contactNode.AppendChild(m_XmlDoc.CreateElement("ImAddresses"));
                foreach (ExchangeWebServices.ImAddressDictionaryEntryType imaddress in contactItem.ImAddresses)
                {
                    XmlNode dictionaryEntryNode = imAddressesNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    XmlNode keyNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("Key"));
                    keyNode.InnerText = imaddress.Key.ToString();
                    XmlNode valueNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("Value"));
                    valueNode.InnerText = imaddress.Value;
                }
            }

            // JobTitle
            if (contactItem.JobTitle != null)
            {
                XmlNode contactJobTitle = contactNode.AppendChild(m_XmlDoc.CreateElement("JobTitle"));
                contactJobTitle.InnerText = contactItem.JobTitle;
            }

            // Manager
            if (contactItem.Manager != null)
            {
                XmlNode contactManager = contactNode.AppendChild(m_XmlDoc.CreateElement("Manager"));
                contactManager.InnerText = contactItem.Manager;
            }

            // OfficeLocation
            if (contactItem.OfficeLocation != null)
            {
                XmlNode contactOfficeLocation = contactNode.AppendChild(m_XmlDoc.CreateElement("OfficeLocation"));
                contactOfficeLocation.InnerText = contactItem.OfficeLocation;
            }

            // PhoneNumbers
            if (contactItem.PhoneNumbers != null && contactItem.PhoneNumbers.Length > 0)
            {
                XmlNode phoneNumbersNode = contactNode.AppendChild(m_XmlDoc.CreateElement("PhoneNumbers"));
                foreach (ExchangeWebServices.PhoneNumberDictionaryEntryType phoneNumber in contactItem.PhoneNumbers)
                {
                    XmlNode dictionaryEntryNode = phoneNumbersNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    XmlNode keyNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("Key"));
                    keyNode.InnerText = phoneNumber.Key.ToString();
                    XmlNode valueNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("Value"));
                    valueNode.InnerText = phoneNumber.Value;
                }
            }

            // PhysicalAddresses
            if (contactItem.PhysicalAddresses != null && contactItem.PhysicalAddresses.Length > 0)
            {
                XmlNode physicalAddressesNode = contactNode.AppendChild(m_XmlDoc.CreateElement("PhysicalAddresses"));
                foreach (ExchangeWebServices.PhysicalAddressDictionaryEntryType physicalAddress in contactItem.PhysicalAddresses)
                {
                    XmlNode dictionaryEntryNode = physicalAddressesNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
                    XmlNode keyNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("Key"));
                    keyNode.InnerText = physicalAddress.Key.ToString();
                    XmlNode cityNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("City"));
                    cityNode.InnerText = physicalAddress.City;
                    // cityNode is reused as a plain variable for each of the remaining four
                    // address parts. Each AppendChild still adds a new element.
                    cityNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("Country"));
                    cityNode.InnerText = physicalAddress.CountryOrRegion;
                    cityNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("PostalCode"));
                    cityNode.InnerText = physicalAddress.PostalCode;
                    cityNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("State"));
                    cityNode.InnerText = physicalAddress.State;
                    cityNode = dictionaryEntryNode.AppendChild(m_XmlDoc.CreateElement("Street"));
                    cityNode.InnerText = physicalAddress.Street;
                }
            }

            // PostalAddressIndex
            if (contactItem.PostalAddressIndexSpecified)
            {
                XmlNode contactPostalAddressIndex = contactNode.AppendChild(m_XmlDoc.CreateElement("PostalAddressIndex"));
                // Writes the member name of the postal address key, only when its Specified flag
                // is set.
                contactPostalAddressIndex.InnerText = contactItem.PostalAddressIndex.ToString();
            }

            // Profession
            if (contactItem.Profession != null)
            {
                XmlNode contactProfession = contactNode.AppendChild(m_XmlDoc.CreateElement("Profession"));
                contactProfession.InnerText = contactItem.Profession;
            }

            // SpouseName
            if (contactItem.SpouseName != null)
            {
                XmlNode contactSpouseName = contactNode.AppendChild(m_XmlDoc.CreateElement("SpouseName"));
                contactSpouseName.InnerText = contactItem.SpouseName;
            }

            // WeddingAnniversary
            if (contactItem.WeddingAnniversarySpecified)
            {
                XmlNode contactWeddingAnniversary = contactNode.AppendChild(m_XmlDoc.CreateElement("WeddingAnniversary"));
                contactWeddingAnniversary.InnerText = contactItem.WeddingAnniversary.ToString(new CultureInfo("de-DE", false));
            }
            // The node is not appended to m_XmlDoc here; the caller attaches it.
            return contactNode;
        }
    }
}
