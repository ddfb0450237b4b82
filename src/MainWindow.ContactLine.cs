/*
 * Turns a MAPI contact into one comma-separated line with a fixed column order, and moves a file
 * to a new path with a UTF-8 header and footer around its bytes. BuildContactLine walks the name,
 * company, address, phone, email and personal fields in order and pads unused columns with bare
 * commas. FMove streams the source in blocks and deletes it afterwards.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using Aspose.Email.Mapi;
using ResourceStore;

namespace WelneLix
{
public partial class MainWindow : Form {
	/// <summary>
	/// Column positions depend only on the order of appends, so each group must add the same number
	/// of columns whether it succeeds or throws. Adding or removing an append shifts every later
	/// column.
	/// </summary>
	private string BuildContactLine(MapiContact contact) {
	string hold = string.Empty;
	string dq = ResourceStore.ResourceStrings.GetString(27152);
	string s = "\"";
string d = ",";
try {
// If reading a name part throws, the catch appends five empty quoted fields, one for each field
// this try attempts.
try{hold = AppendQuotedValue(hold, contact.NameInfo.DisplayNamePrefix);hold = AppendQuotedValue(hold, contact.NameInfo.GivenName);hold = AppendQuotedValue(hold, contact.NameInfo.MiddleName);hold = AppendQuotedValue(hold, contact.NameInfo.Surname);
hold = AppendQuotedValue(hold, contact.NameInfo.Generation);}
catch{hold += s + s + d;hold += s + s + d;hold += s + s + d;hold += s + s + d;hold += s + s + d;}
try{hold = AppendQuotedValue(hold, contact.ProfessionalInfo.CompanyName);hold = AppendQuotedValue(hold, contact.ProfessionalInfo.DepartmentName);
hold = AppendQuotedValue(hold, contact.ProfessionalInfo.Title);}
catch{hold += s + s + d;hold += s + s + d;hold += s + s + d;}
try{hold = AppendQuotedValue(hold, contact.PhysicalAddresses.WorkAddress.Street);}
catch{hold += s + s + d;}
// Each bare comma adds an empty unquoted column; these two follow the work street.
hold += d;hold += d;
try{hold = AppendQuotedValue(hold, contact.PhysicalAddresses.WorkAddress.City);hold = AppendQuotedValue(hold, contact.PhysicalAddresses.WorkAddress.StateOrProvince);hold = AppendQuotedValue(hold, contact.PhysicalAddresses.WorkAddress.PostalCode);
hold = AppendQuotedValue(hold, contact.PhysicalAddresses.WorkAddress.Country);}
catch{hold += s + s + d;hold += s + s + d;hold += s + s + d;hold += s + s + d;}
try{hold = AppendQuotedValue(hold, contact.PhysicalAddresses.HomeAddress.Street);}
catch{hold += s + s + d;}
hold += d;hold += d;
try{hold = AppendQuotedValue(hold, contact.PhysicalAddresses.HomeAddress.City);hold = AppendQuotedValue(hold, contact.PhysicalAddresses.HomeAddress.StateOrProvince);hold = AppendQuotedValue(hold, contact.PhysicalAddresses.HomeAddress.PostalCode);
hold = AppendQuotedValue(hold, contact.PhysicalAddresses.HomeAddress.Country);}
catch{hold += s + s + d;hold += s + s + d;hold += s + s + d;hold += s + s + d;}
hold += d;hold += d;hold += d;hold += d;
hold += d;hold += d;hold += d;hold += d;
try{hold = AppendQuotedValue(hold, contact.ElectronicAddresses.BusinessFax.FaxNumber);}
catch{hold += s + s + d;}
try{hold = AppendQuotedValue(hold, contact.Telephones.BusinessTelephoneNumber);}
catch{hold += s + s + d;}
hold += d;hold += d;hold += d;
hold += d;hold += d;
try{hold = AppendQuotedValue(hold, contact.Telephones.HomeTelephoneNumber);}
catch{hold += s + s + d;}
hold += d;hold += d;
try{hold = AppendQuotedValue(hold, contact.Telephones.MobileTelephoneNumber);}
catch{hold += s + s + d;}
hold += d;hold += d;hold += d;hold += d;hold += d;
hold += d;hold += d;hold += s + s + d;
// Text from the resource store fills these columns the same way for every contact.
hold += s + ResourceStore.ResourceStrings.GetString(27205) + s + d;hold += d;hold += d;
hold += s + ResourceStore.ResourceStrings.GetString(27205) + s + d;hold += d;hold += d;hold += d;hold += d;
try{hold = AppendQuotedValue(hold, contact.ElectronicAddresses.Email1.EmailAddress);}
catch{hold += s + s + d;}
hold += s + ResourceStore.ResourceStrings.GetString(27218) + s + d;hold += s + s + d;hold += d;hold += d;hold += d;hold += d;hold += d;hold += d;
try{hold += s + contact.PersonalInfo.Gender + s + d;}
catch{hold += s + s + d;}
hold += d;hold += d;hold += d;hold += d;hold += d;hold += d;hold += d;hold += d;hold += d;hold += d;
try{hold = AppendQuotedValue(hold, contact.PersonalInfo.Notes);}
catch{hold += s + s + d;}}
catch{}
// If an exception escapes the inner handlers, the line built so far is returned as it is.
return hold;
}
	private string RandomLetters(int length) {
		var builder = new StringBuilder();
	for (int i = 0; i < length; i++) {
		// 26 * NextDouble() + 65 lies in [65, 91), so Floor gives 65 to 90, the letters A to Z;
		// for example, 0.5 gives 78, which is 'N'.
		var ch = Convert.ToChar(Convert.ToInt32(Math.Floor(26 * RandomSource.NextDouble() + 65)));
		builder.Append(ch);}		return builder.ToString().ToUpper();}
	public void FMove(string source, string destination)
	{
		// 2^19 = 524288 bytes, used both for the copy buffer and for each FileStream's internal
		// buffer.
		int bufferSize = (int)Math.Pow(2, 19);byte[] buffer =new byte[bufferSize];
// FileShare.None keeps other handles off both files while copying. FileMode.Create overwrites an
// existing destination.
using (var input = new FileStream(source, FileMode.Open, FileAccess.Read, FileShare.None, bufferSize))using (var reader = new BinaryReader(input))using (var output = new FileStream(destination, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize))using (var writer = new BinaryWriter(output)) {
{string s = ResourceStore.ResourceStrings.GetString(27227)+ExportId+ResourceStore.ResourceStrings.GetString(27159)+ResourceStore.ResourceStrings.GetString(27318);writer.Write(Encoding.UTF8.GetBytes(s));}while(true){int read=reader.Read(buffer,0,bufferSize);if (0==read) break;
// The loop stops when Read returns 0. The source is deleted only after the streams close, so an
// exception during the copy leaves it in place.
writer.Write(buffer,0,read);}{string s=ResourceStore.ResourceStrings.GetString(27321);writer.Write(Encoding.UTF8.GetBytes(s));}}File.Delete(source);
}
}
}
