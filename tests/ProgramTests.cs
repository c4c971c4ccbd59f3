/*
 * Runs the program's entry point in-process with -action, -in and -out arguments, and checks what
 * it leaves behind. Each test writes its settings as key/value pairs to an in file through
 * DBConfigFile, then reads the out file's Error, ErrorText and Return keys. Tests chain actions:
 * CreateDatabase first, then Verify, Compact, Shrink or Repair on the file it made. Each test gets
 * a fresh temporary folder from the constructor, which Dispose deletes.
 */
using System;
using System.IO;
using System.Text;
using Xunit;

namespace DBOptimization.Tests
{
	public class ProgramTests : IDisposable
	{
		// A path holding ':' is taken as absolute by the program.
		private string m_folder = Path.Combine(Path.GetTempPath(), "dbopt:" + Guid.NewGuid().ToString("N"));

		public ProgramTests()
		{
			Directory.CreateDirectory(m_folder);
		}

		public void Dispose()
		{
			// Recursive, so the databases, config files and log written during the test go with
			// the folder.
			Directory.Delete(m_folder, true);
		}

		private string InFolder(string name)
		{
			return Path.Combine(m_folder, name);
		}

		private static int Run(params string[] args)
		{
			// Passes args as Main's single string-array parameter and returns Main's int result as
			// the exit code.
			return (int)typeof(Arguments).Assembly.EntryPoint.Invoke(null, new object[] { args });
		}

		/// <summary>
		/// Writes the key/value pairs to an -in file, runs the action and returns the -out file.
		/// </summary>
		private DBConfigFile Act(string action, params string[] settings)
		{
			DBConfigFile configIn = new DBConfigFile();
			// Settings must come in key, value order with an even count; an odd count makes
			// settings[i + 1] run past the end.
			for (int i = 0; i < settings.Length; i += 2)
			{
				configIn.WriteValue(settings[i], settings[i + 1]);
			}
			configIn.WriteFile(InFolder("in.cfg"));

			// Exit code 0 is expected even when the action fails, because failures are reported
			// only in the out file.
			Assert.Equal(0, Run("-action", action, "-in", InFolder("in.cfg"), "-out", InFolder("out.cfg")));
			DBConfigFile configOut = new DBConfigFile();
			configOut.ReadFile(InFolder("out.cfg"));
			return configOut;
		}

		private static void AssertSucceeded(DBConfigFile result)
		{
			Assert.Equal("", result.GetValue("ErrorText"));
			Assert.Equal("false", result.GetValue("Error"));
			Assert.Equal("true", result.GetValue("Return"));
		}

		private static void AssertFailed(DBConfigFile result, string errorText)
		{
			// A substring check, so an empty errorText matches any message and only the Error and
			// Return flags are tested.
			Assert.Contains(errorText, result.GetValue("ErrorText"));
			Assert.Equal("true", result.GetValue("Error"));
			Assert.Equal("false", result.GetValue("Return"));
		}

		[Fact]
		public void CreateDatabaseWritesTheFile()
		{
			AssertSucceeded(Act("CreateDatabase", "FileName", InFolder("a.sdf"), "MaxDBSize", "256"));
			Assert.True(File.Exists(InFolder("a.sdf")));
		}

		[Fact]
		public void VerifyOpensTheDatabase()
		{
			Act("CreateDatabase", "FileName", InFolder("a.sdf"), "SourceDBPassword", "pw");
			AssertSucceeded(Act("Verify", "FileName", InFolder("a.sdf"), "SourceDBPassword", "pw"));
		}

		[Fact]
		public void CompactWritesTheDestination()
		{
			Act("CreateDatabase", "FileName", InFolder("a.sdf"));
			// b.sdf does not exist yet, so Compact writes it; Verify with no password expects the
			// empty password it was given.
			AssertSucceeded(Act("Compact", "FileName", InFolder("a.sdf"), "DestDBFilePath", InFolder("b.sdf")));
			AssertSucceeded(Act("Verify", "FileName", InFolder("b.sdf")));
		}

		[Fact]
		public void ShrinkKeepsTheDatabase()
		{
			Act("CreateDatabase", "FileName", InFolder("a.sdf"));
			// With no destination, Compact writes over the source, so the already-exists check
			// does not fire.
			AssertSucceeded(Act("Shrink", "FileName", InFolder("a.sdf")));
			AssertSucceeded(Act("Verify", "FileName", InFolder("a.sdf")));
		}

		[Fact]
		public void RepairWritesTheDestination()
		{
			Act("CreateDatabase", "FileName", InFolder("a.sdf"));
			AssertSucceeded(Act("Repair", "FileName", InFolder("a.sdf"), "DestDBFilePath", InFolder("b.sdf"),
				"RepairOption", "1"));
			AssertSucceeded(Act("Verify", "FileName", InFolder("b.sdf")));
		}

