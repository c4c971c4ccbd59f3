/*
 * Splits command-line arguments into flag/value pairs held in a dictionary; the nested constants
 * name the flags and the action values that Program looks up and compares.
 */
using System;
using System.Collections.Generic;

namespace DBOptimization
{
	public class Arguments
	{
		public static class ArgumentName
		{
			public const string Action = "-action";
			public const string In = "-in";
			public const string Out = "-out";
		}

		public static class Action
		{
			public const string Compact = "Compact";
			public const string Verify = "Verify";
			public const string CreateDatabase = "CreateDatabase";
			public const string Shrink = "Shrink";
			public const string Repair = "Repair";
		}

		private IDictionary<string, string> m_data;
		
		public IDictionary<string, string> Data
		{
			get { return m_data; }
		}

		public Arguments(string[] args)
		{
			m_data = new Dictionary<string, string>();

			if (args == null || args.Length == 0 || args.Length % 2 != 0)
			{
				throw new System.ApplicationException("Bad Number Of Arguments");
			}

			int i = 0;
			while (i < args.Length)
			{
				// Operands are evaluated left to right, so args[0] becomes the key and args[1] its
				// value; a repeated flag makes Add throw.
				m_data.Add(args[i++], args[i++]);
			}
		}
	}
}
