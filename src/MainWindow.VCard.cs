/*
 * Fills a vCard template, read from the installation's res folder, with the fields of one
 * MapiContact, and writes the text to a new file or appends it to an existing one. Each field uses
 * the same steps: find a start marker, find the end marker after it, remove that span, and insert
 * the marker, the value and the end marker at the same place. Steps that share the ORG, ADR or N
 * line must run in this order, because later steps build their markers from values kept by earlier
 * ones in strCompanyName, strCity, strStateOrProvince and strCountry. Each step has its own empty
 * catch, so a field that throws is skipped and the remaining fields are still written.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Aspose.Email.Mapi;

namespace WelneLix
{
    public partial class MainWindow : Form
    {
        /// <summary>
        /// Returns nothing and reports no failure. Any error reading the template or writing
        /// strpath is swallowed, and ExportId is then not incremented. Because an existing file is
        /// appended to, many contacts can be exported one after another into the same strpath.
        /// </summary>
        private void ExportContact(MapiContact pcontact, string strpath)
        {

            try
            {
                // If the template cannot be read, the outer catch ends the method before anything
                // is written.
                string vCardContactPath = strInstallationPath + "\\res\\vCardContact.vcf";
                byte[] fileData = File.ReadAllBytes(vCardContactPath);
                // Every search below is done on this decoded text. The template must contain each
                // marker exactly, with CRLF line ends, because most end markers include "\r\n".
                string strvcf = Encoding.UTF8.GetString(fileData);
                string strInsert;
                string strStart;
                string strEnd;
                int n1;
                int n2;
                string strBody;
                // These four start empty because later steps concatenate them into their markers
                // even when their own step did not run. Concatenating a null value in C# adds
                // nothing, so a null property also leaves the marker unchanged.
                string strCompanyName = "";
                string strCity = "";
                string strCountry = "";
                string strBusinessFaxNumber;
                string strDepartmentName;
                string strBusinessTelephoneNumberprimary;
                string strStateOrProvince = "";
                string strStreetAddress;
                string strTitle;
                string strEmail;
                string strName;
                string strHomeFaxNumber;
                string strHomeTelephoneNumberPrimary;
                try
                {

                    strStart = "";
                    strEnd = "";
                    if (pcontact.BodyType == BodyContentType.Html)
                    {
                        strBody = pcontact.BodyHtml;
                        // A null BodyHtml throws here, and the outer catch then skips the
                        // plain-text step as well.
                        if (strBody.Length > 0)
                        {
                            // Newlines become spaces so the note stays on one vCard line. The
                            // backslashes are doubled before "\r" is turned into the text "\r", so
                            // the new escape is not doubled too. For example, "x\r\ny" becomes
                            // "x\r y" here and then "x\\r y".
                            strBody = strBody.Replace("\n", " ");
                            strStart = "NOTE:";
                            strEnd = "\r\n";
                            // The template's NOTE line is replaced by one holding the HTML note.
                            // The plain-text step below then finds no "NOTE:" marker.
                            n1 = strvcf.IndexOf(strStart, 0);
                            n2 = strvcf.IndexOf(strEnd, n1);
                            n2 = n2 + strEnd.Length;
                            // Removing from the marker through its line end drops the whole
                            // template line. The insert at the same n1 puts the new line where the
                            // old one stood.
                            strvcf = strvcf.Remove(n1, n2 - n1);
                            strInsert = "";
                            strBody = strBody.Replace("\\", "\\\\");
                            strBody = strBody.Replace("\r", "\\r");
                            strInsert = "NOTE;CHARSET=utf-8:" + strBody + strEnd;
                            strvcf = strvcf.Insert(n1, strInsert);
                        }
                    }
                    // This inner catch covers only the plain-text note. When the HTML step already
                    // replaced "NOTE:", the search here returns -1, the next IndexOf throws, and
                    // the HTML note is kept.
                    try
                    {

                        strBody = pcontact.Body;
                        if (strBody.Length > 0)
                        {
                            // The plain-text Body is escaped in the same order as the HTML body
                            // above, for the same reason.
                            strBody = strBody.Replace("\n", " ");
                            strStart = "NOTE:";
                            strEnd = "\r\n";
                            n1 = strvcf.IndexOf(strStart, 0);
                            n2 = strvcf.IndexOf(strEnd, n1);
                            // Example: if the marker is at 10 and its line end at 15, n2 becomes
                            // 17. Remove(10, 7) then drops the marker line and its line end.
                            n2 = n2 + strEnd.Length;
                            strvcf = strvcf.Remove(n1, n2 - n1);
                            strInsert = "";
                            strBody = strBody.Replace("\\", "\\\\");
                            strBody = strBody.Replace("\r", "\\r");
                            strInsert = "NOTE;CHARSET=utf-8:" + strBody + strEnd;
                            strvcf = strvcf.Insert(n1, strInsert);
                        }
                    }
                    catch { }
                }
                catch { }
                // Each ADR step below finds the whole work-address line by a marker that includes
                // the parts already written. Running them in another order would stop the markers
                // from matching.
                try
                {
                    strCity = pcontact.PhysicalAddresses.WorkAddress.City;
                    if (strCity.Length > 0)
                    {
                        strCity = strCity.Replace("\n", " ");
                        // The city is the fourth part of the address. The parts after it are
                        // still empty at this step, so the rest of the line ends the span.
                        strStart = "ADR;TYPE=WORK:;;;";
                        strEnd = ";;;\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        // Example: for the line "ADR;TYPE=WORK:;;;;;;\r\n", the first ";;;\r\n"
                        // after n1 starts at 17, so n2 becomes 22. Remove(n1, 22) drops the line,
                        // and the insert writes "ADR;TYPE=WORK:;;;Oslo;;;\r\n".
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strCity + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);

                    }
                }
                catch { }
                try
                {
                    strCompanyName = pcontact.ProfessionalInfo.CompanyName;
                    if (strCompanyName.Length > 0)
                    {
                        strCompanyName = strCompanyName.Replace("\n", " ");
                        // The company is the first part of ORG; the department step below
                        // fills the second.
                        strStart = "ORG:";
                        strEnd = ";";
                        n1 = strvcf.IndexOf(strStart, 0);
                        // The first ";" after "ORG:" ends the span. For example, "ORG:;\r\n"
                        // becomes "ORG:Acme;\r\n", leaving the separator in place for the
                        // department step.
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strCompanyName + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    strCountry = pcontact.PhysicalAddresses.WorkAddress.Country;
                    if (strCountry.Length > 0)
                    {
                        strCountry = strCountry.Replace("\n", " ");
                        // The country is the last part of the address, after the city written
                        // above and the still empty region and postal code.
                        strStart = "ADR;TYPE=WORK:;;;" + strCity + ";;;";
                        strEnd = "\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strCountry + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    // Fax and phone steps replace everything from their marker to the line end, so
                    // any text the template had after the marker is dropped.
                    strBusinessFaxNumber = pcontact.ElectronicAddresses.BusinessFax.FaxNumber;
                    if (strBusinessFaxNumber.Length > 0)
                    {
                        strBusinessFaxNumber = strBusinessFaxNumber.Replace("\n", " ");
                        strStart = "TEL;TYPE=WORK,FAX:";
                        strEnd = "\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strBusinessFaxNumber + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    strDepartmentName = pcontact.ProfessionalInfo.DepartmentName;
                    if (strDepartmentName.Length > 0)
                    {
                        strDepartmentName = strDepartmentName.Replace("\n", " ");
                        // The department is the second part of ORG, after the company.
                        strStart = "ORG:" + strCompanyName + ";";
                        strEnd = "\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strDepartmentName + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    // Business phone, using the same whole-line replacement as the fax step above.
                    strBusinessTelephoneNumberprimary = pcontact.Telephones.BusinessTelephoneNumber;
                    if (strBusinessTelephoneNumberprimary.Length > 0)
                    {
                        strBusinessTelephoneNumberprimary = strBusinessTelephoneNumberprimary.Replace("\n", " ");
                        strStart = "TEL;TYPE=WORK,VOICE:";
                        strEnd = "\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strBusinessTelephoneNumberprimary + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    strStateOrProvince = pcontact.PhysicalAddresses.WorkAddress.StateOrProvince;
                    if (strStateOrProvince.Length > 0)
                    {
                        strStateOrProvince = strStateOrProvince.Replace("\n", " ");
                        // The region is the fifth part, between the city and the empty postal
                        // code before the country, both written above.
                        strStart = "ADR;TYPE=WORK:;;;" + strCity + ";";
                        // The end marker carries the country, so the span ends at that address's
                        // line end. Example: "ADR;TYPE=WORK:;;;Oslo;;;Norway\r\n" becomes
                        // "ADR;TYPE=WORK:;;;Oslo;Viken;;Norway\r\n".
                        strEnd = ";;" + strCountry + "\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strStateOrProvince + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    strStreetAddress = pcontact.PhysicalAddresses.WorkAddress.Street;
                    if (strStreetAddress.Length > 0)
                    {
                        strStreetAddress = strStreetAddress.Replace("\n", " ");
                        // The street is the third part, before the parts written above.
                        strStart = "ADR;TYPE=WORK:;;";
                        // The end marker is rebuilt from the city, region and country kept above.
                        // With the example values, the line becomes "ADR;TYPE=WORK:;;Main
                        // St;Oslo;Viken;;Norway\r\n". No step fills the postal-code part, which
                        // stays empty.
                        strEnd = ";" + strCity + ";" + strStateOrProvince + ";;" + strCountry + "\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strStreetAddress + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    strTitle = pcontact.ProfessionalInfo.Title;
                    if (strTitle.Length > 0)
                    {
                        strTitle = strTitle.Replace("\n", " ");
                        // Title, using the same whole-line replacement as the phone steps.
                        strStart = "TITLE:";
                        strEnd = "\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strTitle + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    strEmail = pcontact.ElectronicAddresses.Email1.EmailAddress;
                    if (strEmail.Length > 0)
                    {
                        strEmail = strEmail.Replace("\n", " ");
                        strStart = "EMAIL:";
                        // The span runs from "EMAIL:" through the "FN:" label on the next line.
                        // Both labels are removed and then written again by the insert below.
                        strEnd = "\r\nFN:";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        // Unlike the other steps, the template's EMAIL and FN lines are rebuilt
                        // from fixed lines. FN receives the e-mail address, and a second NOTE
                        // holds a fixed text.
                        strInsert = "EMAIL;TYPE=PREF;TYPE=INTERNET:" + strEmail + "\r\n" +
                        "NOTE:" + "MIGRATED FROM PST FILE" + "\r\n" +
                        "FN:" + strEmail;
                        // The note steps ran before this one, so no later step rewrites the fixed
                        // NOTE line added here.
                        strvcf = strvcf.Insert(n1, strInsert);

                    }
                }
                catch { }
                try
                {
                    strName = pcontact.NameInfo.GivenName;
                    if (strName.Length > 0)
                    {
                        strName = strName.Replace("\n", " ");
                        // The given name is the second part of N; the surname step below fills
                        // the first.
                        strStart = "\r\nN:;";
                        // Example: "\r\nN:;;;;\r\n" becomes "\r\nN:;Anna;;;\r\n". The leading
                        // "\r\n" stays in the marker, so the insert puts it back.
                        strEnd = ";;;\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strName + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    // Home fax, using the same whole-line replacement as the business fax.
                    strHomeFaxNumber = pcontact.ElectronicAddresses.HomeFax.FaxNumber;
                    if (strHomeFaxNumber.Length > 0)
                    {
                        strHomeFaxNumber = strHomeFaxNumber.Replace("\n", " ");
                        strStart = "TEL;TYPE=HOME,FAX:";
                        strEnd = "\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strHomeFaxNumber + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    // Home phone, using the same whole-line replacement as the business phone.
                    strHomeTelephoneNumberPrimary = pcontact.Telephones.HomeTelephoneNumber;
                    if (strHomeTelephoneNumberPrimary.Length > 0)
                    {
                        strHomeTelephoneNumberPrimary = strHomeTelephoneNumberPrimary.Replace("\n", " ");
                        strStart = "TEL;TYPE=HOME,VOICE:";
                        strEnd = "\r\n";
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strHomeTelephoneNumberPrimary + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    strName = pcontact.NameInfo.Surname;
                    if (strName.Length > 0)
                    {
                        strName = strName.Replace("\n", " ");
                        // N: is searched at a line start, since "BEGIN:" and "VERSION:" end in
                        // "N:" too. The surname is the first part, before the given name.
                        strStart = "\r\nN:";
                        strEnd = ";";
                        // The first ";" after the marker is the one ahead of the given name.
                        // Example: "\r\nN:;Anna;;;\r\n" becomes "\r\nN:Berg;Anna;;;\r\n". Running
                        // this step before the given-name step would stop the "\r\nN:;" marker
                        // from matching when a surname is present.
                        n1 = strvcf.IndexOf(strStart, 0);
                        n2 = strvcf.IndexOf(strEnd, n1);
                        n2 = n2 + strEnd.Length;
                        strvcf = strvcf.Remove(n1, n2 - n1);
                        strInsert = "";
                        strInsert = strStart + strName + strEnd;
                        strvcf = strvcf.Insert(n1, strInsert);
                    }
                }
                catch { }
                try
                {
                    // A new file gets the UTF-8 bytes of the text. Encoding.UTF8.GetBytes writes
                    // no byte-order mark, and AppendAllText also writes UTF-8 without one, so
                    // files built by both paths hold one encoding. ExportId is incremented only
                    // after a write returns without throwing.
                    if (File.Exists(strpath) == false)
                    {
                        File.WriteAllBytes(strpath, Encoding.UTF8.GetBytes(strvcf));
                        ExportId++;
                    }
                    else
                    {
                        File.AppendAllText(strpath, strvcf);
                        ExportId++;
                    }
                }
                catch
                {
                }

            }
            catch
            {

            }
        }
    }
}
