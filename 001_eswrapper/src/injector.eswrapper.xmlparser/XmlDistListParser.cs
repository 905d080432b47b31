/*
 * Converts distribution-list XML into a DistributionListType and also turns items back into XML.
 * The constructor stores the source node and fixes the tag and item class that both directions
 * use. GetProperties reads display name and members from the node, builds extended properties from
 * an optional From address, and hands them to the base class in one call. GetXml creates nodes in
 * m_XmlDoc: a distribution list becomes a DistList element with the same tags GetProperties reads,
 * and any other item is written out as a Contact element field by field.
 */
using System;
using injector.ExchangeWebServices;
using System.Collections.Generic;

using System.Xml;

namespace injector.eswrapper.xmlparser
{
  /// <summary>Парсер xml cо списком рассылки</summary>
  internal class XmlDistListParser : XmlParser
  {
    /// <summary>Создать парсер для указанной ноды</summary>
    public XmlDistListParser( XmlNode node = null, ExchangeVersion ver = ExchangeVersion.ES2016 )
    {
      // A null node is accepted here; GetProperties checks m_node and returns NoNode instead of
      // reading anything.
      SetNode( node );
      m_parserType = ItemTypesEnum.DistList;
      // Root element name that GetXml gives to distribution-list output.
      m_parserTag = "DistList";
      // Item class written onto every item that GetProperties fills.
      m_classType = "IPM.DistList";
      verES = ver;
    }

    /// <summary>Заполнить элемент свойствами на основании текущей xml</summary>
    public override ParserError GetProperties( ref ItemType item )
    {
      // Returning before any assignment leaves the item untouched when there is no source XML.
      if ( m_node == null )
      {
        return ParserError.NoNode;
      }
      // The item is expected to be a distribution list; only DistributionListType members are set
      // below.
      DistributionListType dl = item as DistributionListType;

      dl.ItemClass = m_classType;
      // Buffer filled by the ref overload of TryToGetNodeValue while reading each member's Status.
      string tmp = "";
      // The display name is read from FileAs, which is the element GetXml writes DisplayName into,
      // so the value survives a round trip.
      dl.DisplayName = TryToGetNodeValue( "FileAs", m_node );

 
      // Relative XPath: only Member elements directly under a Members child of the current node
      // are matched.
      var members = m_node.SelectNodes( "Members/Member" );

      // With no Member nodes, dl.Members is not assigned at all, so it keeps whatever value the
      // item already had.
      if ( members.Count > 0 )
      {
        // The array is sized to the node count so index i maps one to one in document order; three
        // Member nodes fill Members[0] to Members[2].
        dl.Members = new MemberType[ members.Count ];

        for ( var i = 0; i < members.Count; i++ )
        {
          var member = members[ i ];
          var memberType = new MemberType();
          memberType.Key = TryToGetNodeValue( "Key", member );

          // Status is optional, and StatusSpecified is set only when it is present. GetXml writes
          // Status only when this flag is set, so an absent status stays absent after a round
          // trip.
          if ( TryToGetNodeValue( ref tmp, "Status", member ) )
          {
            memberType.Status = GetEnumByName<MemberStatusType>( tmp );
            memberType.StatusSpecified = true;
          }
          var mailBox = member.SelectSingleNode( "Mailbox" );
          // A Mailbox object is created for every member, whether or not the member has a Mailbox
          // element.
          memberType.Mailbox = new EmailAddressType();
          memberType.Mailbox.EmailAddress = TryToGetNodeValue( "Address", mailBox );
          memberType.Mailbox.MailboxType =  GetEnumByName<MailboxTypeType>(TryToGetNodeValue( "MailboxType", mailBox ) );
          // MailboxTypeSpecified is set to true for every member, so whatever GetEnumByName
          // returns is treated as a real value.
          memberType.Mailbox.MailboxTypeSpecified = true;
          memberType.Mailbox.Name =  TryToGetNodeValue( "Name", mailBox );
          memberType.Mailbox.RoutingType =  TryToGetNodeValue( "RoutingType", mailBox );

          dl.Members[ i ] = memberType;

        }
      }

      // Extended properties are collected here and added to the item in one call at the end.
      var extProps = new List<ExtendedPropertyType>();

      // From/EmailAddress is optional; without it the list stays empty.
      var fromEmailAddress = m_node.SelectSingleNode( "From/EmailAddress" );

      if ( fromEmailAddress != null )
      {
        var emailAddress = GetEmailAddress( fromEmailAddress );

        if ( emailAddress != null )
        {
          // Three string properties with fixed tags come from one address: the first carries the
          // address, and the second and third both carry the display name.
          extProps.Add( CreateExtendedProperty( 0x0C1F, MapiPropertyTypeType.String, emailAddress.EmailAddress ) );
          extProps.Add( CreateExtendedProperty( 0x0C1A, MapiPropertyTypeType.String, emailAddress.Name ) );
          extProps.Add( CreateExtendedProperty( 0x0042, MapiPropertyTypeType.String, emailAddress.Name ) );
        }
      }
      // Called even when extProps is empty, after the typed fields above are set.
      AddExtendedPropsToItem( ref item, extProps );

      return ParserError.OK;
    }

