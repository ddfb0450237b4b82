using System;
using System.Windows.Forms;

using ResourceStore;

namespace WelneLix
{
	public partial class MainWindow : Form
	{

		/// <summary>
		/// Maps an extension to the string for the current general option. The two arrays are
		/// parallel by index, so entry i of modeIds pairs with entry i of normalizedIds.
		/// </summary>
		private string GetOutputExtension(ref string extension)
		{
			string result = string.Empty;

			// Shared by every option, so each modeIds row must keep this length and order.
			int[] normalizedIds = { 32315, 22457, 32342, 32355, 32368, 32389, 32406, 32434, 32462 };
			int[] modeIds;

			switch (intGeneralOption)
			{
				case 1:
					modeIds = new[] { 26120, 26155, 26176, 26199, 26218, 26262, 26249, 32423, 32445 };
					break;
				case 2:
					modeIds = new[] { 26293, 26330, 26367, 26394, 32482, 26436, 26415, 32515, 32528 };
					break;
				case 3:
					modeIds = new[] { 32539, 26488, 26511, 26534, 32576, 26568, 26551, 32613, 32630 };
					break;
				case 4:
					modeIds = new[] { 26585, 26626, 26663, 26698, 32645, 26736, 26715, 32682, 32695 };
					break;
				case 5:
					modeIds = new[] { 26755, 26778, 26791, 26804, 32706, 26817, 26551, 32721, 32740 };
					break;
				case 6:
					modeIds = new[] { 26836, 26873, 26888, 26901, 32765, 26817, 26551, 32798, 32815 };
					break;
				case 7:
					modeIds = new[] { 26912, 26927, 26958, 26989, 32830, 27000, 26715, 32857, 32874 };
					break;
				case 8:
					modeIds = new[] { 27017, 27036, 27055, 27072, 32883, 27112, 27093, 32902, 32919 };
					break;
				// Any option outside 1 to 8 returns an empty string and leaves extension
				// unchanged.
				default:
					return result;
			}

			// The first index whose mode string ends extension rewrites the ref argument to its
			// normalized counterpart. For example, a match at index 2 sets extension to
			// normalizedIds[2]. This match is case-sensitive.
			for (int i = 0; i < modeIds.Length; i++)
			{
				if (extension.EndsWith(ResourceStrings.GetString(modeIds[i])))
				{
					extension = ResourceStrings.GetString(normalizedIds[i]);
					break;
				}
			}

			// Only the input is lowered; the resource strings are compared as stored.
			string lowered = extension.ToLower();
			for (int i = 0; i < normalizedIds.Length; i++)
			{
				bool matches = lowered.EndsWith(ResourceStrings.GetString(normalizedIds[i]));
				// The fifth entry also accepts an alternative ending.
				if (!matches && i == 4)
				{
					matches = lowered.EndsWith(ResourceStrings.GetString(32473));
				}

				// The first matching index picks the result. If nothing matches, an empty string
				// is returned, though extension may already have been rewritten above.
				if (matches)
				{
					result = ResourceStrings.GetString(modeIds[i]);
					break;
				}
			}

			return result;
		}


	}
}
