// Stand-in for the engine's UnityEngine.WWWForm (Unity): form fields sent as application/x-www-form-urlencoded,
// or as multipart/form-data once binary data is added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;

namespace UnityEngine
{
	public class WWWForm
	{
		readonly List<(string name, byte[] value, string fileName, string type)> fields = new List<(string, byte[], string, string)>();
		readonly string boundary = Guid.NewGuid().ToString("N");
		bool containsFiles;

		public void AddField(string fieldName, string value) =>
			fields.Add((fieldName, Encoding.UTF8.GetBytes(value), null, "text/plain; charset=\"utf-8\""));

		public void AddField(string fieldName, int i) => AddField(fieldName, i.ToString());

		public void AddBinaryData(string fieldName, byte[] contents, string fileName = null, string mimeType = null)
		{
			containsFiles = true;
			// Unity names an unnamed file after its field with ".dat" and types PNG contents as
			// image/png; here it is always file.dat and application/octet-stream.
			fields.Add((fieldName, contents, fileName ?? "file.dat", mimeType ?? "application/octet-stream"));
		}

		public Dictionary<string, string> headers => new Dictionary<string, string>
		{
			["Content-Type"] = containsFiles ? "multipart/form-data; boundary=\"" + boundary + "\"" : "application/x-www-form-urlencoded"
		};

		public byte[] data
		{
			get
			{
				var body = new MemoryStream();
				void Write(string s) { byte[] b = Encoding.UTF8.GetBytes(s); body.Write(b, 0, b.Length); }
				for (int i = 0; i < fields.Count; i++)
				{
					var f = fields[i];
					if (containsFiles)
					{
						Write("--" + boundary + "\r\nContent-Type: " + f.type + "\r\nContent-disposition: form-data; name=\"" + f.name + "\"");
						if (f.fileName != null) Write("; filename=\"" + f.fileName + "\"");
						Write("\r\n\r\n");
						body.Write(f.value, 0, f.value.Length);
						Write("\r\n");
					}
					else
					{
						if (i > 0) Write("&");
						Write(WebUtility.UrlEncode(f.name) + "=" + WebUtility.UrlEncode(Encoding.UTF8.GetString(f.value)));
					}
				}
				if (containsFiles) Write("--" + boundary + "--\r\n");
				return body.ToArray();
			}
		}
	}
}