    /// <summary>Получить xml элемент на основании элемента</summary>
    public override XmlNode GetXml( ItemType item )
    {
      // Both casts are tried; the distribution-list branch runs only when the item is not a
      // contact.
      var contact = item as ContactItemType;
      var dl = item as DistributionListType;
      if ( contact == null && dl != null )
      {
        // Elements are created by m_XmlDoc but never appended to it; the caller attaches the
        // returned node.
        XmlNode dlNode = m_XmlDoc.CreateElement( m_parserTag );
        if ( dl.DisplayName != null )
        {
          dlNode.AppendChild( m_XmlDoc.CreateElement( "FileAs" ) ).InnerText = dl.DisplayName;
        }
        // The Members element is left out when there are no members, matching GetProperties, which
        // leaves Members unassigned when it finds no Member nodes.
        if ( dl.Members != null && dl.Members.Length > 0 )
        {
          XmlNode dlMembers = dlNode.AppendChild( m_XmlDoc.CreateElement( "Members" ) );
          foreach ( var m in dl.Members )
          {
            XmlNode dlMember = dlMembers.AppendChild( m_XmlDoc.CreateElement( "Member" ) );
            if ( m.Key != null )
            {
              dlMember.AppendChild( m_XmlDoc.CreateElement( "Key" ) ).InnerText = m.Key;
            }
            if ( m.StatusSpecified )
            {
              // Enum values are written with ToString, which produces their member names.
              dlMember.AppendChild( m_XmlDoc.CreateElement( "Status" ) ).InnerText = m.Status.ToString();
            }
            if ( m.Mailbox != null )
            {
              XmlNode dlMailbox = dlMember.AppendChild( m_XmlDoc.CreateElement( "Mailbox" ) );
              // Address, Name and RoutingType are written unconditionally, while MailboxType
              // depends on its Specified flag.
              dlMailbox.AppendChild( m_XmlDoc.CreateElement( "Address" ) ).InnerText = m.Mailbox.EmailAddress;
              if ( m.Mailbox.MailboxTypeSpecified )
              {
                dlMailbox.AppendChild( m_XmlDoc.CreateElement( "MailboxType" ) ).InnerText = m.Mailbox.MailboxType.ToString();
              }
              dlMailbox.AppendChild( m_XmlDoc.CreateElement( "Name" ) ).InnerText = m.Mailbox.Name;
              dlMailbox.AppendChild( m_XmlDoc.CreateElement( "RoutingType" ) ).InnerText = m.Mailbox.RoutingType;
            }
          }
        }
        return dlNode;
      }


      // Every item that is not a distribution list reaches this path. Its root is always
      // "Contact", not m_parserTag.
      var node = m_XmlDoc.CreateElement( "Contact" );
      XmlNode tmpNode;

      if ( contact.AssistantName != null )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "AssistantName" ) );
        tmpNode.InnerText = contact.AssistantName;
      }
      if ( contact.BirthdaySpecified )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "Birthday" ) );
        // DateTime.ToString() with no format follows the current culture, so the text depends on
        // the machine that runs it.
        tmpNode.InnerText = contact.Birthday.ToString();
      }
      if ( contact.BusinessHomePage != null )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "BusinessHomePage" ) );
        tmpNode.InnerText = contact.BusinessHomePage;
      }
      // Each child becomes a separate Child element under one Children element; an empty array
      // writes nothing.
      if ( contact.Children != null && contact.Children.Length > 0 )
      {
        XmlNode childrenNode = node.AppendChild( m_XmlDoc.CreateElement( "Children" ) );
        foreach ( var child in contact.Children )
        {
          XmlNode childNode = childrenNode.AppendChild( m_XmlDoc.CreateElement( "Child" ) );
          childNode.InnerText = child;
        }
      }

      if ( contact.Companies != null && contact.Companies.Length > 0 )
      {
        XmlNode Companies = node.AppendChild( m_XmlDoc.CreateElement( "Companies" ) );
        foreach ( String s in contact.Companies )
        {
          XmlNode Company = Companies.AppendChild( m_XmlDoc.CreateElement( "Company" ) );
          Company.InnerText = s;
        }
      }

      if ( contact.CompanyName != null )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "CompanyName" ) );
        tmpNode.InnerText = contact.CompanyName;
      }
      if ( contact.CompleteName != null )
      {
        
        // When CompleteName exists, all six name parts are written, including those that are null.
        XmlNode CompleteName = node.AppendChild( m_XmlDoc.CreateElement( "CompleteName" ) );

        XmlNode FullName = CompleteName.AppendChild( m_XmlDoc.CreateElement( "Firstname" ) );
        FullName.InnerText = contact.CompleteName.FirstName;
        FullName = CompleteName.AppendChild( m_XmlDoc.CreateElement( "MiddleName" ) );
        FullName.InnerText = contact.CompleteName.MiddleName;
        FullName = CompleteName.AppendChild( m_XmlDoc.CreateElement( "LastName" ) );
        FullName.InnerText = contact.CompleteName.LastName;
        FullName = CompleteName.AppendChild( m_XmlDoc.CreateElement( "Nickname" ) );
        FullName.InnerText = contact.CompleteName.Nickname;
        FullName = CompleteName.AppendChild( m_XmlDoc.CreateElement( "Suffix" ) );
        FullName.InnerText = contact.CompleteName.Suffix;
        FullName = CompleteName.AppendChild( m_XmlDoc.CreateElement( "Title" ) );
        FullName.InnerText = contact.CompleteName.Title;
      }

      if ( contact.Department != null )
      {
        
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "Department" ) );
        tmpNode.InnerText = contact.Department;
      }
      // Each dictionary entry becomes DictionaryEntry with Key, which is the enum member name, and
      // Value. IM addresses and phone numbers below use the same shape.
      if ( contact.EmailAddresses != null && contact.EmailAddresses.Length > 0 )
      {
        XmlNode emailAddressesNode = node.AppendChild( m_XmlDoc.CreateElement( "EmailAddresses" ) );
        foreach (EmailAddressDictionaryEntryType email in contact.EmailAddresses)
        {
            XmlNode emailAddressNode = emailAddressesNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
            XmlNode keyAddressNode = emailAddressNode.AppendChild(m_XmlDoc.CreateElement("Key"));
            keyAddressNode.InnerText = email.Key.ToString();
            XmlNode valueAddressNode = emailAddressNode.AppendChild(m_XmlDoc.CreateElement("Value"));
            valueAddressNode.InnerText = email.Value;
        }
      }
      if ( contact.FileAs != null )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "FileAs" ) );
        tmpNode.InnerText = contact.FileAs;
      }
      if ( contact.FileAsMappingSpecified )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "FileAsMapping" ) );
        tmpNode.InnerText = contact.FileAsMapping.ToString();
      }
      if ( contact.ImAddresses != null && contact.ImAddresses.Length > 0 )
      {
        XmlNode imAddressesNode = node.AppendChild( m_XmlDoc.CreateElement( "ImAddresses" ) );
        foreach ( ImAddressDictionaryEntryType address in contact.ImAddresses )
        {
          XmlNode emailAddressNode = imAddressesNode.AppendChild( m_XmlDoc.CreateElement( "DictionaryEntry" ) );
          XmlNode keyAddressNode = emailAddressNode.AppendChild( m_XmlDoc.CreateElement( "Key" ) );
          keyAddressNode.InnerText = address.Key.ToString();
          XmlNode valueAddressNode = emailAddressNode.AppendChild( m_XmlDoc.CreateElement( "Value" ) );
          valueAddressNode.InnerText = address.Value;
        }
      }

      if ( contact.JobTitle != null )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "JobTitle" ) );
        tmpNode.InnerText = contact.JobTitle;
      }
      if ( contact.Manager != null )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "Manager" ) );
        tmpNode.InnerText = contact.Manager;
      }
      if ( contact.OfficeLocation != null )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "OfficeLocation" ) );
        tmpNode.InnerText = contact.OfficeLocation;
      }
      if ( contact.PhoneNumbers != null && contact.PhoneNumbers.Length > 0 )
      {
        XmlNode phoneNumbersNode = node.AppendChild( m_XmlDoc.CreateElement( "PhoneNumbers" ) );
        foreach (PhoneNumberDictionaryEntryType phone in contact.PhoneNumbers)
        {
            XmlNode phoneNumberNode = phoneNumbersNode.AppendChild(m_XmlDoc.CreateElement("DictionaryEntry"));
            XmlNode keyNumberNode = phoneNumberNode.AppendChild(m_XmlDoc.CreateElement("Key"));
            keyNumberNode.InnerText = phone.Key.ToString();
            XmlNode valuePhoneNode = phoneNumberNode.AppendChild(m_XmlDoc.CreateElement("Value"));
            valuePhoneNode.InnerText = phone.Value;
        }
      }
      if ( contact.PhysicalAddresses != null && contact.PhysicalAddresses.Length > 0 )
      {
        XmlNode physicalAddressesNode = node.AppendChild( m_XmlDoc.CreateElement( "PhysicalAddresses" ) );
        // Physical addresses write Key plus five fields, and CountryOrRegion is stored under the
        // shorter tag Country.
        foreach ( PhysicalAddressDictionaryEntryType address in contact.PhysicalAddresses )
        {
          XmlNode physicalAddressNode = physicalAddressesNode.AppendChild( m_XmlDoc.CreateElement( "DictionaryEntry" ) );
          XmlNode keyAddressNode = physicalAddressNode.AppendChild( m_XmlDoc.CreateElement( "Key" ) );
          keyAddressNode.InnerText = address.Key.ToString();
          XmlNode cityNumberNode = physicalAddressNode.AppendChild( m_XmlDoc.CreateElement( "City" ) );
          cityNumberNode.InnerText = address.City;
          cityNumberNode = physicalAddressNode.AppendChild( m_XmlDoc.CreateElement( "Country" ) );
          cityNumberNode.InnerText = address.CountryOrRegion;
          cityNumberNode = physicalAddressNode.AppendChild( m_XmlDoc.CreateElement( "PostalCode" ) );
          cityNumberNode.InnerText = address.PostalCode;
          cityNumberNode = physicalAddressNode.AppendChild( m_XmlDoc.CreateElement( "State" ) );
          cityNumberNode.InnerText = address.State;
          cityNumberNode = physicalAddressNode.AppendChild( m_XmlDoc.CreateElement( "Street" ) );
          cityNumberNode.InnerText = address.Street;
        }
      }
      // Value-type fields such as PostalAddressIndex, FileAsMapping and WeddingAnniversary are
      // written only when their Specified flag is set. Without the flag their default values would
      // look like real data.
      if ( contact.PostalAddressIndexSpecified )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "PostalAddressIndex" ) );
        tmpNode.InnerText = contact.PostalAddressIndex.ToString();
      }
      if ( contact.Profession != null )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "Profession" ) );
        tmpNode.InnerText = contact.Profession;
      }
      if ( contact.SpouseName != null )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "SpouseName" ) );
        tmpNode.InnerText = contact.SpouseName;
      }
      if ( contact.WeddingAnniversarySpecified )
      {
        tmpNode = node.AppendChild( m_XmlDoc.CreateElement( "WeddingAnniversary" ) );
        tmpNode.InnerText = contact.WeddingAnniversary.ToString();
      }
      // The contact element is returned detached, like the distribution-list node.
      return node;
    }


  }
}