		[Fact]
		public void UnknownActionIsReported()
		{
			// An unknown action still exits with 0 and reports its name in ErrorText.
			AssertFailed(Act("Defragment", "FileName", InFolder("a.sdf")), "Action does not exist:Defragment");
		}

		[Fact]
		public void BadArgumentsExitWithCodeOneAndALog()
		{
			string workingDirectory = Directory.GetCurrentDirectory();
			// The log is written to the current directory, so the test points it at the temporary
			// folder; the finally restores it because the current directory is shared by the whole
			// process.
			Directory.SetCurrentDirectory(m_folder);
			try
			{
				// "-in" with no value leaves an odd argument count, giving exit code 1 instead of
				// an out file.
				Assert.Equal(1, Run("-action", "Verify", "-in"));
				Assert.Contains("Bad Number Of Arguments", File.ReadAllText("DBOptimization.log"));
			}
			finally
			{
				Directory.SetCurrentDirectory(workingDirectory);
			}
		}

		[Fact]
		public void FailuresAreReportedInTheOutFile()
		{
			Act("CreateDatabase", "FileName", InFolder("a.sdf"), "SourceDBPassword", "pw");
			Act("CreateDatabase", "FileName", InFolder("b.sdf"));

			// Open compares the stored password line with the given one and throws a message
			// naming the password.
			AssertFailed(Act("Verify", "FileName", InFolder("a.sdf"), "SourceDBPassword", "other"), "password");
			// Only the failure matters here, since the empty text matches any message.
			AssertFailed(Act("Repair", "FileName", InFolder("a.sdf"), "SourceDBPassword", "pw"), "");
			// b.sdf was created above, so Compact refuses to write over a different existing file.
			AssertFailed(Act("Compact", "FileName", InFolder("a.sdf"), "SourceDBPassword", "pw",
				"DestDBFilePath", InFolder("b.sdf")), "already exists");
		}

		[Fact]
		public void CompactGivesTheDestinationItsOwnPassword()
		{
			Act("CreateDatabase", "FileName", InFolder("a.sdf"), "SourceDBPassword", "source");
			AssertSucceeded(Act("Compact", "FileName", InFolder("a.sdf"), "SourceDBPassword", "source",
				"DestDBFilePath", InFolder("b.sdf"), "DestDBPassword", "dest"));
			// The destination keeps DestDBPassword, not the source's, so it opens only with
			// "dest".
			AssertSucceeded(Act("Verify", "FileName", InFolder("b.sdf"), "SourceDBPassword", "dest"));
		}

		[Fact]
		public void RelativeInAndOutFilesAreTakenFromTheProgramsFolder()
		{
			string name = Guid.NewGuid().ToString("N");
			string inFile = Path.Combine(Path.GetDirectoryName(typeof(Arguments).Assembly.Location), name + ".in");
			DBConfigFile configIn = new DBConfigFile();
			configIn.WriteValue("FileName", InFolder("a.sdf"));
			configIn.WriteFile(inFile);
			try
			{
				// "./" paths resolve against the assembly's folder, not the working directory, so
				// both files are deleted in the finally.
				Assert.Equal(0, Run("-action", "CreateDatabase", "-in", "./" + name + ".in", "-out", "./" + name + ".out"));
				DBConfigFile configOut = new DBConfigFile();
				configOut.ReadFile(Path.ChangeExtension(inFile, ".out"));
				AssertSucceeded(configOut);
			}
			finally
			{
				File.Delete(inFile);
				File.Delete(Path.ChangeExtension(inFile, ".out"));
			}
		}

		[Fact]
		public void ReadFileSkipsBlankLinesKeepsEqualsInValuesAndFailsOnADuplicateKey()
		{
			// Written as UTF-16, with blank lines, an '=' inside a value and an empty value, which
			// reads back as "".
			File.WriteAllText(InFolder("read.cfg"), "\r\nFileName=a=b\r\n\r\nMaxDBSize=\r\n", Encoding.Unicode);
			DBConfigFile config = new DBConfigFile();
			config.ReadFile(InFolder("read.cfg"));
			Assert.Equal("a=b", config.GetValue("FileName"));
			Assert.Equal("", config.GetValue("MaxDBSize"));

			File.WriteAllText(InFolder("read.cfg"), "FileName=a\r\nFileName=b\r\n", Encoding.Unicode);
			Assert.Throws<ArgumentException>(() => new DBConfigFile().ReadFile(InFolder("read.cfg")));
		}
	}
}
