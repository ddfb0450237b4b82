/*
 * Builds an HTML page for one e-mail by copying a template file and then filling it through a
 * series of string edits on one shared content string. The method reads both a MailMessage and a
 * MapiMessage. Attachments are saved into a Convertor_Attchments folder under the output folder
 * and listed as link markup. Then the body, CC, From, To, subject and three time fields are each
 * spliced in by finding marker strings from ResourceStrings and replacing or inserting text around
 * them. Each splice sits in its own try block, so a missing marker skips only that part, and the
 * result is written back over the copied file.
 */
using System;
using System.IO;
using System.Windows.Forms;

using Aspose.Email;
using Aspose.Email.Mapi;

using ResourceStore;

namespace WelneLix
{
	public partial class MainWindow : Form
	{
		/// <summary>
		/// Requires strInstallationPath to hold the folder of Convertor.html, and outputFolder to
		/// lie under the path typed in destinationTextBox, because attachment links are cut from
		/// that text's length. Errors while copying, reading or writing the template reach the
		/// caller. Errors inside each filling step are swallowed.
		/// </summary>
		private void ConvertMessageToHtml(MailMessage mailMessage, MapiMessage mapiMessage, string htmlFilePath, string outputFolder)
		{
			try
			{
				string templatePath = strInstallationPath + "\\Convertor.html";
				// Overwrite is true, so an existing file at htmlFilePath is replaced by a fresh
				// template copy before filling.
				System.IO.File.Copy(templatePath, htmlFilePath, true);
				// read file into a byte array
				byte[] fileBytes = System.IO.File.ReadAllBytes(htmlFilePath);
				// convert to string
				string content = System.Text.Encoding.UTF8.GetString(fileBytes);
				try
				{
					string attachmentsHtml = string.Empty;
					string attachmentsFolder = outputFolder + "\\Convertor_Attchments";
					// if there are any attchments then perform the following step.
					if (mailMessage.Attachments.Count > 0 || mapiMessage.Attachments.Count > 0)
					{
						// create a new directory saving the attchments then link it in the html.
						if (!Directory.Exists(attachmentsFolder))
						{
							Directory.CreateDirectory(attachmentsFolder);
						}
						try
						{
							// The div opened here is closed after both attachment loops under the
							// same count condition. The wrapper therefore appears whenever either
							// message has attachments, even if no link gets built. If the lookup
							// throws, attachmentsHtml stays empty.
							attachmentsHtml = "<div> " + ResourceStrings.GetString(27492);
						}
						catch {}
					}
					// iterate through the attchments of the message.
					for (int index = 0; index < mapiMessage.Attachments.Count; index++)
					{
						// Only MAPI attachments whose display name occurs as text in the HTML body
						// are saved and linked by this loop; the others are skipped here.
						MapiAttachment mapiAttachment = mapiMessage.Attachments[index];
						// only the attchments that are referenced by the html body are handled here.
						if (mapiMessage.BodyHtml != null && mapiAttachment.DisplayName != null && mapiMessage.BodyHtml.Contains(mapiAttachment.DisplayName))
						{
							try
							{
								string contentId = string.Empty;
								#region Retriving inline attachment information
								try
								{
									if (mapiAttachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID) || mapiAttachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID_W))
									{
										// PR_ATTACH_CONTENT_ID is preferred over
										// PR_ATTACH_CONTENT_ID_W when both exist. contentId stays
										// empty when neither exists or reading fails, and then the
										// link gets no content id entry.
										contentId = mapiAttachment.Properties.ContainsKey(MapiPropertyTag.PR_ATTACH_CONTENT_ID) ? mapiAttachment.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID].GetString() : mapiAttachment.Properties[MapiPropertyTag.PR_ATTACH_CONTENT_ID_W].GetString();
									}
								}
								catch {}
								// The name falls back from LongFileName to DisplayName to
								// FileName. If all are null it stays empty, the path becomes the
								// folder plus a separator, and IsPathInsideFolder rejects it
								// because it is not longer than the folder.
								string attachmentFileName = string.Empty;
								if (mapiAttachment.LongFileName != null)
									attachmentFileName = mapiAttachment.LongFileName;
								else if (mapiAttachment.DisplayName != null)
									attachmentFileName = mapiAttachment.DisplayName;
								else if (mapiAttachment.FileName != null)
									attachmentFileName = mapiAttachment.FileName;
								// path to save the attchment.
								string attachmentPath = attachmentsFolder + "\\" + attachmentFileName;
								// Names that resolve outside the attachments folder, such as
								// ..\x.txt, are skipped before anything is written.
								if (!IsPathInsideFolder(attachmentPath, attachmentsFolder))
									continue;
								// save the attchment.
								mapiAttachment.Save(attachmentPath);
								#endregion
								// check whether the attchment has been saved or not 
								if (System.IO.File.Exists(attachmentPath))
								{
									#region create the html link for the attchment
									// length of the attchment
									long attachmentLength = new FileInfo(attachmentPath).Length;
									// Each link is assembled from resource fragments in a fixed
									// order: extension, size, optional content id, MIME tag, file
									// name, then relative path. The same fragment wraps every
									// value, and another follows it.
									string link = ResourceStrings.GetString(29932) + ResourceStrings.GetString(22471);
									// extension of the attchment.
									string extension = string.Empty;
									if (mapiAttachment.Extension != null)
									{
										extension = mapiAttachment.Extension;
									}
									else
									{
										// Without an Extension property, the text after the last
										// dot is used, so report.final.pdf gives pdf. A name with
										// no dot gives an empty extension.
										int separatorIndex = attachmentFileName.LastIndexOf(".");
										if (separatorIndex != -1)
										{
											extension = attachmentFileName.Substring(separatorIndex + 1);
										}
									}
									link += ResourceStrings.GetString(30011) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(extension) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
									string lengthFormat = ResourceStrings.GetString(30072);
									// The size in bytes is formatted with a format string taken
									// from the resource table.
									string lengthText = attachmentLength.ToString(lengthFormat);
									link += ResourceStrings.GetString(30077) + ResourceStrings.GetString(27159) + lengthText + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
									if (contentId.Length > 0)
									{
										link += ResourceStrings.GetString(30136) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(contentId) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
									}
									link += ResourceStrings.GetString(30183) + ResourceStrings.GetString(27159) + mapiAttachment.MimeTag.ToString() + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
									link += ResourceStrings.GetString(30234) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(attachmentFileName) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
									#endregion
									// add the attchment html link to the attachments section.
									string relativePath = string.Empty;
									// Cuts the destination text plus one separator off the front.
									// For example, destination C:\Out and path
									// C:\Out\M\Convertor_Attchments\a.pdf leave
									// M\Convertor_Attchments\a.pdf, which then gets forward
									// slashes for the link.
									relativePath = attachmentPath.Remove(0, destinationTextBox.Text.Length + 1);
									relativePath = relativePath.Replace("\\", "/");
									link += ResourceStrings.GetString(30271) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(relativePath) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(30306);
									attachmentsHtml += link;
								}
							}
							catch {}
						}
					}
					// save the normal attachments to the folder.
					foreach (Attachment attachment in mailMessage.Attachments)
					{
						try
						{
							// Every MailMessage attachment is saved under its Name, with no check
							// against the HTML body. A name equal to one saved by the MAPI loop
							// targets the same path.
							string attachmentPath = attachmentsFolder + "\\" + attachment.Name;
							if (!IsPathInsideFolder(attachmentPath, attachmentsFolder))
								continue;
							attachment.Save(attachmentPath);
							if (System.IO.File.Exists(attachmentPath))
							{
								// calculate the length of the attchment.
								long attachmentLength = new FileInfo(attachmentPath).Length;
								string link = ResourceStrings.GetString(29932) + ResourceStrings.GetString(22471);
								// get the extention of the attchment from its name.
								string extension = string.Empty;
								// Same extension rule as the MAPI loop: the text after the last
								// dot, or empty when there is no dot.
								int separatorIndex = attachment.Name.LastIndexOf(".");
								if (separatorIndex != -1)
								{
									extension = attachment.Name.Substring(separatorIndex + 1);
								}
								// start constructing the html link attchment.
								link += ResourceStrings.GetString(30011) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(extension) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
								string lengthFormat = ResourceStrings.GetString(30072);
								string lengthText = attachmentLength.ToString(lengthFormat);
								link += ResourceStrings.GetString(30077) + ResourceStrings.GetString(27159) + lengthText + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
								// The type comes from the media type of ContentType rather than a
								// MIME tag, and these links never carry a content id.
								link += ResourceStrings.GetString(30183) + ResourceStrings.GetString(27159) + attachment.ContentType.MediaType.ToString() + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
								link += ResourceStrings.GetString(30234) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(attachment.Name) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
								// add the attchment html link to the attachments section.
								string relativePath = string.Empty;
								// Same prefix cut as the MAPI loop. It relies on the path starting
								// with the destination text and a separator.
								relativePath = attachmentPath.Remove(0, destinationTextBox.Text.Length + 1);
								relativePath = relativePath.Replace("\\", "/");
								link += ResourceStrings.GetString(30271) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(relativePath) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(30306);
								attachmentsHtml += link;
							}
						}
						catch {}
					}
					if (mailMessage.Attachments.Count > 0 || mapiMessage.Attachments.Count > 0)
					{
						attachmentsHtml += "</Div> ";
						// insert the Attachments html code at the placeholder of the template.
						string placeholder = ResourceStrings.GetString(30349);
						int placeholderIndex = content.IndexOf(placeholder, 0);
						// Inserting at the marker's index places the attachment block just before
						// the marker and leaves the marker in place. If the marker is missing,
						// IndexOf gives -1, Insert throws, and the catch drops the block.
						content = content.Insert(placeholderIndex, attachmentsHtml);
					}
				}
				catch {}
				#region Body Part
				// Update Body Content.
				try
				{
					string startTag = string.Empty;
					string endTag = string.Empty;
					// HTML bodies and other bodies use different marker pairs. The non-HTML start
					// marker is the one the attachment block was inserted in front of, so that
					// block ends up just above a plain-text body.
					if (mapiMessage.BodyType == BodyContentType.Html)
					{
						startTag = ResourceStrings.GetString(30388);
						endTag = ResourceStrings.GetString(30435);
					}
					else
					{
						startTag = ResourceStrings.GetString(30349);
						endTag = ResourceStrings.GetString(30486);
					}
					// The span from the start marker through the end marker is removed and rebuilt
					// at the same position, which keeps both markers in the output. If the start
					// marker is absent, IndexOf with -1 as the start index throws, and this part
					// of the template is left as it was.
					int start = content.IndexOf(startTag, 0);
					int end = content.IndexOf(endTag, start);
					end = end + endTag.Length;
					content = content.Remove(start, end - start);
					string section = string.Empty;
					string body = string.Empty;
					if (mapiMessage.BodyType == BodyContentType.Html)
						body = mapiMessage.BodyHtml;
					else
						body = mapiMessage.Body;
					// Two resource-defined substitutions are applied to the body before embedding.
					// The body itself is not HTML-encoded.
					body = body.Replace(ResourceStrings.GetString(27471), ResourceStrings.GetString(27474));
					body = body.Replace(ResourceStrings.GetString(27318), ResourceStrings.GetString(27483));
					section = startTag + ResourceStrings.GetString(27492) + body + endTag;
					content = content.Insert(start, section);
				}
				catch {}
				#endregion
				#region CC list
				try
				{
					string section = string.Empty;
					// The CC opening and closing fragments are added only when there is at least
					// one CC address, so an empty CC list inserts nothing.
					if (mailMessage.CC.Count > 0)
					{
						section = ResourceStrings.GetString(30529);
					}
					for (int index = 0; index < mailMessage.CC.Count; index++)
					{
						string name = mailMessage.CC[index].User;
						string address = mailMessage.CC[index].Address;
						section += ResourceStrings.GetString(30626);
						// Address and User are both HTML-encoded, so characters such as < or & in
						// a name cannot break the markup.
						section += ResourceStrings.GetString(29089) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(address) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
						section += ResourceStrings.GetString(30697) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(name) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
						section += ResourceStrings.GetString(30752);
					}
					if (mailMessage.CC.Count > 0)
						section += ResourceStrings.GetString(30845);
					if ((mailMessage.CC.Count > 0) && (section.Length > 0))
					{
						string placeholder = ResourceStrings.GetString(30902);
						// CC markup is inserted just before the To step's start marker. This step
						// must run before the To step, which removes the span beginning at that
						// marker and rebuilds it from a separate opening fragment.
						int placeholderIndex = content.IndexOf(placeholder, 0);
						content = content.Insert(placeholderIndex, section);
					}
				}
				catch {}
				#endregion
				#region From Part
				try
				{
					// Search for the From part in the html template.
					string startTag = ResourceStrings.GetString(30955);
					string endTag = ResourceStrings.GetString(31012);
					int start = content.IndexOf(startTag, 0);
					int end = content.IndexOf(endTag, start);
					end = end + endTag.Length;
					// Unlike the subject and time steps, the From and To steps replace the start
					// marker with their own opening fragment and keep only the end marker.
					content = content.Remove(start, end - start);
					// Fill the from tag (template) with the detail of the email.
					string section = ResourceStrings.GetString(31073);
					// One entry is appended per From address, built from the same fragments as the
					// CC entries.
					for (int index = 0; index < mailMessage.From.Count; index++)
					{
						string name = mailMessage.From[index].User;
						string address = mailMessage.From[index].Address;
						section += ResourceStrings.GetString(30626);
						section += ResourceStrings.GetString(29089) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(address) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
						section += ResourceStrings.GetString(30697) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(name) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
						section += ResourceStrings.GetString(30752);
					}
					section += endTag;
					content = content.Insert(start, section);
				}
				catch {}
				#endregion
				#region To Part
				try
				{
					string startTag = ResourceStrings.GetString(30902);
					string endTag = ResourceStrings.GetString(31174);
					int start = content.IndexOf(startTag, 0);
					int end = content.IndexOf(endTag, start);
					end = end + endTag.Length;
					// The To span is rebuilt the same way as the From span, with one entry per To
					// address.
					content = content.Remove(start, end - start);
					// fill the To tag (template) with the detail of the email.
					string section = ResourceStrings.GetString(31231);
					for (int index = 0; index < mailMessage.To.Count; index++)
					{
						string name = mailMessage.To[index].User;
						string address = mailMessage.To[index].Address;
						section += ResourceStrings.GetString(30626);
						section += ResourceStrings.GetString(29089) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(address) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
						section += ResourceStrings.GetString(30697) + ResourceStrings.GetString(27159) + System.Net.WebUtility.HtmlEncode(name) + ResourceStrings.GetString(27159) + ResourceStrings.GetString(22471);
						section += ResourceStrings.GetString(30752);
					}
					section += endTag;
					content = content.Insert(start, section);
				}
				catch {}
				#endregion
				#region Subject Part
				try
				{
					string startTag = ResourceStrings.GetString(31328);
					string endTag = ResourceStrings.GetString(31373);
					int start = content.IndexOf(startTag, 0);
					int end = content.IndexOf(endTag, start);
					end = end + endTag.Length;
					content = content.Remove(start, end - start);
					// fill the subject template with the detail of the email.
					string section = string.Empty;
					// The subject is HTML-encoded and placed after a resource prefix, replacing
					// whatever text sat between the markers.
					section = startTag + ResourceStrings.GetString(27492) + System.Net.WebUtility.HtmlEncode(mapiMessage.Subject) + endTag;
					content = content.Insert(start, section);
				}
				catch {}
				#endregion
				#region Time Parts
				// fill the date placeholders of the template with the delivery time of the email.
				try
				{
					string startTag = ResourceStrings.GetString(31422);
					string endTag = ResourceStrings.GetString(31467);
					int start = content.IndexOf(startTag, 0);
					int end = content.IndexOf(endTag, start);
					end = end + endTag.Length;
					content = content.Remove(start, end - start);
					// The delivery time is joined from Year, Month, Day, Hour, Minute and Second
					// with resource separators and no zero padding, so minute 5 is written as 5
					// rather than 05.
					string time = mapiMessage.DeliveryTime.Year.ToString() + ResourceStrings.GetString(22468) + mapiMessage.DeliveryTime.Month.ToString() + ResourceStrings.GetString(22468) + mapiMessage.DeliveryTime.Day.ToString() + ResourceStrings.GetString(31516) + mapiMessage.DeliveryTime.Hour.ToString() + ResourceStrings.GetString(31519) + mapiMessage.DeliveryTime.Minute.ToString() + ResourceStrings.GetString(31519) + mapiMessage.DeliveryTime.Second.ToString();
					string section = string.Empty;
					section = startTag + ResourceStrings.GetString(27492) + time + endTag;
					content = content.Insert(start, section);
				}
				catch {}
				try
				{
					// The same time text goes into a second marker pair. Each search starts from
					// the beginning of content, so each pair must be distinct for every slot to be
					// filled.
					string startTag = ResourceStrings.GetString(31522);
					string endTag = ResourceStrings.GetString(31577);
					int start = content.IndexOf(startTag, 0);
					int end = content.IndexOf(endTag, start);
					end = end + endTag.Length;
					content = content.Remove(start, end - start);
					string time = mapiMessage.DeliveryTime.Year.ToString() + ResourceStrings.GetString(22468) + mapiMessage.DeliveryTime.Month.ToString() + ResourceStrings.GetString(22468) + mapiMessage.DeliveryTime.Day.ToString() + ResourceStrings.GetString(31516) + mapiMessage.DeliveryTime.Hour.ToString() + ResourceStrings.GetString(31519) + mapiMessage.DeliveryTime.Minute.ToString() + ResourceStrings.GetString(31519) + mapiMessage.DeliveryTime.Second.ToString();
					string section = string.Empty;
					section = startTag + ResourceStrings.GetString(27492) + time + endTag;
					content = content.Insert(start, section);
				}
				catch {}
				try
				{
					// A third marker pair receives the same time text.
					string startTag = ResourceStrings.GetString(31636);
					string endTag = ResourceStrings.GetString(31683);
					int start = content.IndexOf(startTag, 0);
					int end = content.IndexOf(endTag, start);
					end = end + endTag.Length;
					content = content.Remove(start, end - start);
					string time = mapiMessage.DeliveryTime.Year.ToString() + ResourceStrings.GetString(22468) + mapiMessage.DeliveryTime.Month.ToString() + ResourceStrings.GetString(22468) + mapiMessage.DeliveryTime.Day.ToString() + ResourceStrings.GetString(31516) + mapiMessage.DeliveryTime.Hour.ToString() + ResourceStrings.GetString(31519) + mapiMessage.DeliveryTime.Minute.ToString() + ResourceStrings.GetString(31519) + mapiMessage.DeliveryTime.Second.ToString();
					string section = string.Empty;
					section = startTag + ResourceStrings.GetString(27492) + time + endTag;
					content = content.Insert(start, section);
				}
				catch {}
				#endregion
				#region Body HTML Content
				// Only for HTML bodies, a further marker pair gets a fixed resource string between
				// its markers in place of the template's text.
				if (mapiMessage.BodyType == BodyContentType.Html)
				{
					try
					{
						string startTag = ResourceStrings.GetString(31734);
						string endTag = ResourceStrings.GetString(31777);
						int start = content.IndexOf(startTag, 0);
						int end = content.IndexOf(endTag, start);
						end = end + endTag.Length;
						content = content.Remove(start, end - start);
						string section = startTag + ResourceStrings.GetString(31824) + endTag;
						content = content.Insert(start, section);
					}
					catch {}
				}
				#endregion
				#region update the html page with the passed informations
				// The filled text is written as UTF-8 over the copied template, replacing it
				// entirely. This happens only if no earlier step threw out of the outer try.
				System.IO.File.WriteAllBytes(htmlFilePath, System.Text.Encoding.UTF8.GetBytes(content));
				#endregion
			}
			catch { throw; }
		}

		private static bool IsPathInsideFolder(string path, string folder)
		{
			// Trailing separators are trimmed and exactly one is added back, so a folder given
			// with or without a final slash compares the same, and C:\Out\AB\c.txt is not treated
			// as inside C:\Out\A.
			string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
			string fullPath = Path.GetFullPath(path);
			// GetFullPath resolves .. segments before the case-insensitive prefix test. For
			// example, C:\Out\A\..\b.txt becomes C:\Out\b.txt and is rejected for folder C:\Out\A.
			// The path must also be strictly longer than the folder, so the folder itself is
			// rejected.
			return fullPath.Length > fullFolder.Length && fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
		}
	}
}
