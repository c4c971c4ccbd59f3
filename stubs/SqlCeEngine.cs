// Stand-in for SQL Server Compact's engine (System.Data.SqlServerCe), a Windows-only embedded
// database engine that no registry here serves. It holds only what DBOptimization calls. A database
// is a file at the connection string's Data Source holding a header line and its password; the real
// System.Data.SqlServerCe replaces this library on Windows.
using System.Data.Common;
using System.IO;

namespace System.Data.SqlServerCe
{
	public enum RepairOption
	{
	}

	public class SqlCeEngine : IDisposable
	{
		private const string Header = "SqlCeEngine stand-in database";

		private string m_connectionString;

		public SqlCeEngine(string connectionString)
		{
			m_connectionString = connectionString;
		}

		public void CreateDatabase()
		{
			string fileName = GetSetting(m_connectionString, "Data Source");
			if (File.Exists(fileName))
			{
				throw new IOException("The database file already exists: " + fileName);
			}
			File.WriteAllLines(fileName, new string[] { Header, GetSetting(m_connectionString, "password") ?? "" });
		}

		public bool Verify()
		{
			Open();
			return true;
		}

		public void Shrink()
		{
			Compact(null);
		}

		public void Repair(string destConnectionString, RepairOption option)
		{
			Compact(destConnectionString);
		}

		/// <summary>
		/// Writes the database to the destination's Data Source, or in place when it names none, with
		/// the destination's password when it names one and the source's otherwise.
		/// </summary>
		public void Compact(string destConnectionString)
		{
			string sourceFile = Open();
			string destFile = GetSetting(destConnectionString, "Data Source") ?? sourceFile;
			if (Path.GetFullPath(destFile) != Path.GetFullPath(sourceFile) && File.Exists(destFile))
			{
				throw new IOException("The destination database file already exists: " + destFile);
			}
			string password = GetSetting(destConnectionString, "password") ?? GetSetting(m_connectionString, "password");
			File.WriteAllLines(destFile, new string[] { Header, password ?? "" });
		}

		public void Dispose()
		{
		}

		/// <summary>
		/// Returns the source's file name once it holds a database whose password is the connection
		/// string's.
		/// </summary>
		private string Open()
		{
			string fileName = GetSetting(m_connectionString, "Data Source");
			if (!File.Exists(fileName))
			{
				throw new FileNotFoundException("The database file does not exist: " + fileName);
			}
			string[] lines = File.ReadAllLines(fileName);
			if (lines.Length != 2 || lines[0] != Header)
			{
				throw new InvalidDataException("The file is not a database: " + fileName);
			}
			if (lines[1] != (GetSetting(m_connectionString, "password") ?? ""))
			{
				throw new UnauthorizedAccessException("The password is not the database's: " + fileName);
			}
			return fileName;
		}

		private static string GetSetting(string connectionString, string key)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			object value;
			return builder.TryGetValue(key, out value) ? value.ToString() : null;
		}
	}
}
