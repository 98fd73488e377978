using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;
using Sage.PL.SDrive.Defs;

namespace Sage.PL.SmfDrive
{
	public class FileAttributes : IAttributes
	{
		public string NIP { get; set; }
		public int CompanyId { get; set; }
		public short DocTypeId { get; set; }
		public DateTime DocumentDate { get; set; }
		public string DocumentNumber { get; set; }
		public DocumentKind DocumentType { get; set; }
		public string FileDescription { get; set; }
		public string FileName { get; set; }
		public Guid GuidId { get; set; }
		public bool HasElectronicForm { get; set; }
		public int Id { get; set; }
		public string Originalname { get; set; }
		public DocumentState State { get; set; }
		public int Version { get; set; }
		public int VersionAccepted { get; set; }

		#region Serializacja obiektu na plik

		/// <summary>
		/// Reads the bytes as UTF-8; use the overload when another encoding wrote them.
		/// </summary>
		static public FileAttributes DeserializeFromByteArray(byte[] content)
		{
			return DeserializeFromByteArray(content, Encoding.UTF8);
		}

		static public FileAttributes DeserializeFromByteArray(byte[] content, Encoding encoding)
		{
			// Null, empty or unparsable content yields null rather than an exception, so callers
			// must check for null.
			if (content != null && content.Length > 0)
			{
				string jsonString = encoding.GetString(content);
				if (!string.IsNullOrEmpty(jsonString))
				{
					try
					{
						return JsonConvert.DeserializeObject<FileAttributes>(jsonString);
					}
					catch(Exception)
					{ }
				}
			}
			return null;
		}

		public string SerializeToFile()  
		{  
			return SerializeToFile(Encoding.UTF8);  
		}  

		/// <summary>
		/// Returns the path of a new temp file holding the JSON, or an empty string if writing
		/// fails.
		/// </summary>
		public string SerializeToFile(Encoding encoding)  
		{  
			try
			{
				string tempPath = Path.Combine(Path.GetTempPath(), Path.GetTempFileName());
				File.WriteAllBytes(tempPath, SerializeToByteArray(encoding));
				return tempPath;
			}
			catch(Exception)
			{ }
			return string.Empty;
		}

		/// <summary>
		/// The bytes the file variant writes, so the two forms stay interchangeable for a given encoding.
		/// </summary>
		public byte[] SerializeToByteArray(Encoding encoding)
		{
			string json = JsonConvert.SerializeObject(this);
			if(!string.IsNullOrEmpty(json))
				return encoding.GetBytes(json);
			return new byte[0];
		}

		public byte[] SerializeToByteArray()
		{
			return SerializeToByteArray(Encoding.UTF8);
		}

		/// <summary>
		/// Zwraca wielkość tablicy bajtów z informacjami o obiekcie w wybranym kodowaniu znaków.
		/// </summary>
		/// <param name="encoding">Kodowanie znaków.</param>
		/// <returns>Rozmiar tablicy bajtów z informacjami o obiekcie.</returns>
		public int GetContentLength(Encoding encoding)
		{
			// Serializes the whole object on each call, so the length always matches the bytes a
			// following SerializeToByteArray produces.
			return SerializeToByteArray(encoding).Length;
		}

		/// <summary>
		/// Zwraca wielkość tablicy bajtów z informacjami o obiekcie w kodowaniu domyślnym.
		/// </summary>
		/// <returns>Rozmiar tablicy bajtów z informacjami o obiekcie.</returns>
		public int GetContentLength()
		{
			return GetContentLength(Encoding.UTF8);
		}

		#endregion

		public Guid DocumentArchiveUUID { get; set; }

		public Guid DocumentInfoArchiveUUID { get; set; }
	}
}
