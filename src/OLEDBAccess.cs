using System;
using System.Data;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace ValdeLor
{
	/// <summary>
	/// Access to the shared database file, one open connection at a time. The file is kept by
	/// SQLite; Jet's #MM/dd/yyyy HH:mm:ss# date literals are turned into the text SQLite keeps
	/// and gives back as dates, and Jet's @@IDENTITY (the last number an insert on this
	/// connection gave) into SQLite's last_insert_rowid(). Values of new SQL are passed as ?
	/// parameters.
	/// </summary>
	public class OLEDBAccess
	{
		private static SqliteConnection conn = null;
		private static readonly Regex JetDate = new Regex(@"#(\d{1,2})/(\d{1,2})/(\d{4})(?: (\d{1,2}):(\d{2}):(\d{2}))?#");

		public static bool OpenConnection(string path)
		{
			CloseConnection();
			// SQLite opens the file natively, so the Windows separators are turned round here.
			path = path.Replace('\\', Path.DirectorySeparatorChar);
			if (!File.Exists(path))
				return false;
			try
			{
				conn = new SqliteConnection("Data Source=" + path + ";Version=3;FailIfMissing=True");
				conn.Open();
				new SqliteCommand("SELECT COUNT(*) FROM sqlite_master", conn).ExecuteScalar();
				return true;
			}
			catch (Exception)
			{
				CloseConnection();
				return false;
			}
		}

		public static void CloseConnection()
		{
			if (conn != null)
			{
				conn.Close();
				conn.Dispose();
				conn = null;
			}
		}

		private static SqliteCommand MakeCommand(string sql, object[] values)
		{
			sql = JetDate.Replace(sql, m => string.Format("'{0}-{1:00}-{2:00} {3:00}:{4:00}:{5:00}'", m.Groups[3].Value,
				int.Parse(m.Groups[1].Value), int.Parse(m.Groups[2].Value), StaticSystem.StrToInt(m.Groups[4].Value),
				StaticSystem.StrToInt(m.Groups[5].Value), StaticSystem.StrToInt(m.Groups[6].Value)));
			sql = sql.Replace("@@IDENTITY", "last_insert_rowid()");
			SqliteCommand cmd = new SqliteCommand(sql, conn);
			foreach (object value in values)
				cmd.Parameters.Add(new SqliteParameter { Value = value });
			return cmd;
		}

		/// <summary>
		/// Returns the number of rows affected, or -1 when the query fails.
		/// </summary>
		public static int ExecuteQuery(string sql, params object[] values)
		{
			try
			{
				using (SqliteCommand cmd = MakeCommand(sql, values))
					return cmd.ExecuteNonQuery();
			}
			catch (Exception)
			{
				return -1;
			}
		}

		// First column of the first row; null when there is no row, a NULL or an error.
		private static object GetSingleValue(string sql, object[] values)
		{
			try
			{
				using (SqliteCommand cmd = MakeCommand(sql, values))
				{
					object value = cmd.ExecuteScalar();
					return value is DBNull ? null : value;
				}
			}
			catch (Exception)
			{
				return null;
			}
		}

		public static string GetSingleString(string sql, params object[] values)
		{
			return ToText(GetSingleValue(sql, values));
		}

		public static int GetSingleInt(string sql, params object[] values)
		{
			return StaticSystem.StrToInt(ToText(GetSingleValue(sql, values)));
		}

		public static DateTime GetSingleDateTime(string sql, params object[] values)
		{
			return ToDate(GetSingleValue(sql, values));
		}

		public static DataSet GetDataSet(string sql, out bool ok, params object[] values)
		{
			DataSet ds = new DataSet();
			try
			{
				using (SqliteCommand cmd = MakeCommand(sql, values))
				using (SqliteDataAdapter da = new SqliteDataAdapter(cmd))
					da.Fill(ds);
				ok = true;
			}
			catch (Exception)
			{
				ok = false;
			}
			return ds;
		}

		public static string GetString(DataRow dr, string column)
		{
			return ToText(dr[column]);
		}

		public static int GetInt(DataRow dr, string column)
		{
			return StaticSystem.StrToInt(ToText(dr[column]));
		}

		public static DateTime GetDateTime(DataRow dr, string column)
		{
			return ToDate(dr[column]);
		}

		private static string ToText(object value)
		{
			if (value == null || value is DBNull)
				return "";
			if (value is DateTime)
				return ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}

		private static DateTime ToDate(object value)
		{
			if (value is DateTime)
				return (DateTime)value;
			DateTime result;
			if (DateTime.TryParse(ToText(value), CultureInfo.InvariantCulture, DateTimeStyles.None, out result))
				return result;
			return DateTime.MinValue;
		}

		// The Rijndael key and IV of the contact files; every computer must use the same pair.
		public static byte[] GetKey()
		{
			return SHA256.Create().ComputeHash(Encoding.ASCII.GetBytes("Company Works OutlookShare contact file"));
		}

		public static byte[] GetIV()
		{
			return MD5.Create().ComputeHash(Encoding.ASCII.GetBytes("Company Works OutlookShare contact file"));
		}
	}
}
