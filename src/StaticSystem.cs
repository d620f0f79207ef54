using System;
using System.Globalization;
using System.Windows.Forms;

namespace ValdeLor
{
	/// <summary>
	/// Small conversions shared by the forms and the synchronisation code.
	/// </summary>
	public class StaticSystem
	{
		// The "never" date written for a new user's LastUpdated.
		public static readonly DateTime UnassignedDate = new DateTime(1900, 1, 1);

		public static int StrToInt(string str)
		{
			int result;
			if (int.TryParse(str, NumberStyles.Integer, CultureInfo.InvariantCulture, out result))
				return result;
			return 0;
		}

		public static double StrToDouble(string str)
		{
			double result;
			if (double.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out result))
				return result;
			return 0;
		}

		public static bool StrToBool(string str)
		{
			return str == "Y";
		}

		public static string BoolToStr(bool value)
		{
			return value ? "Y" : "N";
		}

		public static string GetCWD()
		{
			return Application.StartupPath.TrimEnd('\\', '/');
		}

		// The text put between #...# in a Jet date literal.
		public static string ConvertToSQLDate(DateTime dt)
		{
			return dt.ToString("MM/dd/yyyy HH:mm:ss", CultureInfo.InvariantCulture);
		}
	}
}
