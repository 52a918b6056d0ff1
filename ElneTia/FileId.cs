// ReSharper disable once CheckNamespace

namespace ElneTia
{
	using System;
	using System.Diagnostics;
	using System.Globalization;
	using System.Text;
	using Interfaces;

	[DebuggerDisplay("{Id}")]
	public class FileId : IFileId
	{
		/// <summary>
		/// Starting as ':' lets the two-part constructor set Container and Name by splitting the
		/// current Id: for ('log', 'a.log'), Id goes from ':' to 'log:' to 'log:a.log'.
		/// </summary>
		private string _id = ":";

		public FileId(string id)
		{
			if (string.IsNullOrWhiteSpace(id))
			{
				throw new ArgumentNullException(nameof(id));
			}

			this.Id = id;
		}

		public FileId(string container, string name)
		{
			this.Container = container;
			this.Name = name;
		}

		public string Id
		{
			get => this._id;
			set
			{
				// Any value with at least one colon is accepted; Container is the text before the
				// first colon, and Name is the text between the first and second colons.
				if (!value.Contains(":"))
				{
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
						"Value ('{0}') for Id must be of format: [Container]:[Name]", value));
				}

				this._id = value;
			}
		}

		public string Container
		{
			get => this.Id.Split(':')[0];
			set => this.Id = new StringBuilder(value).Append(':').Append(this.Id.Split(':')[1]).ToString();
		}

		public string Name
		{
			get => this.Id.Split(':')[1];
			set => this.Id = new StringBuilder(this.Id.Split(':')[0]).Append(':').Append(value).ToString();
		}
		/// <summary>
		/// Allows a string such as 'log:a.log' wherever a FileId is expected, with the same checks
		/// as the one-argument constructor.
		/// </summary>
		public static implicit operator FileId(string id) => new FileId(id);
	}

	[DebuggerDisplay("{Id}")]
	public class CustomFileId : IFileId
	{
		/// <summary>
		/// Id and Container are derived from Name, so their setters discard any assigned value;
		/// path 'x/y.log' yields Id 'custom:x/y.log'.
		/// </summary>
		public CustomFileId(string path)
		{
			this.Name = path;
		}

		public string Id { get => $@"custom:{this.Name}"; set { } }
		public string Container { get => "custom"; set { } }
		public string Name { get; set; }
	}
}
