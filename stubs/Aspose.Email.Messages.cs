// Stand-in for Aspose.Email's messages (MailMessage, MailAddress, MailAddressCollection, Attachment,
// AttachmentCollection, SaveOptions, MailConversionOptions, License) and PersonalInfo.Contact: over
// MimeKit. A message is read from and written as real MIME (.eml, or MHTML). License accepts no key.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MimeKit;

namespace Aspose.Email
{
    /// <summary>An e-mail message. Loading parses real MIME; saving writes real MIME.</summary>
    public class MailMessage
    {
        // Headers of a loaded message other than the ones this class models, kept for saving.
        private readonly List<Header> otherHeaders = new List<Header>();

        /// <summary>
        /// Builds messages over MimeKit. FromMime maps a parsed MimeMessage onto this class:
        /// subject, addresses, date, the first inline plain-text and HTML parts as bodies, and
        /// every other part as an attachment or an inline linked resource. It also keeps any header
        /// that is not modelled and not a Content- header. ToMime and ToMhtml rebuild MIME with
        /// BodyBuilder from that state. A Date of DateTime.MinValue stands for a missing Date
        /// header in both directions. Attachment holds already decoded bytes, and StandInNames
        /// percent-escapes names used as path segments.
        /// </summary>
        public MailMessage()
        {
            Subject = string.Empty;
            From = new MailAddressCollection();
            To = new MailAddressCollection();
            CC = new MailAddressCollection();
            Date = DateTime.Now;
            Body = string.Empty;
            HtmlBody = string.Empty;
            Attachments = new AttachmentCollection();
            LinkedResources = new List<Attachment>();
        }

        public string Subject { get; set; }

        public MailAddressCollection From { get; private set; }

        public MailAddressCollection To { get; private set; }

        public MailAddressCollection CC { get; private set; }

        public DateTime Date { get; set; }

        /// <summary>The text/plain body ("" when there is none).</summary>
        public string Body { get; set; }

        /// <summary>The text/html body ("" when there is none).</summary>
        public string HtmlBody { get; set; }

        /// <summary>Attachments proper (not the inline parts the HTML body refers to).</summary>
        public AttachmentCollection Attachments { get; private set; }

        /// <summary>Inline parts (images etc.) the HTML body refers to.</summary>
        internal List<Attachment> LinkedResources { get; private set; }

        public static MailMessage Load(Stream stream)
        {
            return FromMime(MimeMessage.Load(stream));
        }

        public void Save(string path)
        {
            using (var stream = File.Create(path))
                Save(stream);
        }

        public void Save(Stream stream)
        {
            ToMime().WriteTo(stream);
        }

        /// <summary>Saves as .eml, or as MHTML (the HTML body with its inline parts, attachments left out).</summary>
        public void Save(string path, SaveOptions options)
        {
            using (var stream = File.Create(path))
                (options != null && options.Mhtml ? ToMhtml() : ToMime()).WriteTo(stream);
        }

        internal static MailMessage FromMime(MimeMessage mime)
        {
            var message = new MailMessage();
            message.Subject = mime.Subject ?? string.Empty;
            AddAddresses(message.From, mime.From);
            AddAddresses(message.To, mime.To);
            AddAddresses(message.CC, mime.Cc);
            message.Date = mime.Headers.Contains(HeaderId.Date) ? mime.Date.LocalDateTime : DateTime.MinValue;

            foreach (var header in mime.Headers)
            {
                if (!IsModelledHeader(header))
                    message.otherHeaders.Add(header.Clone());
            }

            TextPart textPart = null;
            TextPart htmlPart = null;
            int index = 0;
            foreach (var entity in mime.BodyParts)
            {
                index++;
                if (entity is MessagePart messagePart)
                {
                    // An attached message becomes an .eml attachment.
                    using (var data = new MemoryStream())
                    {
                        messagePart.Message.WriteTo(data);
                        string name = messagePart.ContentDisposition?.FileName;
                        if (string.IsNullOrEmpty(name))
                        {
                            string subject = messagePart.Message.Subject;
                            if (string.IsNullOrEmpty(subject))
                                subject = "message" + index;
                            foreach (char c in Path.GetInvalidFileNameChars().Concat(new[] { '/', '\\', ':' }))
                                subject = subject.Replace(c, '_');
                            name = subject + ".eml";
                        }
                        message.Attachments.Add(new Attachment(name, "message/rfc822", null, data.ToArray()));
                    }
                    continue;
                }

                var part = entity as MimePart;
                if (part == null)
                    continue;

                if (!part.IsAttachment && part is TextPart text)
                {
                    if (text.IsPlain && textPart == null)
                    {
                        textPart = text;
                        continue;
                    }
                    if (text.IsHtml && htmlPart == null)
                    {
                        htmlPart = text;
                        continue;
                    }
                }

                var attachment = Attachment.FromPart(part, index);
                bool inline = !part.IsAttachment && (!string.IsNullOrEmpty(part.ContentId) || part.ContentLocation != null
                    || (part.ContentDisposition != null && part.ContentDisposition.Disposition == ContentDisposition.Inline));
                if (inline)
                    message.LinkedResources.Add(attachment);
                else
                    message.Attachments.Add(attachment);
            }

            message.Body = textPart != null ? textPart.Text : string.Empty;
            message.HtmlBody = htmlPart != null ? htmlPart.Text : string.Empty;
            return message;
        }

