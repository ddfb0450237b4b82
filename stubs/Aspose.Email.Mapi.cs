// Stand-in for Aspose.Email's MAPI view of messages and contacts (MapiMessage, IMapiMessageItem,
// MapiAttachment, MapiProperty, MapiPropertyTag, BodyContentType, MapiContact and its property
// sets): over the MailMessage stand-in, which is over MimeKit. A contact is kept as vCard 3.0 text.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit.Text;

namespace Aspose.Email.Mapi
{
    public enum BodyContentType
    {
        PlainText,
        Html
    }

    /// <summary>MAPI property tags the stand-in fills (values as in the MAPI specification).</summary>
    public static class MapiPropertyTag
    {
        /// <summary>
        /// Aspose.Email defines a large set of property tags; this stub declares only these two
        /// content-ID tags.
        /// </summary>
        public const long PR_ATTACH_CONTENT_ID = 0x3712001E;
        public const long PR_ATTACH_CONTENT_ID_W = 0x3712001F;
    }

    public class MapiProperty
    {
        private readonly object value;

        internal MapiProperty(object value)
        {
            this.value = value;
        }

        public string GetString()
        {
            return value as string ?? Convert.ToString(value);
        }
    }

    public class MapiPropertyCollection : Dictionary<long, MapiProperty>
    {
    }

    /// <summary>An item that a MapiMessage holds: the message itself or a contact.</summary>
    public interface IMapiMessageItem
    {
    }

    /// <summary>
    /// The MAPI view of an item: a mail message (made from a MailMessage and turned back into one)
    /// or a contact (class "IPM.Contact", whose item is a MapiContact).
    /// </summary>
    public class MapiMessage : IMapiMessageItem
    {
        private readonly MailMessage mail;
        private readonly MapiContact contact;

        private MapiMessage(MailMessage mail, MapiContact contact)
        {
            this.mail = mail;
            this.contact = contact;
            MessageClass = contact == null ? "IPM.Note" : "IPM.Contact";
            Attachments = new MapiAttachmentCollection();
            foreach (var attachment in mail.Attachments)
                Attachments.Add(new MapiAttachment(attachment));
            foreach (var resource in mail.LinkedResources)
                Attachments.Add(new MapiAttachment(resource));
        }

        public static MapiMessage FromMailMessage(MailMessage message)
        {
            return new MapiMessage(message.Clone(), null);
        }

        internal static MapiMessage FromContact(MapiContact contact)
        {
            var mail = new MailMessage();
            mail.Subject = contact.NameInfo.DisplayName ?? string.Empty;
            mail.Body = contact.PersonalInfo.Notes ?? string.Empty;
            mail.Date = DateTime.MinValue;
            return new MapiMessage(mail, contact);
        }

        /// <summary>
        /// In this stub the options argument is ignored and the result is always a plain copy of
        /// the wrapped MailMessage; Aspose.Email applies the conversion options it is given.
        /// </summary>
        public MailMessage ToMailMessage(MailConversionOptions options)
        {
            return mail.Clone();
        }

        /// <summary>The contact for a contact item, else this message.</summary>
        public IMapiMessageItem ToMapiMessageItem()
        {
            return (IMapiMessageItem)contact ?? this;
        }

        /// <summary>"IPM.Note" for a mail message, "IPM.Contact" for a contact.</summary>
        public string MessageClass { get; private set; }

        public string Subject
        {
            get { return mail.Subject; }
        }

        /// <summary>The plain-text body; for an HTML-only message, the text of the HTML.</summary>
        public string Body
        {
            get { return mail.Body.Length > 0 || mail.HtmlBody.Length == 0 ? mail.Body : HtmlText(mail.HtmlBody); }
        }

        public string BodyHtml
        {
            get { return mail.HtmlBody; }
        }

        public BodyContentType BodyType
        {
            get { return mail.HtmlBody.Length > 0 ? BodyContentType.Html : BodyContentType.PlainText; }
        }

