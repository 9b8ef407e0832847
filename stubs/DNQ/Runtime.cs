// Stand-in for the outside DNQ.API runtime library, which keeps facts about the running program
// and submits bug reports to a bug tracker: the report is written as a text file into a folder
// instead (environment variable DNQ_BUGREPORT_DIR; default bug-reports in the working folder) and
// numbered after the reports already there.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DNQ.API.Runtime
{
	public class RuntimeInfo
	{
		private readonly Dictionary<string, string> _values = new Dictionary<string, string>();

		public static RuntimeInfo Instance { get; } = new RuntimeInfo();

		public string this[string name]
		{
			get { lock (_values) return _values.TryGetValue(name, out string value) ? value : null; }
			set { lock (_values) _values[name] = value; }
		}

		internal IEnumerable<KeyValuePair<string, string>> Values
		{
			get { lock (_values) return _values.ToList(); }
		}
	}

	public class BugReport
	{
		private readonly StringBuilder _text = new StringBuilder();

		public BugReport(string project, string category)
		{
			_text.AppendLine("Project: " + project);
			_text.AppendLine("Category: " + category);
		}

		public string CustomerEmail { get; set; }
		public bool ZipAttachements { get; set; }
		public bool ForceNewBug { get; set; }

		public void AppendRuntimeInfo()
		{
			foreach (KeyValuePair<string, string> value in RuntimeInfo.Instance.Values)
			{
				_text.AppendLine(value.Key + ": " + value.Value);
			}
		}

		/// <summary>
		/// Adds the exception; the version format names how the program's version is written.
		/// </summary>
		public void SetException(Exception exception, bool includeInnerExceptions, string versionFormat)
		{
			Version version = (System.Reflection.Assembly.GetEntryAssembly() ?? typeof(BugReport).Assembly).GetName().Version;
			_text.AppendLine("Version: " + string.Format(versionFormat, version.Major, version.Minor, version.Build, version.Revision));
			for (Exception x = exception; x != null; x = includeInnerExceptions ? x.InnerException : null)
			{
				_text.AppendLine(x.ToString());
			}
		}

		public void AppendAssemblyList()
		{
			foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
			{
				_text.AppendLine("Assembly: " + assembly.FullName);
			}
		}

		/// <summary>
		/// Files the report and answers as the bug tracker does: &lt;bug number="N"/&gt;.
		/// </summary>
		public string Submit()
		{
			string folder = Environment.GetEnvironmentVariable("DNQ_BUGREPORT_DIR") ?? "bug-reports";
			Directory.CreateDirectory(folder);
			_text.AppendLine("Customer e-mail: " + CustomerEmail);
			int number = Directory.GetFiles(folder, "bug-*.txt").Length + 1;
			string file;
			while (File.Exists(file = Path.Combine(folder, "bug-" + number + ".txt")))
			{
				number++;
			}
			File.WriteAllText(file, _text.ToString());
			return "<bug number=\"" + number + "\"/>";
		}
	}
}