        internal MimeMessage ToMime()
        {
            var mime = new MimeMessage();
            foreach (var header in otherHeaders)
            {
                if (header.Id == HeaderId.MessageId)
                    mime.Headers[HeaderId.MessageId] = header.Value;
                else
                    mime.Headers.Add(header.Clone());
            }

            SetEnvelope(mime);

            var builder = new BodyBuilder();
            if (!string.IsNullOrEmpty(Body))
                builder.TextBody = Body;
            if (!string.IsNullOrEmpty(HtmlBody))
                builder.HtmlBody = HtmlBody;
            AddParts(builder.LinkedResources, LinkedResources);
            AddParts(builder.Attachments, Attachments);
            mime.Body = builder.ToMessageBody() ?? new TextPart("plain") { Text = string.Empty };
            return mime;
        }

        // An RFC 2557 document: the HTML body (made from the text body when there is none) as the
        // root of a multipart/related with the inline parts.
        private MimeMessage ToMhtml()
        {
            var mime = new MimeMessage();
            SetEnvelope(mime);
            string html = HtmlBody;
            if (string.IsNullOrEmpty(html))
                html = new MimeKit.Text.TextToHtml().Convert(Body ?? string.Empty);
            var builder = new BodyBuilder { HtmlBody = html };
            AddParts(builder.LinkedResources, LinkedResources);
            mime.Body = builder.ToMessageBody();
            return mime;
        }

        private void SetEnvelope(MimeMessage mime)
        {
            mime.Subject = Subject ?? string.Empty;
            foreach (var address in From)
                mime.From.Add(address.ToMailbox());
            foreach (var address in To)
                mime.To.Add(address.ToMailbox());
            foreach (var address in CC)
                mime.Cc.Add(address.ToMailbox());
            if (Date != DateTime.MinValue)
                mime.Date = new DateTimeOffset(Date);
            else
                mime.Headers.Remove(HeaderId.Date);
        }

        private static void AddParts(MimeKit.AttachmentCollection target, IEnumerable<Attachment> parts)
        {
            foreach (var part in parts)
            {
                var entity = target.Add(part.Name, part.Data, ContentType.Parse(part.ContentType.MediaType));
                if (!string.IsNullOrEmpty(part.ContentId))
                    entity.ContentId = part.ContentId;
            }
        }

        internal MailMessage Clone()
        {
            var copy = new MailMessage();
            copy.otherHeaders.AddRange(otherHeaders.Select(h => h.Clone()));
            copy.Subject = Subject;
            copy.From.AddRange(From);
            copy.To.AddRange(To);
            copy.CC.AddRange(CC);
            copy.Date = Date;
            copy.Body = Body;
            copy.HtmlBody = HtmlBody;
            copy.Attachments.AddRange(Attachments);
            copy.LinkedResources.AddRange(LinkedResources);
            return copy;
        }

        private static bool IsModelledHeader(Header header)
        {
            switch (header.Id)
            {
                case HeaderId.Subject:
                case HeaderId.From:
                case HeaderId.To:
                case HeaderId.Cc:
                case HeaderId.Date:
                case HeaderId.MimeVersion:
                    return true;
            }
            return header.Field.StartsWith("Content-", StringComparison.OrdinalIgnoreCase);
        }

        private static void AddAddresses(MailAddressCollection target, InternetAddressList source)
        {
            foreach (var mailbox in source.Mailboxes)
                target.Add(new MailAddress(mailbox.Address, mailbox.Name));
        }
    }