        public DateTime DeliveryTime
        {
            get { return mail.Date; }
        }

        /// <summary>Every attached part, the inline ones included.</summary>
        public MapiAttachmentCollection Attachments { get; private set; }

        internal MailMessage Mail
        {
            get { return mail; }
        }

        internal MapiContact Contact
        {
            get { return contact; }
        }

        private static string HtmlText(string html)
        {
            var text = new StringBuilder();
            var tokenizer = new HtmlTokenizer(new StringReader(html));
            bool skip = false;
            HtmlToken token;
            while (tokenizer.ReadNextToken(out token))
            {
                if (token is HtmlTagToken tag)
                {
                    if (tag.Id == HtmlTagId.Script || tag.Id == HtmlTagId.Style || tag.Id == HtmlTagId.Head)
                        skip = !tag.IsEndTag && !tag.IsEmptyElement;
                    else if (tag.Id == HtmlTagId.Br || (tag.IsEndTag && (tag.Id == HtmlTagId.P || tag.Id == HtmlTagId.Div || tag.Id == HtmlTagId.TR || tag.Id == HtmlTagId.LI)))
                        text.Append("\r\n");
                }
                else if (token is HtmlDataToken data && !skip)
                {
                    text.Append(data.Data);
                }
            }
            return text.ToString();
        }
    }

    public class MapiAttachment
    {
        private readonly Attachment attachment;

        internal MapiAttachment(Attachment attachment)
        {
            this.attachment = attachment;
            // Here Properties holds at most the content ID, and only under the Unicode tag
            // PR_ATTACH_CONTENT_ID_W, never under PR_ATTACH_CONTENT_ID; an Aspose.Email
            // MapiAttachment exposes the attachment's full MAPI property set.
            Properties = new MapiPropertyCollection();
            if (!string.IsNullOrEmpty(attachment.ContentId))
                Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID_W] = new MapiProperty(attachment.ContentId);
        }

        public string DisplayName
        {
            get { return attachment.Name; }
        }

        public string LongFileName
        {
            get { return attachment.Name; }
        }

        public string FileName
        {
            get { return attachment.Name; }
        }

        /// <summary>The file name's extension with its dot, or null when it has none.</summary>
        public string Extension
        {
            get
            {
                string extension = Path.GetExtension(attachment.Name ?? string.Empty);
                return extension.Length > 0 ? extension : null;
            }
        }

        public string MimeTag
        {
            get { return attachment.ContentType.MediaType; }
        }

        public MapiPropertyCollection Properties { get; private set; }

