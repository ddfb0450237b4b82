/*
 * Builds one CSV row from a MAPI contact in one of four column layouts, chosen by an integer
 * index. BuildContactCsvRow picks the layout and threads the row string through the static
 * helpers. Each helper takes the row so far and returns it longer. Every value is written in
 * double quotes with a trailing comma. Fixed runs of empty quoted values or bare commas fill
 * columns that have no contact source, so later fields stay at fixed positions. A field getter
 * that throws still yields an empty quoted column.
 */
using System;
using Aspose.Email.Mapi;
using ResourceStore;

namespace WelneLix
{
	public partial class MainWindow : System.Windows.Forms.Form
	{
		/// <summary>
		/// Returns an empty string for any formatIndex other than 1 to 4. Otherwise returns the
		/// finished row, which ends with a comma. Layout 4, for example, produces 33 quoted values
		/// followed by 21 bare commas: 4 names, 1 email, 3 blanks, 5 phone and fax values, 1 blank,
		/// 3 emails, 2 blanks, 2 professional fields, 5 work address fields, 5 home address fields
		/// and 2 blanks.
		/// </summary>
		private string BuildContactCsvRow(MapiContact contact, int formatIndex)
		{
			string text = string.Empty;
			// Getter exceptions are handled inside AppendContactFields, so this outer catch only
			// sees failures outside the getters, such as a resource lookup. In that case the row
			// built up to that point is returned unchanged.
			try
			{
				if (formatIndex == 4)
				{
					text = AppendContactFields(text, contact, x => x.NameInfo.GivenName, x => x.NameInfo.MiddleName, x => x.NameInfo.Surname, x => x.NameInfo.Nickname);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.Email1.EmailAddress);
					// Three empty quoted values hold columns that this layout leaves blank, so the
					// phone numbers land in the columns after them.
					text = AppendEmptyQuotedValues(text, 3);
					text = AppendContactFields(text, contact, x => x.Telephones.HomeTelephoneNumber);
					text = AppendContactFields(text, contact, x => x.Telephones.BusinessTelephoneNumber);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.BusinessFax.FaxNumber);
					text = AppendContactFields(text, contact, x => x.Telephones.MobileTelephoneNumber);
					text = AppendContactFields(text, contact, x => x.Telephones.OtherTelephoneNumber);
					text = AppendEmptyQuotedValues(text, 1);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.DefaultEmailAddress.EmailAddress);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.Email2.EmailAddress);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.Email3.EmailAddress);
					text = AppendEmptyQuotedValues(text, 2);
					text = AppendContactFields(text, contact, x => x.ProfessionalInfo.Title, x => x.ProfessionalInfo.CompanyName);
					text = AppendContactFields(text, contact,
						x => x.PhysicalAddresses.WorkAddress.Address,
						x => x.PhysicalAddresses.WorkAddress.City,
						x => x.PhysicalAddresses.WorkAddress.StateOrProvince,
						x => x.PhysicalAddresses.WorkAddress.PostalCode,
						x => x.PhysicalAddresses.WorkAddress.Country);
					text = AppendContactFields(text, contact,
						x => x.PhysicalAddresses.HomeAddress.Address,
						x => x.PhysicalAddresses.HomeAddress.City,
						x => x.PhysicalAddresses.HomeAddress.StateOrProvince,
						x => x.PhysicalAddresses.HomeAddress.PostalCode,
						x => x.PhysicalAddresses.HomeAddress.Country);
					text = AppendEmptyQuotedValues(text, 2);
					// Each bare comma adds one empty unquoted field, because the preceding value
					// already ended with its own comma.
					text = AppendSeparators(text, 21);
				}
				else if (formatIndex == 3)
				{
					// The name order here differs from layout 4: surname comes before middle name,
					// and a display name is included.
					text = AppendContactFields(text, contact, x => x.NameInfo.GivenName, x => x.NameInfo.Surname, x => x.NameInfo.MiddleName, x => x.NameInfo.DisplayName, x => x.NameInfo.Nickname);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.Email1.EmailAddress);
					text = AppendContactFields(text, contact,
						x => x.PhysicalAddresses.HomeAddress.Street,
						x => x.PhysicalAddresses.HomeAddress.City,
						x => x.PhysicalAddresses.HomeAddress.PostalCode,
						x => x.PhysicalAddresses.HomeAddress.StateOrProvince,
						x => x.PhysicalAddresses.HomeAddress.Country);
					text = AppendContactFields(text, contact, x => x.Telephones.HomeTelephoneNumber);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.HomeFax.FaxNumber);
					text = AppendContactFields(text, contact, x => x.Telephones.MobileTelephoneNumber);
					text = AppendEmptyQuotedValues(text, 1);
					text = AppendContactFields(text, contact,
						x => x.PhysicalAddresses.WorkAddress.Street,
						x => x.PhysicalAddresses.WorkAddress.City,
						x => x.PhysicalAddresses.WorkAddress.PostalCode,
						x => x.PhysicalAddresses.WorkAddress.StateOrProvince,
						x => x.PhysicalAddresses.WorkAddress.Country);
					text = AppendEmptyQuotedValues(text, 1);
					text = AppendContactFields(text, contact, x => x.Telephones.BusinessTelephoneNumber);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.BusinessFax.FaxNumber);
					text = AppendContactFields(text, contact, x => x.Telephones.PagerTelephoneNumber);
					text = AppendContactFields(text, contact, x => x.ProfessionalInfo.CompanyName, x => x.ProfessionalInfo.Title, x => x.ProfessionalInfo.DepartmentName);
					// One bare comma skips a single column between the department name and the
					// notes.
					text = AppendSeparators(text, 1);
					text = AppendContactFields(text, contact, x => x.PersonalInfo.Notes);
				}
				else if (formatIndex == 2)
				{
					text = AppendContactFields(text, contact, x => x.NameInfo.GivenName, x => x.NameInfo.Surname, x => x.NameInfo.DisplayName, x => x.NameInfo.Nickname);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.Email1.EmailAddress);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.Email2.EmailAddress);
					text = AppendEmptyQuotedValues(text, 1);
					text = AppendContactFields(text, contact, x => x.Telephones.BusinessTelephoneNumber, x => x.Telephones.HomeTelephoneNumber);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.BusinessFax.FaxNumber);
					text = AppendEmptyQuotedValues(text, 1);
					text = AppendContactFields(text, contact, x => x.Telephones.MobileTelephoneNumber);
					text = AppendContactFields(text, contact,
						x => x.PhysicalAddresses.HomeAddress.Address,
						x => x.PhysicalAddresses.HomeAddress.City,
						x => x.PhysicalAddresses.HomeAddress.StateOrProvince,
						x => x.PhysicalAddresses.HomeAddress.PostalCode,
						x => x.PhysicalAddresses.HomeAddress.Country);
					text = AppendContactFields(text, contact,
						x => x.PhysicalAddresses.WorkAddress.Address,
						x => x.PhysicalAddresses.WorkAddress.City,
						x => x.PhysicalAddresses.WorkAddress.StateOrProvince,
						x => x.PhysicalAddresses.WorkAddress.PostalCode,
						x => x.PhysicalAddresses.WorkAddress.Country);
					text = AppendContactFields(text, contact, x => x.ProfessionalInfo.Title, x => x.ProfessionalInfo.DepartmentName, x => x.ProfessionalInfo.CompanyName);
					// Seven empty columns come before the notes, which are the last field of this
					// layout.
					text = AppendSeparators(text, 7);
					text = AppendContactFields(text, contact, x => x.PersonalInfo.Notes);
				}
				else if (formatIndex == 1)
				{
					text = AppendContactFields(text, contact, x => x.NameInfo.DisplayNamePrefix, x => x.NameInfo.GivenName, x => x.NameInfo.MiddleName, x => x.NameInfo.Surname, x => x.NameInfo.Generation);
					text = AppendContactFields(text, contact, x => x.ProfessionalInfo.CompanyName, x => x.ProfessionalInfo.DepartmentName, x => x.ProfessionalInfo.Title);
					text = AppendContactFields(text, contact, x => x.PhysicalAddresses.WorkAddress.Street);
					// AppendSeparators and AppendEmptyQuotedValues both add empty columns. The
					// first writes nothing between commas, while the second writes a pair of
					// quotes. Here two unquoted empty columns follow the work street.
					text = AppendSeparators(text, 2);
					text = AppendContactFields(text, contact,
						x => x.PhysicalAddresses.WorkAddress.City,
						x => x.PhysicalAddresses.WorkAddress.StateOrProvince,
						x => x.PhysicalAddresses.WorkAddress.PostalCode,
						x => x.PhysicalAddresses.WorkAddress.Country);
					text = AppendContactFields(text, contact, x => x.PhysicalAddresses.HomeAddress.Street);
					text = AppendSeparators(text, 2);
					text = AppendContactFields(text, contact,
						x => x.PhysicalAddresses.HomeAddress.City,
						x => x.PhysicalAddresses.HomeAddress.StateOrProvince,
						x => x.PhysicalAddresses.HomeAddress.PostalCode,
						x => x.PhysicalAddresses.HomeAddress.Country);
					text = AppendSeparators(text, 8);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.BusinessFax.FaxNumber);
					text = AppendContactFields(text, contact, x => x.Telephones.BusinessTelephoneNumber);
					text = AppendSeparators(text, 5);
					text = AppendContactFields(text, contact, x => x.Telephones.HomeTelephoneNumber);
					text = AppendSeparators(text, 2);
					text = AppendContactFields(text, contact, x => x.Telephones.MobileTelephoneNumber);
					text = AppendSeparators(text, 7);
					text = AppendEmptyQuotedValues(text, 1);
					// The value comes from the resource store, not from the contact, and is quoted
					// and escaped like any contact value.
					text = AppendQuotedValue(text, ResourceStore.ResourceStrings.GetString(27205));
					text = AppendSeparators(text, 2);
					text = AppendQuotedValue(text, ResourceStore.ResourceStrings.GetString(27205));
					text = AppendSeparators(text, 4);
					text = AppendContactFields(text, contact, x => x.ElectronicAddresses.Email1.EmailAddress);
					text = AppendQuotedValue(text, ResourceStore.ResourceStrings.GetString(27218));
					text = AppendEmptyQuotedValues(text, 1);
					text = AppendSeparators(text, 6);
					// The gender is written as its ToString text. If the getter throws, one empty
					// quoted column is written instead.
					text = AppendContactFields(text, contact, x => x.PersonalInfo.Gender.ToString());
					text = AppendSeparators(text, 10);
					// The notes are the final column, so the row ends with the comma that
					// AppendQuotedValue adds after them.
					text = AppendContactFields(text, contact, x => x.PersonalInfo.Notes);
				}
			}
			catch
			{
			}
			return text;
		}

		/// <summary>
		/// On an exception, one empty quoted value is appended per field not yet appended. Values
		/// appended before the throw are kept.
		/// </summary>
		private static string AppendContactFields(string text, MapiContact contact, params Func<MapiContact, string>[] fields)
		{
			// Counts the getters that finished, so the catch knows how many columns are still
			// owed.
			int appended = 0;
			try
			{
				foreach (Func<MapiContact, string> field in fields)
				{
					// If a getter throws partway through its property chain, the loop stops here.
					// For example, with three getters where the second throws, appended is 1. The
					// catch then adds 3 - 1 = 2 empty values, so the call still contributes
					// exactly three columns.
					text = AppendQuotedValue(text, field(contact));
					appended++;
				}
			}
			catch
			{
				text = AppendEmptyQuotedValues(text, fields.Length - appended);
			}
			return text;
		}

		private static string AppendQuotedValue(string text, string value)
		{
			// A null value becomes empty, and each embedded quote is doubled. For example, He said
			// "hi" is written as "He said ""hi""", with its trailing comma.
			string escaped = (value ?? string.Empty).Replace("\"", "\"\"");
			return text + "\"" + escaped + "\"" + ",";
		}

		private static string AppendEmptyQuotedValues(string text, int count)
		{
			// A count of zero or less appends nothing.
			for (int i = 0; i < count; i++)
			{
				text = AppendQuotedValue(text, string.Empty);
			}
			return text;
		}

		private static string AppendSeparators(string text, int count)
		{
			// Unlike AppendEmptyQuotedValues, this writes bare commas with no quotes. A count of 0
			// returns the text unchanged, and every call in this file passes a positive constant.
			return text + new string(',', count);
		}
	}
}
