using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Shared.Storage.Databases.Sql.Timelines
{
	/// <summary>
	/// Table names of a change log: the prefix, up to 12 letters and digits of the key and a hash of the whole key,
	/// so that any key gives a distinct, short name that needs no quoting.
	/// </summary>
	public static class SqlChangeLogTableNameGenerator
	{
		public const string TableNamePrefix = "ChangeLog_";

		public static string GetChangeLogChangeTableName(string changeLogKey)
		{
			return TableNamePrefix + GetSafeName(changeLogKey) + "_Change";
		}

		public static string GetChangeLogContentTableName(string changeLogKey)
		{
			return TableNamePrefix + GetSafeName(changeLogKey) + "_Content";
		}

		public static string GetEntitySourceMapTableName(string changeLogKey)
		{
			return TableNamePrefix + GetSafeName(changeLogKey) + "_EntitySourceMap";
		}

		public static string GetSafeName(string key)
		{
			// A null key throws here.
			var hash = SHA256.HashData(Encoding.UTF8.GetBytes(key));
			// The first 4 hash bytes give 8 hex digits, lowercased because Convert.ToHexString
			// writes uppercase. They tell apart keys that share their first 12 letters and digits.
			// "A b-c!" gives Abc_ and the hex; a key with no ASCII letters or digits gives only _
			// and the hex.
			return new string(key.Where(char.IsAsciiLetterOrDigit).Take(12).ToArray()) + "_" + Convert.ToHexString(hash, 0, 4).ToLowerInvariant();
		}
	}
}