        public void Save(string path)
        {
            attachment.Save(path);
        }
    }

    public class MapiAttachmentCollection : List<MapiAttachment>
    {
    }

    public enum MapiContactGender
    {
        Unspecified,
        Female,
        Male
    }

    public class MapiContactNamePropertySet
    {
        public string DisplayName { get; set; }
        public string DisplayNamePrefix { get; set; }
        public string GivenName { get; set; }
        public string MiddleName { get; set; }
        public string Surname { get; set; }
        public string Generation { get; set; }
        public string Nickname { get; set; }
    }

    public class MapiContactElectronicAddress
    {
        public string EmailAddress { get; set; }
        public string FaxNumber { get; set; }
    }

    public class MapiContactElectronicAddressPropertySet
    {
        public MapiContactElectronicAddressPropertySet()
        {
            Email1 = new MapiContactElectronicAddress();
            Email2 = new MapiContactElectronicAddress();
            Email3 = new MapiContactElectronicAddress();
            BusinessFax = new MapiContactElectronicAddress();
            HomeFax = new MapiContactElectronicAddress();
        }

        public MapiContactElectronicAddress Email1 { get; set; }
        public MapiContactElectronicAddress Email2 { get; set; }
        public MapiContactElectronicAddress Email3 { get; set; }
        public MapiContactElectronicAddress BusinessFax { get; set; }
        public MapiContactElectronicAddress HomeFax { get; set; }

        /// <summary>The first of Email1, Email2, Email3 that holds an address.</summary>
        public MapiContactElectronicAddress DefaultEmailAddress
        {
            get
            {
                foreach (var address in new[] { Email1, Email2, Email3 })
                {
                    if (address != null && !string.IsNullOrEmpty(address.EmailAddress))
                        return address;
                }
                return Email1;
            }
        }
    }

    public class MapiContactTelephonePropertySet
    {
        public string BusinessTelephoneNumber { get; set; }
        public string HomeTelephoneNumber { get; set; }
        public string MobileTelephoneNumber { get; set; }
        public string OtherTelephoneNumber { get; set; }
        public string PagerTelephoneNumber { get; set; }
    }

    public class MapiContactProfessionalPropertySet
    {
        public string Title { get; set; }
        public string CompanyName { get; set; }
        public string DepartmentName { get; set; }
    }

    public class MapiContactPhysicalAddress
    {
        /// <summary>The whole postal address as one text.</summary>
        public string Address { get; set; }
        public string Street { get; set; }
        public string City { get; set; }
        public string StateOrProvince { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
    }

    public class MapiContactPhysicalAddressPropertySet
    {
        public MapiContactPhysicalAddressPropertySet()
        {
            HomeAddress = new MapiContactPhysicalAddress();
            WorkAddress = new MapiContactPhysicalAddress();
        }

        public MapiContactPhysicalAddress HomeAddress { get; set; }
        public MapiContactPhysicalAddress WorkAddress { get; set; }
    }

    public class MapiContactPersonalInfoPropertySet
    {
        public string Notes { get; set; }
        public MapiContactGender Gender { get; set; }
    }

    /// <summary>A contact item: names, e-mail addresses, phones, addresses, company and notes.</summary>
    public class MapiContact : IMapiMessageItem
    {
        public MapiContact()
        {
            NameInfo = new MapiContactNamePropertySet();
            ElectronicAddresses = new MapiContactElectronicAddressPropertySet();
            Telephones = new MapiContactTelephonePropertySet();
            ProfessionalInfo = new MapiContactProfessionalPropertySet();
            PhysicalAddresses = new MapiContactPhysicalAddressPropertySet();
            PersonalInfo = new MapiContactPersonalInfoPropertySet();
            Body = string.Empty;
            BodyHtml = string.Empty;
        }

        public MapiContactNamePropertySet NameInfo { get; set; }
        public MapiContactElectronicAddressPropertySet ElectronicAddresses { get; set; }
        public MapiContactTelephonePropertySet Telephones { get; set; }
        public MapiContactProfessionalPropertySet ProfessionalInfo { get; set; }
        public MapiContactPhysicalAddressPropertySet PhysicalAddresses { get; set; }
        public MapiContactPersonalInfoPropertySet PersonalInfo { get; set; }
        public string Body { get; set; }
        public string BodyHtml { get; set; }

        public BodyContentType BodyType
        {
            get { return string.IsNullOrEmpty(BodyHtml) ? BodyContentType.PlainText : BodyContentType.Html; }
        }
    }

    /// <summary>vCard 3.0 text of a contact, written and read back by the PST stand-in.</summary>
    internal static class VCard
    {
        public static string Write(MapiContact contact)
        {
            var text = new StringBuilder("BEGIN:VCARD\r\nVERSION:3.0\r\n");
            var name = contact.NameInfo;
            Line(text, "N", Join(name.Surname, name.GivenName, name.MiddleName, name.DisplayNamePrefix, name.Generation), true);
            string fullName = name.DisplayName;
            if (string.IsNullOrEmpty(fullName))
                fullName = string.Join(" ", new[] { name.GivenName, name.MiddleName, name.Surname }.Where(n => !string.IsNullOrEmpty(n)));
            text.Append("FN:").Append(Escape(fullName ?? string.Empty)).Append("\r\n");
            Line(text, "NICKNAME", Escape(name.Nickname), false);
            var work = contact.ProfessionalInfo;
            Line(text, "ORG", Join(work.CompanyName, work.DepartmentName), true);
            Line(text, "TITLE", Escape(work.Title), false);
            var addresses = contact.ElectronicAddresses;
            foreach (var email in new[] { addresses.Email1, addresses.Email2, addresses.Email3 })
                Line(text, "EMAIL;TYPE=INTERNET", Escape(email?.EmailAddress), false);
            var phones = contact.Telephones;
            Line(text, "TEL;TYPE=WORK,VOICE", Escape(phones.BusinessTelephoneNumber), false);
            Line(text, "TEL;TYPE=HOME,VOICE", Escape(phones.HomeTelephoneNumber), false);
            Line(text, "TEL;TYPE=CELL", Escape(phones.MobileTelephoneNumber), false);
            Line(text, "TEL;TYPE=PAGER", Escape(phones.PagerTelephoneNumber), false);
            Line(text, "TEL;TYPE=VOICE", Escape(phones.OtherTelephoneNumber), false);
            Line(text, "TEL;TYPE=WORK,FAX", Escape(addresses.BusinessFax?.FaxNumber), false);
            Line(text, "TEL;TYPE=HOME,FAX", Escape(addresses.HomeFax?.FaxNumber), false);
            foreach (var pair in new[] { Tuple.Create("WORK", contact.PhysicalAddresses.WorkAddress), Tuple.Create("HOME", contact.PhysicalAddresses.HomeAddress) })
            {
                var a = pair.Item2;
                if (a == null)
                    continue;
                Line(text, "ADR;TYPE=" + pair.Item1, Join(null, null, a.Street, a.City, a.StateOrProvince, a.PostalCode, a.Country), true);
                Line(text, "LABEL;TYPE=" + pair.Item1, Escape(a.Address), false);
            }
            string notes = string.IsNullOrEmpty(contact.PersonalInfo.Notes) ? contact.Body : contact.PersonalInfo.Notes;
            Line(text, "NOTE", Escape(notes), false);
            if (contact.PersonalInfo.Gender != MapiContactGender.Unspecified)
                Line(text, "X-GENDER", contact.PersonalInfo.Gender.ToString(), false);
            text.Append("END:VCARD\r\n");
            return text.ToString();
        }

        public static MapiContact Read(string vcard)
        {
            var contact = new MapiContact();
            var emails = new List<string>();
            string unfolded = vcard.Replace("\r\n ", string.Empty).Replace("\r\n\t", string.Empty).Replace("\n ", string.Empty).Replace("\n\t", string.Empty);
            foreach (string raw in unfolded.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                int colon = line.IndexOf(':');
                if (colon <= 0)
                    continue;
                string[] head = line.Substring(0, colon).Split(';');
                string property = head[0].ToUpperInvariant();
                int dot = property.IndexOf('.');
                if (dot != -1)
                    property = property.Substring(dot + 1);
                var types = new HashSet<string>(head.Skip(1).SelectMany(p => (p.StartsWith("TYPE=", StringComparison.OrdinalIgnoreCase) ? p.Substring(5) : p).Split(','))
                    .Select(t => t.ToUpperInvariant()));
                string value = line.Substring(colon + 1);
                string[] parts = SplitStructured(value);
                switch (property)
                {
                    case "N":
                        contact.NameInfo.Surname = Part(parts, 0);
                        contact.NameInfo.GivenName = Part(parts, 1);
                        contact.NameInfo.MiddleName = Part(parts, 2);
                        contact.NameInfo.DisplayNamePrefix = Part(parts, 3);
                        contact.NameInfo.Generation = Part(parts, 4);
                        break;
                    case "FN":
                        contact.NameInfo.DisplayName = Unescape(value);
                        break;
                    case "NICKNAME":
                        contact.NameInfo.Nickname = Unescape(value);
                        break;
                    case "ORG":
                        contact.ProfessionalInfo.CompanyName = Part(parts, 0);
                        contact.ProfessionalInfo.DepartmentName = Part(parts, 1);
                        break;
                    case "TITLE":
                        contact.ProfessionalInfo.Title = Unescape(value);
                        break;
                    case "EMAIL":
                        emails.Add(Unescape(value));
                        break;
                    case "TEL":
                        string number = Unescape(value);
                        if (types.Contains("FAX"))
                        {
                            if (types.Contains("HOME"))
                                contact.ElectronicAddresses.HomeFax.FaxNumber = number;
                            else
                                contact.ElectronicAddresses.BusinessFax.FaxNumber = number;
                        }
                        else if (types.Contains("CELL"))
                            contact.Telephones.MobileTelephoneNumber = number;
                        else if (types.Contains("PAGER"))
                            contact.Telephones.PagerTelephoneNumber = number;
                        else if (types.Contains("WORK"))
                            contact.Telephones.BusinessTelephoneNumber = number;
                        else if (types.Contains("HOME"))
                            contact.Telephones.HomeTelephoneNumber = number;
                        else
                            contact.Telephones.OtherTelephoneNumber = number;
                        break;
                    case "ADR":
                        var address = types.Contains("HOME") ? contact.PhysicalAddresses.HomeAddress : contact.PhysicalAddresses.WorkAddress;
                        address.Street = Part(parts, 2);
                        address.City = Part(parts, 3);
                        address.StateOrProvince = Part(parts, 4);
                        address.PostalCode = Part(parts, 5);
                        address.Country = Part(parts, 6);
                        break;
                    case "LABEL":
                        (types.Contains("HOME") ? contact.PhysicalAddresses.HomeAddress : contact.PhysicalAddresses.WorkAddress).Address = Unescape(value);
                        break;
                    case "NOTE":
                        contact.PersonalInfo.Notes = Unescape(value);
                        contact.Body = contact.PersonalInfo.Notes;
                        break;
                    case "X-GENDER":
                        MapiContactGender gender;
                        if (Enum.TryParse(value, true, out gender))
                            contact.PersonalInfo.Gender = gender;
                        break;
                }
            }
            var slots = new[] { contact.ElectronicAddresses.Email1, contact.ElectronicAddresses.Email2, contact.ElectronicAddresses.Email3 };
            for (int i = 0; i < slots.Length && i < emails.Count; i++)
                slots[i].EmailAddress = emails[i];
            return contact;
        }

        private static void Line(StringBuilder text, string property, string value, bool structured)
        {
            if (string.IsNullOrEmpty(value) || (structured && value.Trim(';').Length == 0))
                return;
            text.Append(property).Append(':').Append(value).Append("\r\n");
        }

        private static string Join(params string[] values)
        {
            return string.Join(";", values.Select(Escape));
        }

        private static string Escape(string value)
        {
            if (value == null)
                return null;
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        private static string Unescape(string value)
        {
            var text = new StringBuilder();
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\' && i + 1 < value.Length)
                {
                    char next = value[++i];
                    text.Append(next == 'n' || next == 'N' ? "\r\n" : next.ToString());
                }
                else
                    text.Append(value[i]);
            }
            return text.ToString();
        }

        // Splits at the semicolons that are not escaped; the parts stay escaped.
        private static string[] SplitStructured(string value)
        {
            var parts = new List<string>();
            int start = 0;
            for (int i = 0; i < value.Length; i++)
            {
                if (value[i] == '\\')
                    i++;
                else if (value[i] == ';')
                {
                    parts.Add(value.Substring(start, i - start));
                    start = i + 1;
                }
            }
            parts.Add(value.Substring(start));
            return parts.ToArray();
        }

        private static string Part(string[] parts, int index)
        {
            return index < parts.Length && parts[index].Length > 0 ? Unescape(parts[index]) : null;
        }
    }
}
