/*
 * Runs one SQL Server Compact maintenance action chosen on the command line. Main reads -in, -out
 * and -action, resolves both paths, and hands them to DoAction, which reads database settings from
 * the input file, builds the source and destination connection strings, and calls the matching
 * SqlCeEngine method. DoAction reports success or failure as Error, ErrorText and Return entries
 * in the output file. Only exceptions that escape it, including bad arguments, reach Main's
 * handler, which logs them and returns 1.
 */
using System;
using System.IO;
using System.Data.SqlServerCe;

namespace DBOptimization
{
	class Program
	{
		private static void DoAction(string action, string configin, string configout)
		{
			bool bIsError = false;
			string sError = "";
			try
			{
				DBConfigFile configFileIn = new DBConfigFile();
				configFileIn.ReadFile(configin);

				string sFileName = MakeFullPath(configFileIn.GetValue("FileName"));
				string connectionString = "Data Source = " + sFileName + "; default lock timeout = 20000;";

				string sSourceDBPassword = configFileIn.GetValue("SourceDBPassword");
				if (!string.IsNullOrEmpty(sSourceDBPassword))
				{
					connectionString += " password=" + sSourceDBPassword + ";";
				}

				string sMaxDBSize = configFileIn.GetValue("MaxDBSize");
				connectionString += " max database size=" +
					(string.IsNullOrEmpty(sMaxDBSize) ? "1024" : sMaxDBSize) + ";";
				
				string sDestDBFilePath = MakeFullPath(configFileIn.GetValue("DestDBFilePath"));
				string sDestDataSource = null;
				if (!string.IsNullOrEmpty(sDestDBFilePath))
				{
					sDestDataSource = "Data Source = " + sDestDBFilePath + ";";
				}

				string sDestDBPassword = configFileIn.GetValue("DestDBPassword");
				if (!string.IsNullOrEmpty(sDestDBPassword))
				{
					sDestDataSource += " password=" + sDestDBPassword + ";";
				}
				
				using (SqlCeEngine engine = new SqlCeEngine(connectionString))
				{
					if (action == Arguments.Action.Compact)
					{
						engine.Compact(sDestDataSource);
					}

					else if (action == Arguments.Action.CreateDatabase)
					{
						engine.CreateDatabase();
					}

					else if (action == Arguments.Action.Repair)
					{
						// RepairOption is read as the enum's numeric value; a missing or
						// non-numeric setting throws, and the catch below reports that as an
						// error.
						RepairOption nRepairOption = (RepairOption)int.Parse(
							configFileIn.GetValue("RepairOption"));
						engine.Repair(sDestDataSource, nRepairOption);
					}

					else if (action == Arguments.Action.Shrink)
					{
						engine.Shrink();
					}

					else if (action == Arguments.Action.Verify)
					{
						engine.Verify();
					}

					else
					{
						throw new System.ApplicationException("Action does not exist:" + action);
					}
				}
			}
			catch (Exception e)
			{
				// Any failure, including an unknown action or a bad setting, is recorded rather
				// than rethrown, so the output file is still written.
				bIsError = true;
				sError = e.Message;
			}

			DBConfigFile configFileOut = new DBConfigFile();
			configFileOut.WriteValue("Error", bIsError ? "true" : "false");
			configFileOut.WriteValue("ErrorText", sError);
			configFileOut.WriteValue("Return", bIsError ? "false" : "true");
			configFileOut.WriteFile(configout);
		}

		private static string MakeFullPath(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return filePath;
			}
			string path = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
			// A colon marks a drive path, which is returned unchanged. Otherwise a single leading
			// dot is replaced by the executable's directory, so ".\db.sdf" becomes that directory
			// plus "\db.sdf". A path starting with ".." or a plain name gets the directory and a
			// backslash prefixed, and one starting with a backslash is kept as is.
			if (-1 != filePath.IndexOf(":"))
			{
				return filePath;
			}
			else if (filePath.StartsWith(".") && !filePath.StartsWith(".."))
			{
				filePath = filePath.Substring(1);
				filePath = path + filePath;
			}
			else if (!filePath.StartsWith("\\"))
			{
				filePath = path + "\\" + filePath;
			}
			return filePath;
		}

		private static void WriteToErrorFile(string errFile, Exception e)
		{
			if (string.IsNullOrEmpty(errFile))
			{
				return;
			}

			using (StreamWriter sw = File.CreateText(errFile))
			{
				sw.WriteLine(e.Message + "; " + e.StackTrace);
			}
		}

		static int Main(string[] args)
		{
			try
			{
				Arguments a = new Arguments(args);

				string inFile = MakeFullPath(a.Data[Arguments.ArgumentName.In]);
				string outFile = MakeFullPath(a.Data[Arguments.ArgumentName.Out]);
				string action = a.Data[Arguments.ArgumentName.Action];

				DoAction(action, inFile, outFile);
				return 0;
			}
			catch (Exception e)
			{
				WriteToErrorFile("DBOptimization.log", e);
				return 1;
			}
		}
	}
}