    /// <summary>An e-mail address with an optional display name.</summary>
    public class MailAddress
    {
        public MailAddress(string address)
            : this(address, null)
        {
        }

        public MailAddress(string address, string displayName)
        {
            if (address == null)
                throw new ArgumentNullException(nameof(address));
            Address = address;
            DisplayName = displayName ?? string.Empty;
        }

        public string Address { get; private set; }

        public string DisplayName { get; private set; }

        /// <summary>The part of the address before '@'.</summary>
        public string User
        {
            get
            {
                int at = Address.LastIndexOf('@');
                return at == -1 ? Address : Address.Substring(0, at);
            }
        }

        public override string ToString()
        {
            return ToMailbox().ToString();
        }

        internal MailboxAddress ToMailbox()
        {
            return new MailboxAddress(DisplayName, Address);
        }
    }

    public class MailAddressCollection : List<MailAddress>
    {
        public override string ToString()
        {
            return string.Join(", ", this.Select(a => a.ToString()));
        }
    }

    /// <summary>One attached file: its name, type and bytes.</summary>
    public class Attachment
    {
        internal Attachment(string name, string mediaType, string contentId, byte[] data)
        {
            Name = name;
            System.Net.Mime.ContentType type;
            try
            {
                type = new System.Net.Mime.ContentType(mediaType);
            }
            catch (FormatException)
            {
                type = new System.Net.Mime.ContentType("application/octet-stream");
            }
            type.Name = name;
            ContentType = type;
            ContentId = contentId;
            Data = data;
        }

        public string Name { get; private set; }

        public System.Net.Mime.ContentType ContentType { get; private set; }

        internal string ContentId { get; private set; }

        internal byte[] Data { get; private set; }

        public void Save(string path)
        {
            File.WriteAllBytes(path, Data);
        }

        internal static Attachment FromPart(MimePart part, int index)
        {
            using (var data = new MemoryStream())
            {
                if (part.Content != null)
                    part.Content.DecodeTo(data);
                string name = part.FileName;
                if (string.IsNullOrEmpty(name))
                {
                    string extension;
                    name = "attachment" + index + (MimeTypes.TryGetExtension(part.ContentType.MimeType, out extension) ? extension : ".dat");
                }
                return new Attachment(name, part.ContentType.MimeType, part.ContentId, data.ToArray());
            }
        }
    }

    public class AttachmentCollection : List<Attachment>
    {
    }

    /// <summary>How MailMessage.Save writes a message.</summary>
    public class SaveOptions
    {
        private SaveOptions(bool mhtml)
        {
            Mhtml = mhtml;
        }

        /// <summary>MHTML: the HTML body and the parts it shows, as one MIME document.</summary>
        public static SaveOptions DefaultMhtml
        {
            get { return new SaveOptions(true); }
        }

        internal bool Mhtml { get; private set; }
    }

    /// <summary>Options for MapiMessage.ToMailMessage (none are needed by this stand-in).</summary>
    public class MailConversionOptions
    {
    }

    /// <summary>Licence of the library: no key is accepted.</summary>
    public class License
    {
        /// <summary>
        /// Aspose.Email applies the licence read from the stream; this stub ignores the stream and
        /// throws on every call.
        /// </summary>
        public void SetLicense(Stream stream)
        {
            throw new InvalidOperationException("No licence key is accepted: this is a stand-in for Aspose.Email.");
        }
    }

    /// <summary>Escapes names for use as one path segment of a stand-in store (zip entry or directory).</summary>
    internal static class StandInNames
    {
        public static string Escape(string name)
        {
            var builder = new StringBuilder();
            foreach (char c in name)
            {
                if (c < ' ' || "%/\\:*?\"<>|".IndexOf(c) != -1)
                    builder.Append('%').Append(((int)c).ToString("X2"));
                else
                    builder.Append(c);
            }
            string escaped = builder.ToString();
            // "." and ".." would name the current or parent directory.
            return escaped.Trim('.').Length == 0 ? escaped.Replace(".", "%2E") : escaped;
        }

        public static string Unescape(string segment)
        {
            return Uri.UnescapeDataString(segment);
        }
    }
}

namespace Aspose.Email.PersonalInfo
{
    /// <summary>A directory entry (a mailbox listed by the Exchange stand-in).</summary>
    public class Contact
    {
        public Contact()
        {
            DisplayName = string.Empty;
            EmailAddresses = new List<MailAddress>();
        }

        public string DisplayName { get; set; }

        public List<MailAddress> EmailAddresses { get; private set; }
    }
}
