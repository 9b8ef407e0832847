// Stand-in for the outside DNQ.API mail service, which sends templated e-mail through a mail
// server: each message is written as a text file into an outbox folder instead (environment
// variable DNQ_MAIL_OUTBOX; default mail-outbox in the working folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DNQ.API.Mail
{
	public class Message
	{
		private readonly List<string> _tags = new List<string>();
		private readonly Dictionary<string, string> _variables = new Dictionary<string, string>();

		public string Project { get; set; }
		public string Template { get; set; }

		public void SetTag(string tag)
		{
			_tags.Add(tag);
		}

		public void SetVariable(string name, string value)
		{
			_variables[name] = value;
		}

		internal string Render(string address)
		{
			StringBuilder text = new StringBuilder();
			text.AppendLine("To: " + address);
			text.AppendLine("Project: " + Project);
			text.AppendLine("Template: " + Template);
			text.AppendLine("Tags: " + string.Join(", ", _tags));
			foreach (KeyValuePair<string, string> variable in _variables)
			{
				text.AppendLine(variable.Key + ": " + variable.Value);
			}
			return text.ToString();
		}
	}

	public class MailService
	{
		/// <summary>
		/// Queues the message for the address; a missing address is refused.
		/// </summary>
		public void SendMessage(string address, Message message)
		{
			if (string.IsNullOrWhiteSpace(address))
			{
				throw new ArgumentException("The message has no address to go to.", "address");
			}
			string outbox = Environment.GetEnvironmentVariable("DNQ_MAIL_OUTBOX") ?? "mail-outbox";
			Directory.CreateDirectory(outbox);
			string file = Path.Combine(outbox, DateTime.UtcNow.ToString("yyyyMMdd-HHmmss-fff") + "-" + Guid.NewGuid().ToString("N").Substring(0, 8) + ".txt");
			File.WriteAllText(file, message.Render(address));
		}
	}
}
