/*
 * Translates between an XML description of a mailbox item and the Exchange Web Services ItemType
 * objects sent to the server, in both directions. Reading starts at GetItem, where the ItemType
 * element picks a type-specific parser from XmlParserFactory. Class-specific rewrites, the
 * CommonProps values, the item class, the ExtendedProps list and the attachments are then layered
 * onto the item that parser returns. Writing goes the other way through GetXml and GetCommonXml,
 * which use the same element names and German-culture date text so the output can be read back.
 * The Item node, the target version verES, the mailbox manager and m_itemType are shared across
 * calls; GetItem sets m_itemType and the property filters read it, so GetItem must run before
 * those filters give type-aware results.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace injector.eswrapper.xmlparser
{
    /// <summary>
    /// Parser for an Item element; details for each item type are handed to the parser the factory
    /// returns, while this class handles what all item types have in common.
    /// </summary>
    class XmlItemParser : XmlParser
    {
        /// <summary>
        /// Builds a parser from raw XML text or a file path and binds it to the first Item element
        /// in the document. Any failure while loading or selecting, including an empty string
        /// failing the first-character check, is rethrown as EswBadXMLException with the original
        /// as inner exception.
        /// </summary>
        public XmlItemParser(string xmlData , ESMailboxManager esm = null, ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            try
            {
                ESWUtils.DebugXML(ref xmlData);
                m_XmlDoc = new XmlDocument();
                // With no resolver, external DTDs and entities referenced by the XML are not
                // fetched during loading.
                m_XmlDoc.XmlResolver = null;

                // Only the first character decides: text starting with '<' is parsed as XML, and
                // anything else, including XML with leading whitespace, is passed to
                // XmlDocument.Load as a path or URI.
                if (xmlData[0] == '<')  //string or path to file
                    m_XmlDoc.LoadXml(xmlData);
                else
                    m_XmlDoc.Load(xmlData);

                // The descendant axis picks the first Item element at any depth, so a document
                // with several items is read only through its first one; if there is none, SetNode
                // receives null.
                SetNode(m_XmlDoc.SelectSingleNode("//Item"));
                m_parserType = ItemTypesEnum.Item;
                m_parserTag = "Item";

                // The mailbox manager is stored in a static field reached through the
                // BaseXmlParser type, so it is shared with other parsers, including the nested
                // ones built by the node constructor, which never sets it. Passing no manager
                // clears it to null for all of them.
                BaseXmlParser.m_MailBox = esm;
                verES = ver;
            }
            catch (Exception ex)
            {
                throw new EswBadXMLException(ex.Message, ex);
            }
        }

        /// <summary>
        /// Wraps a node that has already been located, without loading anything; m_XmlDoc is not
        /// set here, and the mailbox manager is whatever the shared field already holds.
        /// </summary>
        public XmlItemParser(XmlNode node = null , ExchangeVersion ver = ExchangeVersion.ES2016)
        {
            SetNode(node);
            m_parserType = ItemTypesEnum.Item;
            m_parserTag = "Item";
            verES = ver;
        }

        public string GetMailboxGUID()
        {
            return TryToGetNodeValue("MailboxGUID", m_node);
        }

        public string GetDBVersion()
        {
            return TryToGetNodeValue("DBVersion", m_node);
        }

        public string GetItemPath()
        {
            return TryToGetNodeValue("ItemPath", m_node);
        }

        /// <summary>
        /// True only when the MailboxGUID element holds exactly the text PublicFolder; the
        /// comparison is case-sensitive, and an actual mailbox GUID yields false.
        /// </summary>
        public bool IsPublicFolderDestination()
        {
            string sMailboxGUID = TryToGetNodeValue("MailboxGUID", m_node);
            if (sMailboxGUID == "PublicFolder")
                return true;
            else
                return false;
        }

        /// <summary>
        /// For the listed item classes under the listed versions, the typed item is replaced by a
        /// plain ItemType that keeps the class string and carries the original's data as extended
        /// properties. Classes are matched by substring, case-sensitively except for the report
        /// check, and an empty class leaves the item unchanged.
        /// </summary>
        private void GetItemTypeOfItem(ref ExchangeWebServices.ItemType item, string strItemClass)
        {
            if (string.IsNullOrEmpty(strItemClass))
                return;

            // The Schedule and Request branches read m_MailBox.FullServerVersionInfo, so a mailbox
            // manager must have been supplied when those classes arrive on versions before
            // ES2007SP3. Example: IPM.Document.Word is converted on every version, while
            // IPM.Sharing.Invite is converted only below ES2007SP3.
            if (strItemClass.Contains("IPM.Document")                  ||
                strItemClass.Contains("IPM.Activity")                  ||
                strItemClass.Contains("IPM.StickyNote")                ||
                (strItemClass.Contains("IPM.Schedule")       && 
                    verES < ExchangeVersion.ES2007SP3                  &&
                    m_MailBox.FullServerVersionInfo.MajorBuildNumber != 436 &&
                    m_MailBox.FullServerVersionInfo.MinorVersion == 1       ) ||
                (strItemClass.Contains("IPM.Sharing")        && verES < ExchangeVersion.ES2007SP3 ) ||
                (strItemClass.Contains("IPM.InkNotes")       && verES < ExchangeVersion.ES2007SP3 ) ||
                (strItemClass.Contains("IPM.InfoPath")       && verES < ExchangeVersion.ES2007SP3 ) ||
                (strItemClass.ToLower().Contains("report")   && verES < ExchangeVersion.ES2007SP3 ) ||
                (strItemClass.Contains("Request")            && verES < ExchangeVersion.ES2007SP3 && 
                    m_MailBox.FullServerVersionInfo.MajorBuildNumber != 436 &&
                    m_MailBox.FullServerVersionInfo.MinorVersion == 1        ) )
            {
                // The replaced item is expected to be a MessageType; the overload below copies its
                // extended properties, sender name and address, and its ItemClass onto the new
                // generic item, overriding the class assigned just before.
                var email = item as ExchangeWebServices.MessageType;

                item = new ExchangeWebServices.ItemType();

                item.ItemClass = strItemClass;
                GetExtProperties(ref item, email);
            }

            // On ES2007 only, post items are rebuilt the same way from a PostItemType; the post
            // overload does not set ItemClass, so the class string from the XML is kept.
            if ( strItemClass.Contains("IPM.Post") && verES == ExchangeVersion.ES2007 )
            {
                var post = item as ExchangeWebServices.PostItemType;
                item = new ExchangeWebServices.ItemType();
                item.ItemClass = strItemClass;
                GetExtProperties(ref item, post);
            }

            // For meeting responses on ES2010 or older, two SystemTime properties in the given
            // property set are added, holding the current time and the current time plus one hour.
            // They go onto whatever item results from the steps above.
            if (strItemClass.Contains("Meeting.Resp") && verES <= ExchangeVersion.ES2010)
            {
                List<ExchangeWebServices.ExtendedPropertyType> list = new List<ExchangeWebServices.ExtendedPropertyType>();
                list.Add(CreateExtendedProperty(
                    "00062002-0000-0000-C000-000000000046",
                    33293, 
                    ExchangeWebServices.MapiPropertyTypeType.SystemTime, 
                    DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ssZ")
                    )
                );
                list.Add(CreateExtendedProperty(
                    "00062002-0000-0000-C000-000000000046",
                    33294, 
                    ExchangeWebServices.MapiPropertyTypeType.SystemTime,
                    DateTime.Now.AddHours(1).ToString("yyyy-MM-ddTHH:mm:ssZ")
                    )
                );

                AddExtendedPropsToItem(ref item, list);
            }
        }

        /// <summary>
        /// Builds the complete EWS item from the bound Item node; the order of steps matters, as
        /// the notes below explain.
        /// </summary>
        public override ExchangeWebServices.ItemType GetItem()
        {
            ExchangeWebServices.ItemType item = null;

            // ----  Per item type properties!!! ----
            m_itemType = GetItemType(m_node.SelectSingleNode("ItemType"));
            // m_itemType has just been set from the ItemType element and stays in effect for the
            // extended-property filters later in this call. The factory receives the whole Item
            // node and selects the type's child element itself.
            XmlParser parser = XmlParserFactory.CreateXmlParser(m_itemType, m_node, verES);
            if (parser == null)
                throw new EswException("Can`t create xml parser for item");
            
            item = parser.GetItem();

            // ----  For specific message classes  ----
            string strItemClass = TryToGetNodeValue("ItemClassType", m_node);
            // The class-specific replacement runs before the common properties, so those
            // properties are written onto the replacement item and not onto a discarded one.
            GetItemTypeOfItem(ref item, strItemClass);

            // ----- Per common item properties! ------
            GetProperties(ref item);

            // An Item whose parent element is named Attachment is an embedded item, which changes
            // the item-class rules applied below.
            bool isAttach = (m_node.ParentNode != null  && m_node.ParentNode.Name == "Attachment");
            
            // The class from the XML is applied after GetProperties and before GetExtProperties,
            // because the meeting global-object-id step inside GetExtProperties reads
            // item.ItemClass.
            if (IsNeedToChangeItemClass(strItemClass, isAttach))
                item.ItemClass = strItemClass;

            // Extended properties from the XML are added after the class is final and are filtered
            // by version; attachments are then parsed from CommonProps/Attachments.
            GetExtProperties(ref item);
            //Get attachments
            item.Attachments = GetAttachments();
            return item;
        }

        /// <summary>
        /// Parses each CommonProps/Attachments/Attachment element through its own
        /// XmlAttachmentParser. Attachments that come back null are dropped, and when nothing
        /// remains the method returns null instead of an empty array, so the item's Attachments
        /// stays unset.
        /// </summary>
        public ExchangeWebServices.AttachmentType[] GetAttachments()
        {
            XmlNodeList xmlAttachments = m_node.SelectNodes("CommonProps/Attachments/Attachment");
            if (xmlAttachments.Count == 0)
                return null;

            List<ExchangeWebServices.AttachmentType> list = new List<ExchangeWebServices.AttachmentType>();
            for (int i = 0; i < xmlAttachments.Count; i++)
            {
                var attach = GetAttachment(xmlAttachments[i]);
                if (attach != null)
                    list.Add(attach);
            }
            if (list.Count == 0)
                return null;
            return list.ToArray();
        }

        /// <summary>
        /// Copies the CommonProps children onto the item. Simple fields go straight to ItemType
        /// members, while the RTF body and the date and icon values are gathered into extended
        /// properties and added in one call at the end. Returns NoNode, leaving the item untouched,
        /// when there is no node or no CommonProps element.
        /// </summary>
        public override ParserError GetProperties(ref ExchangeWebServices.ItemType item)
        {
            List<ExchangeWebServices.ExtendedPropertyType> listExtProps = new List<ExchangeWebServices.ExtendedPropertyType>();
            if (m_node == null)
                return ParserError.NoNode;
            XmlNode commonProps = m_node.SelectSingleNode("CommonProps");
            if (commonProps == null)
                return ParserError.NoNode;

            string strTemp = "";

            //Body.value 
            XmlNode TempNode = commonProps.SelectSingleNode("Body");
            // HTML wins over plain text when both are non-empty. If the Body element exists but
            // both are empty or missing, item.Body is set to null, which clears any body the type
            // parser produced.
            if (TempNode != null)
            {
                XmlNode htmlBody  = TempNode.SelectSingleNode("HtmlBody");
                XmlNode plainBody = TempNode.SelectSingleNode("PlainBody");
                ExchangeWebServices.BodyType body = new ExchangeWebServices.BodyType();
                if (htmlBody != null && htmlBody.InnerText.Length > 0)
                {
                    string html = htmlBody.InnerText;

                    // For ES2010SP2 and earlier, literal &#8203; sequences are stripped from the
                    // HTML before it is sent.
                    if (verES <= ExchangeVersion.ES2010SP2)
                        RemoveEmptySymbolsFromHtml(ref html);

                    body.Value = html;
                    body.BodyType1 = ExchangeWebServices.BodyTypeType.HTML;
                }
                else if (plainBody != null && plainBody.InnerText.Length > 0)
                {
                    body.Value = plainBody.InnerText;
                    body.BodyType1 = ExchangeWebServices.BodyTypeType.Text;
                }
                else
                    body = null;

                item.Body = body; 
            }

            //Categories
            XmlNodeList lstCategs = commonProps.SelectNodes("Categories/Category");
            // Category texts are copied in document order; duplicates and empty strings are kept
            // as given.
            if (lstCategs != null && lstCategs.Count > 0)
            {
                string[] temp = new string[lstCategs.Count];
                for (int i = 0; i < lstCategs.Count; i++)
                    temp[i] = lstCategs[i].InnerText;
                item.Categories = temp;
            }

            // Culture
            if (TryToGetNodeValue(ref strTemp, "Culture", commonProps))
                item.Culture = strTemp;

            if (TryToGetNodeValue(ref strTemp, "Importance", commonProps))
            {
                item.Importance = GetEnumByName<ExchangeWebServices.ImportanceChoicesType>(strTemp);
                item.ImportanceSpecified = true;
            }

            if (TryToGetNodeValue(ref strTemp, "ReminderIsSet", commonProps))
            {
                // Only the exact text 1 counts as set: 1 gives true, while true, yes or 0 all give
                // false. Either way the flag is marked as specified.
                item.ReminderIsSet = (strTemp == "1");
                item.ReminderIsSetSpecified = true;
            }

            if (TryToGetNodeValue(ref strTemp, "ReminderMinutesBeforStart", commonProps))
                item.ReminderMinutesBeforeStart = strTemp;

            XmlNode dt = commonProps.SelectSingleNode("ReminderDueBy");
            if (dt != null)
            {
                // Parsed with German culture conventions, so the day precedes the month and the
                // result does not depend on the machine's culture; this matches what GetCommonXml
                // writes. Unparseable text throws FormatException, which this method does not
                // catch. When the element is absent, the specified flag is cleared explicitly.
                item.ReminderDueBy = DateTime.Parse(dt.InnerText, new CultureInfo("de-DE", false));
                item.ReminderDueBySpecified = true;
            }
            else
                item.ReminderDueBySpecified = false;


            if (TryToGetNodeValue(ref strTemp, "Sensitivity", commonProps))
            {
                item.Sensitivity = GetEnumByName<ExchangeWebServices.SensitivityChoicesType>(strTemp);
                item.SensitivitySpecified = true;
            }

            if (TryToGetNodeValue(ref strTemp, "Subject", commonProps))
                item.Subject = strTemp;


            // A non-empty RtfBody holds base64 RTF. A Boolean flag property is set, then the
            // decoded bytes are LZFu-compressed and re-encoded as base64 for the Binary property.
            // Invalid base64 throws FormatException.
            if (TryToGetNodeValue(ref strTemp, "Body/RtfBody", commonProps) && strTemp.Length > 0)
            {
                listExtProps.Add(CreateExtendedProperty(
                    3615,
                    ExchangeWebServices.MapiPropertyTypeType.Boolean, 
                    "true")
                    );

                byte[] rtfData = Convert.FromBase64String(strTemp);
                byte[] rtfCompData = LZFU.LZFu.encode(rtfData);
                strTemp = Convert.ToBase64String(rtfCompData);

                listExtProps.Add(CreateExtendedProperty(
                    4105,
                    ExchangeWebServices.MapiPropertyTypeType.Binary,
                    strTemp)
                    );
            }

            // Each date element is parsed with German culture and re-emitted as
            // yyyy-MM-ddTHH:mm:ssZ text for a SystemTime extended property under a fixed id. This
            // method does not set the ItemType date fields themselves.
            if (TryToGetNodeValue(ref strTemp, "DateTimeCreated", commonProps))
                listExtProps.Add(CreateExtendedProperty(
                    12295,
                    ExchangeWebServices.MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(strTemp, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    );

            if (TryToGetNodeValue(ref strTemp, "DateTimeSent", commonProps))
                listExtProps.Add(CreateExtendedProperty(
                    57,
                    ExchangeWebServices.MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(strTemp, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    );

            if (TryToGetNodeValue(ref strTemp, "DateTimeReceived", commonProps))
                listExtProps.Add(CreateExtendedProperty(
                    3590,
                    ExchangeWebServices.MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(strTemp, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    );

            if (TryToGetNodeValue(ref strTemp, "DateTimeDelivery", commonProps))
                listExtProps.Add(CreateExtendedProperty(
                    16,
                    ExchangeWebServices.MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(strTemp, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    );

            if (TryToGetNodeValue(ref strTemp, "DateTimeReport", commonProps))
                listExtProps.Add(CreateExtendedProperty(
                    50,
                    ExchangeWebServices.MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(strTemp, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    );

            if (TryToGetNodeValue(ref strTemp, "DateTimeProviderSubmit", commonProps))
                listExtProps.Add(CreateExtendedProperty(72,
                    ExchangeWebServices.MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(strTemp, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    );

            if (TryToGetNodeValue(ref strTemp, "DateTimeOriginalSubmit", commonProps))
                listExtProps.Add(CreateExtendedProperty(
                    78,
                    ExchangeWebServices.MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(strTemp, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    );

            if (TryToGetNodeValue(ref strTemp, "DateTimeOriginalDelivery", commonProps))
                listExtProps.Add(CreateExtendedProperty(
                    85,
                    ExchangeWebServices.MapiPropertyTypeType.SystemTime,
                    DateTime.Parse(strTemp, new CultureInfo("de-DE", false)).ToString("yyyy-MM-ddTHH:mm:ssZ"))
                    );

            // The IconIdx text is passed through unchanged as an Integer property.
            if (TryToGetNodeValue(ref strTemp, "IconIdx", commonProps))
                listExtProps.Add(CreateExtendedProperty(
                    4224,
                    ExchangeWebServices.MapiPropertyTypeType.Integer,
                    strTemp.ToString())
                    );

            // All collected properties are added together; the list is empty when none of the
            // optional elements were present.
            AddExtendedPropsToItem(ref item, listExtProps);
            
            return ParserError.OK;
        }

        private void RemoveEmptySymbolsFromHtml(ref string html)
        {
            html = html.Replace("&#8203;", String.Empty);
        }

        /// <summary>
        /// Turns a hex string into base64, with each pair of hex digits becoming one byte. Example:
        /// 0A1B gives bytes 0x0A and 0x1B, which encode as Chs=. An odd trailing digit is ignored
        /// because the length is halved with integer division, and a non-hex pair throws
        /// FormatException.
        /// </summary>
        private static string GetObjectIdStringFromUid(string id)
        {
            byte[] convertedByteArray = new byte[id.Length / 2];

            for (int i = 0; i < id.Length / 2; i++)
            {
                byte newByte = System.Byte.Parse(id.Substring(i * 2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
                convertedByteArray[i] = newByte;
            }

            return Convert.ToBase64String(convertedByteArray);
        }

        /// <summary>
        /// Reads the ExtendedProps/ExtendedProp entries, filters them by version, rewrites values
        /// where needed and adds them to the item, together with a generated global object id for
        /// meeting items. With no entries it returns NoNode at once, so no global object id is
        /// added either.
        /// </summary>
        public ParserError GetExtProperties(ref ExchangeWebServices.ItemType item)
        {
            XmlNodeList extendedProps = m_node.SelectNodes("ExtendedProps/ExtendedProp");

            if (extendedProps.Count == 0)
                return ParserError.NoNode;

            List<ExchangeWebServices.ExtendedPropertyType> listExtProps = new List<ExchangeWebServices.ExtendedPropertyType>();
            foreach (XmlNode prop in extendedProps)
            {
                string tagStr  = "";
                string valFrXm = "";
                string typeStr = "";

                // An entry needs Value, Tag and Type elements; if any of them is missing, the
                // entry is skipped with a trace warning.
                if (TryToGetNodeValue(ref valFrXm, "Value", prop) &&
                    TryToGetNodeValue(ref tagStr, "Tag", prop) &&
                    TryToGetNodeValue(ref typeStr, "Type", prop))
                {
                    // By operator precedence this reads as (value and tag both non-empty) or
                    // required, so the Contact tags accepted by IsRequiredProperty are kept even
                    // with an empty value.
                    if ( !string.IsNullOrEmpty(valFrXm) && !string.IsNullOrEmpty(tagStr) || IsRequiredProperty(tagStr))
                    {
                        var propType = GetEnumByName<ExchangeWebServices.MapiPropertyTypeType>(typeStr);

                        uint tag;
                        int tagConverted;

                        try
                        {
                            // Tags are hexadecimal text. Convert.ToInt32 with base 16 accepts up
                            // to eight hex digits, and the uint cast keeps the bit pattern.
                            tag = (uint)Convert.ToInt32(tagStr, 16);
                        }
                        catch (Exception)
                        {
                            // A tag that is not hex is treated as a property name. It is added
                            // under its GUID element if one exists and otherwise dropped without a
                            // warning; either way the version checks below are skipped.
                            string tagGUID = "";
                            if (TryToGetNodeValue(ref tagGUID, "GUID", prop))
                            {
                                listExtProps.Add(CreateExtendedProperty(
                                    tagGUID,
                                    tagStr,
                                    propType,
                                    valFrXm));
                            }
                            continue;
                        }

                        // A full tag above 0xFFFF keeps only its upper 16 bits as the id. Example:
                        // tag 1234001F becomes 0x1234, while 001A stays 26.
                        tagConverted = (int)(tag > 0xffff ? tag >> 16 : tag);

                        // Version filtering works on the shortened id, so 001A001F and 001A are
                        // kept or dropped together.
                        if (!CheckPropertyForCurrentExchangeVersion(tagConverted))
                            continue;

                        // Runs after the version check, so only tags that survive filtering have
                        // their values rewritten.
                        NeedToChangeTagValue(tagConverted, ref valFrXm);

                        // Ids below 0x8000 are created by id alone. Ids from 0x8000 up need a GUID
                        // element; without one they are dropped with a warning.
                        if (tagConverted < 0x00008000)
                            listExtProps.Add(CreateExtendedProperty(tagConverted, propType, valFrXm));
                        else
                        {
                            string guid = "";
                            if (TryToGetNodeValue(ref guid, "GUID", prop))
                                listExtProps.Add(CreateExtendedProperty(guid, tagConverted, propType, valFrXm));
                            else
                                System.Diagnostics.Trace.WriteLine("[WARNING] Bad xml: no GUID for prop ");
                        }
                    }
                    else
                        System.Diagnostics.Trace.WriteLine("[WARNING] Bad xml: bad ExtProps ");
                }
                else
                    System.Diagnostics.Trace.WriteLine("[WARNING] Bad xml: bad ExtProps ");
            }

            // The meeting global object id joins the same list and is added in the single call
            // that follows.
            AddGlobalObjectIdForMeetingResponse(ref item, ref listExtProps);
            AddExtendedPropsToItem(ref item, listExtProps);

            return ParserError.OK;
        }

        /// <summary>
        /// Moves a message's data onto a replacement generic item: all of its extended properties,
        /// the sender's name and address as string properties when From is set, and its ItemClass.
        /// </summary>
        public ParserError GetExtProperties(ref ExchangeWebServices.ItemType item, ExchangeWebServices.MessageType email)
        {
            // MessageType > ExtProp -- > ItemType 
            List<ExchangeWebServices.ExtendedPropertyType> listExtProps = new List<ExchangeWebServices.ExtendedPropertyType>();


            // The message's own extended properties are added first, then the sender properties in
            // a second call.
            AddExtendedPropsToItem(ref item, email.ExtendedProperty);

            if (email.From != null)
            {
                listExtProps.Add(CreateExtendedProperty(3098, ExchangeWebServices.MapiPropertyTypeType.String, email.From.Item.Name));
                listExtProps.Add(CreateExtendedProperty(3103, ExchangeWebServices.MapiPropertyTypeType.String, email.From.Item.EmailAddress));
            }

            AddExtendedPropsToItem(ref item, listExtProps);

            // This overrides the ItemClass the caller assigned, so the message's class wins here;
            // GetItem may still replace it with the XML class afterwards.
            item.ItemClass = email.ItemClass;

            return ParserError.OK;
        }

        /// <summary>
        /// Works like the message overload, but for posts, and adds a third string property that
        /// repeats the sender name; ItemClass is left as the caller set it.
        /// </summary>
        public ParserError GetExtProperties(ref ExchangeWebServices.ItemType item, ExchangeWebServices.PostItemType post)
        {
            List<ExchangeWebServices.ExtendedPropertyType> listExtProps = new List<ExchangeWebServices.ExtendedPropertyType>();

            AddExtendedPropsToItem(ref item, post.ExtendedProperty);

            if (post.From != null)
            {
                listExtProps.Add(CreateExtendedProperty(
                    3098,
                    ExchangeWebServices.MapiPropertyTypeType.String,
                    post.From.Item.Name)
                    );

                listExtProps.Add(CreateExtendedProperty(
                    3103,
                    ExchangeWebServices.MapiPropertyTypeType.String,
                    post.From.Item.EmailAddress)
                    );

                listExtProps.Add(CreateExtendedProperty(
                    66,
                    ExchangeWebServices.MapiPropertyTypeType.String,
                    post.From.Item.Name)
                    );
            }

            AddExtendedPropsToItem(ref item, listExtProps);

            return ParserError.OK;
        }

        /// <summary>
        /// Adds a Binary property holding a global object id to any item whose class contains
        /// Schedule.Meeting. The id is a fixed hex prefix followed by the hex digits of a new
        /// random GUID, converted to base64, so each call yields a different id.
        /// </summary>
        private void AddGlobalObjectIdForMeetingResponse(ref ExchangeWebServices.ItemType item, ref List<ExchangeWebServices.ExtendedPropertyType> listExtProps)
        {
            string itemClass = item.ItemClass;

            if (itemClass.Contains("Schedule.Meeting"))
            {
                string globalObjIdHex = "040000008200E00074C5B7101A82E008000000000000000000000000000000000000000010000000";

                Guid g = Guid.NewGuid();
                // Upper-casing and removing the dashes leaves the GUID's 32 hex digits, which
                // GetObjectIdStringFromUid reads in pairs.
                globalObjIdHex += g.ToString().ToUpper().Replace("-", "");

                string globalObjectId = GetObjectIdStringFromUid(globalObjIdHex);

                listExtProps.Add(CreateExtendedProperty("6ED8DA90-450B-101B-98DA-00AA003F1305", 3, ExchangeWebServices.MapiPropertyTypeType.Binary,  globalObjectId));
            }

            return;
        }

        /// <summary>
        /// Serializes an item back into an Item element holding the ItemType text, then
        /// CommonProps, then the type-specific element. Elements are created from m_XmlDoc, and the
        /// result is returned detached for the caller to append.
        /// </summary>
        public override XmlNode GetXml(ExchangeWebServices.ItemType item)
        {
            XmlNode itemNode = m_XmlDoc.CreateElement("Item");
            XmlNode itemTypeNode  = itemNode.AppendChild(m_XmlDoc.CreateElement("ItemType"));
            
            itemTypeNode.InnerText = GetTypeOfItem(item);

            // The type parser is created against the new Item node, which so far holds only
            // ItemType, and always with ES2007 instead of verES.
            XmlParser parser  = XmlParserFactory.CreateXmlParser(GetItemType(itemTypeNode), itemNode, ExchangeVersion.ES2007);
            // CommonProps is appended before the type-specific element, matching the layout
            // GetItem reads.
            itemNode.AppendChild(GetCommonXml(item));

            if (parser != null)
                itemNode.AppendChild(parser.GetXml(item));

            return itemNode;
        }



        /// <summary>
        /// Writes the CommonProps element with the element names GetProperties reads, so the output
        /// can be parsed back.
        /// </summary>
        private XmlNode GetCommonXml(ExchangeWebServices.ItemType item)
        {
            XmlNode common = m_XmlDoc.CreateElement("CommonProps");

            if (item.Attachments != null && item.Attachments.Length > 0)
            {
                XmlAttachmentParser attachmentParser = new XmlAttachmentParser(null, ExchangeVersion.ES2016);
                common.AppendChild(attachmentParser.GetXml(item));
            }

            if (item.Body != null)
            {
                XmlNode body = common.AppendChild(m_XmlDoc.CreateElement("Body"));
                XmlNode value = null;
                // Any body type other than Text is written as HtmlBody.
                if (item.Body.BodyType1 == ExchangeWebServices.BodyTypeType.Text)
                    value = body.AppendChild(m_XmlDoc.CreateElement("PlainBody"));
                else
                    value = body.AppendChild(m_XmlDoc.CreateElement("HtmlBody"));

                value.InnerText = item.Body.Value;

                // When the compressed RTF property is present, it is LZFu-decoded and stored as
                // base64 text in a CDATA RtfBody element, reversing the compression done in
                // GetProperties.
                ExchangeWebServices.ExtendedPropertyType rtfProp = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 4105);
                if (rtfProp != null)
                {
                    XmlNode value2 = body.AppendChild(m_XmlDoc.CreateElement("RtfBody"));
                    byte[] rtfData = Convert.FromBase64String((string)rtfProp.Item);
                    string ssss = Convert.ToBase64String(LZFU.LZFu.decode(rtfData));
                                        var ttt = ssss.Trim(new char[] { '\0' });


                    XmlCDataSection xmlCdata  = m_XmlDoc.CreateCDataSection(ttt);
                    value2.AppendChild(xmlCdata);
                }

            }

            if (item.Categories != null && item.Categories.Length > 0)
            {
                XmlNode categories = common.AppendChild(m_XmlDoc.CreateElement("Categories"));
                foreach (string cat in item.Categories)
                {
                    XmlNode category = categories.AppendChild(m_XmlDoc.CreateElement("Category"));
                    category.InnerText = cat;
                }
            }

            if (item.Culture != null)
            {
                XmlNode culture = common.AppendChild(m_XmlDoc.CreateElement("Culture"));
                culture.InnerText = item.Culture;
            }

            if (item.DateTimeCreated != null)
            {
                XmlNode dtCreated = common.AppendChild(m_XmlDoc.CreateElement("DateTimeCreated"));
                // Dates are written as German-culture text, the same culture GetProperties parses
                // with.
                dtCreated.InnerText = item.DateTimeCreated.ToString(new CultureInfo("de-DE", false));
            }

            if (item.DateTimeReceived != null)
            {
                XmlNode dtReceive = common.AppendChild(m_XmlDoc.CreateElement("DateTimeReceived"));
                dtReceive.InnerText = item.DateTimeReceived.ToString(new CultureInfo("de-DE", false));
            }

            if (item.DateTimeSent != null)
            {
                XmlNode sent = common.AppendChild(m_XmlDoc.CreateElement("DateTimeSent"));
                sent.InnerText = item.DateTimeSent.ToString(new CultureInfo("de-DE", false));
            }

            if (item.ImportanceSpecified)
            {
                XmlNode imp = common.AppendChild(m_XmlDoc.CreateElement("Importance"));
                imp.InnerText = item.Importance.ToString();
            }

            if (item.IsDraftSpecified)
            {
                XmlNode isDraft = common.AppendChild(m_XmlDoc.CreateElement("IsDraft"));
                // Booleans are written as 1 or 0, matching the check for the text 1 on reading.
                isDraft.InnerText = Convert.ToInt32(item.IsDraft).ToString();
            }

            if (item.ReminderIsSetSpecified)
            {
                XmlNode isSet = common.AppendChild(m_XmlDoc.CreateElement("ReminderIsSet"));
                isSet.InnerText = Convert.ToInt32(item.ReminderIsSet).ToString();

                // ReminderMinutesBeforStart is written only together with a specified
                // ReminderIsSet flag.
                XmlNode befReminder = common.AppendChild(m_XmlDoc.CreateElement("ReminderMinutesBeforStart"));
                befReminder.InnerText = item.ReminderMinutesBeforeStart;
            }

            if (item.ReminderDueBySpecified)
            {
                XmlNode dueBy = common.AppendChild(m_XmlDoc.CreateElement("ReminderDueBy"));
                dueBy.InnerText = item.ReminderDueBy.ToString(new CultureInfo("de-DE", false));
            }

            if (item.SensitivitySpecified)
            {
                XmlNode sens = common.AppendChild(m_XmlDoc.CreateElement("Sensitivity"));
                sens.InnerText = item.Sensitivity.ToString();
            }

            if (item.Subject != null)
            {
                XmlNode subj = common.AppendChild(m_XmlDoc.CreateElement("Subject"));
                subj.InnerText = item.Subject;
            }


            // These dates exist only as extended properties, so their stored string values are
            // copied without reformatting.
            ExchangeWebServices.ExtendedPropertyType prop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 16);
            if (prop != null)
            {
                XmlNode dtDel = common.AppendChild(m_XmlDoc.CreateElement("DateTimeDelivery"));
                dtDel.InnerText = (string)prop.Item;
            }

            prop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 50);
            if (prop != null)
            {
                XmlNode dtRep = common.AppendChild(m_XmlDoc.CreateElement("DateTimeReport"));
                dtRep.InnerText = (string)prop.Item;
            }

            prop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 72);
            if (prop != null)
            {
                XmlNode dtPD = common.AppendChild(m_XmlDoc.CreateElement("DateTimeProviderSubmit"));
                dtPD.InnerText = (string)prop.Item;
            }

            prop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 78);
            if (prop != null)
            {
                XmlNode dtOS = common.AppendChild(m_XmlDoc.CreateElement("DateTimeOriginalSubmit"));
                dtOS.InnerText = (string)prop.Item;
            }

            prop = ESWUtils.GetExtendedPropertyByID(item.ExtendedProperty, 85);
            if (prop != null)
            {
                XmlNode dtOD = common.AppendChild(m_XmlDoc.CreateElement("DateTimeOriginalDelivery"));
                dtOD.InnerText = (string)prop.Item;
            }

            return common;
        }
        #region ATTACHMENTS

        /// <summary>
        /// Item type selected by GetItem. Until GetItem runs, this holds the enum's default value,
        /// and that is what the version filter and IsRequiredProperty see.
        /// </summary>
        private ItemTypesEnum m_itemType
        {
            get;
            set;
        }
        /// <summary>
        /// Each attachment gets its own XmlAttachmentParser, using this parser's version.
        /// </summary>
        public ExchangeWebServices.AttachmentType GetAttachment(XmlNode node)
        {
            XmlAttachmentParser parser  = new XmlAttachmentParser(node, verES);
            var attachment = parser.GetAttachment();
            return attachment;
        }
        #endregion ATTACHMENTS

        /// <summary>
        /// Returns false for ids that are filtered out for the target version; ids are the decimal
        /// values of the shortened hex tags, and comparisons rely on the declaration order of
        /// ExchangeVersion. Example: 001A becomes 26 and is kept only for ES2007, while 0C1E
        /// becomes 3102 and is dropped below ES2010.
        /// </summary>
        private bool CheckPropertyForCurrentExchangeVersion(int tag)
        {
            if (verES != ExchangeVersion.ES2007 && tag == 26)
                return false;

            if (verES < ExchangeVersion.ES2010 && tag == 3102)
                return false;

            if (verES < ExchangeVersion.ES2013 && tag == 65)
                return false;

            // From ES2013 on, 16350 is always dropped and 33304 is dropped when the mailbox build
            // number exceeds 1178. Without a mailbox manager, 33304 survives this check but is
            // still dropped from ES2016 on.
            if (verES >= ExchangeVersion.ES2013)
            {
                if (m_MailBox != null && m_MailBox.FullServerVersionInfo.MajorBuildNumber > 1178 && tag == 33304)
                    return false;

                if (tag == 16350)
                    return false;
            }

            if (verES >= ExchangeVersion.ES2016)
            {
                if (tag == 33304)
                    return false;

                if (m_itemType == ItemTypesEnum.Sharing && tag == 23817)
                    return false;
            }

            // For post items, 16350 is dropped on every version.
            if (m_itemType == ItemTypesEnum.Post && tag == 16350)
                return false;

            return true;
        }

        /// <summary>
        /// Decides whether GetItem overwrites ItemClass with the class from the XML. Top-level
        /// items take it unless the class contains Schedule or DistList, and REPORT classes always
        /// take it, matched case-sensitively. Example: REPORT.IPM.Note.NDR inside an attachment
        /// returns true through the REPORT rule, while a top-level IPM.DistList returns false.
        /// </summary>
        private bool IsNeedToChangeItemClass(string itemClass, bool isAttach)
        {
            if (string.IsNullOrEmpty(itemClass))
                return false;
            if (!itemClass.Contains("Schedule") && !itemClass.Contains("DistList") && !isAttach)
            {
                return true;
            }
            if (itemClass.Contains("REPORT"))
            {
                return true;
            }
            if (itemClass.Contains("Meeting.Resp") && verES < ExchangeVersion.ES2010)
            {
                return true;
            }
            if (itemClass.Contains("Schedule.Meeting") && verES > ExchangeVersion.ES2010SP2)
            {
                return true;
            }
            // Meeting requests embedded in an attachment take the XML class on any version.
            if (itemClass.Contains("Meeting.Request"))
            {
                if (isAttach)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rewrites the value of tag 0x8218 from a number into a name when the server version
        /// string mentions CU7 to CU12 or the target is ES2016; all other tags pass through
        /// unchanged. Example: value 3 becomes Accept, and 9 stays 9 because it lies past the
        /// table.
        /// </summary>
        private void NeedToChangeTagValue(int tag, ref string value)
        {
            switch (tag)
            {
                case 0x8218:
                    {
                        string esVer = GetMailboxManager().ServerVersion;
                        // The server version comes from GetMailboxManager(), so a manager must be
                        // available whenever this tag is processed.
                        if (!(esVer.Contains("CU7") ||
                              esVer.Contains("CU8") ||
                              esVer.Contains("CU9") ||
                              esVer.Contains("CU10") ||
                              esVer.Contains("CU11") ||
                              esVer.Contains("CU12") ||
                              verES == ExchangeVersion.ES2016 ))
                            return;

                        string[] tagValues ={
                                              "Unknown",
                                              "Organizer",
                                              "Tentative",
                                              "Accept",
                                              "Decline",
                                              "NoResponseReceived"
                                          };
                        // Non-numeric text throws FormatException, which GetExtProperties does not
                        // catch.
                        int index = Int32.Parse(value);
                        if (index < tagValues.Length)
                            value = tagValues[index];
                        break;
                    }
            }
        }

        /// <summary>
        /// An exact string match, so only the unpadded tags 8082 and 8083 count, and only on
        /// contacts; a longer form such as 80820003 does not.
        /// </summary>
        private bool IsRequiredProperty(string tag)
        {
            if (m_itemType == ItemTypesEnum.Contact)
            {
                if (tag == "8082" || tag == "8083")
                {
                    return true;
                }
            }
            return false;
        }
    }
}
