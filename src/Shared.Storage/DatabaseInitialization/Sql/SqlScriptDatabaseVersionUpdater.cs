using System;
using System.Text.RegularExpressions;
using Shared.Storage.Databases;

namespace Shared.Storage.DatabaseInitialization.Sql
{
	/// <summary>
	/// Runs its script, then its upgrade script; either may be null.
	/// </summary>
	public class SqlScriptDatabaseVersionUpdater : ISqlDatabaseVersionUpdater
	{
		/// <summary>
		/// A separator is a line holding only go, in any case, with optional spaces or tabs. The
		/// \r? lets CRLF lines match, since multiline $ stops only before \n.
		/// </summary>
		private static readonly Regex _batchSeparator = new Regex(@"^[ \t]*go[ \t]*\r?$", RegexOptions.Multiline | RegexOptions.IgnoreCase);

		private readonly string _script;
		private readonly string _upgradeScript;

		public Version Version { get; }

		public SqlScriptDatabaseVersionUpdater(Version version, string script, string upgradeScript = null)
		{
			Version = version;
			_script = script;
			_upgradeScript = upgradeScript;
		}

		public void Update(IDatabaseQueryable queryable)
		{
			RunScript(queryable, _script);
			RunScript(queryable, _upgradeScript);
		}

		/// <summary>
		/// Runs the script batch by batch, batches separated by lines that are only <c>go</c> (SQL Server).
		/// </summary>
		public static void RunScript(IDatabaseQueryable queryable, string script)
		{
			if (script == null)
				return;

			foreach (var batch in _batchSeparator.Split(script))
			{
				// Empty pieces are skipped, such as the text after a trailing go.
				if (!string.IsNullOrWhiteSpace(batch))
					queryable.ExecuteNonQuery(batch);
			}
		}
	}
}
