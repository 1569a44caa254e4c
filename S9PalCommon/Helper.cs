/*
 * Static utilities shared by the library and settings code: binary serialization to and from files
 * through a binder that resolves types by assembly short name, multi-pattern file search, MD5
 * hashing to lowercase hex, and stripping characters unusable in file names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace S9PalCommon
{
	public static class Helper
	{
		/// <summary>
		/// Used for both reading and writing. When a stored type name does not resolve as written,
		/// it finds a loaded assembly with the same short name (text before the first comma) and
		/// takes the type from there, so version, culture and key parts of the name are ignored; it
		/// returns null if that assembly lacks the type.
		/// </summary>
		private sealed class VersionAgnosticSerializationBinder : SerializationBinder
		{
			public override Type BindToType(string assemblyName, string typeName)
			{
				Type type = Type.GetType(Assembly.CreateQualifiedName(assemblyName, typeName));

				if (type == null)
				{
					string assemblyShortName = assemblyName.Split(',').FirstOrDefault();

					if (string.IsNullOrEmpty(assemblyShortName))
						throw new InvalidOperationException("Cannot retrieve assembly name from string '" + assemblyName + "'");

					Assembly matchingAssembly = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(assembly => assembly.GetName().Name.Equals(assemblyShortName));
					if (matchingAssembly == null)
						throw new InvalidOperationException("The requested assembly '" + assemblyShortName + "' was not found");

					type = matchingAssembly.GetType(typeName);
				}
				return type;
			}
		}

		public static T DeserializeObject<T>(string fileName)
		{
			T objectToDeserialize = default(T);
			Stream stream = null;

			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Binder = new VersionAgnosticSerializationBinder();

			try
			{
				// FileMode.Open throws on a missing file; the stream is closed in finally whether
				// or not deserialization succeeds.
				stream = File.Open(fileName, FileMode.Open);
				objectToDeserialize = (T)formatter.Deserialize(stream);
			}
			finally
			{
				if (stream != null)
					stream.Close();
			}

			return objectToDeserialize;
		}

		public static string[] GetFilesWithMultiplePatterns(string path, string searchPattern, SearchOption searchOption)
		{
			// All spaces are removed before splitting, e.g. "*.mp3; *.flac" gives "*.mp3" and
			// "*.flac", so patterns cannot contain spaces. Results are joined in pattern order,
			// and a file matching two patterns is listed twice.
			string[] patterns = searchPattern.Replace(" ", "").Split(';');
			List<string> fileList = new List<string>();

			foreach (string pattern in patterns)
				fileList.AddRange(Directory.GetFiles(path, pattern, searchOption));

			return fileList.ToArray();
		}

		public static string GetHashValue(byte[] data)
		{
			// MD5's 16 bytes become 32 lowercase hex characters.
			MD5 md5 = new MD5CryptoServiceProvider();
			return ConvertByteArrayToString(md5.ComputeHash(data));
		}

		public static string RemoveInvalidFileNameCharacters(string str)
		{
			// Removes " % * / . : ; < = > ? [ \ ] | and then trims; e.g. "Vol. 2: Live " becomes
			// "Vol 2 Live". Null stays null.
			return (str == null) ? null : Regex.Replace(str, "[\"%\\*/.:;<=>\\?\\[\\\\\\]\\|]", "").Trim();
		}

		public static void SerializeObject<T>(string fileName, object objectToSerialize)
		{
			Stream serializeStream = null;
			bool retrySerialize = false;

			BinaryFormatter formatter = new BinaryFormatter();
			formatter.Binder = new VersionAgnosticSerializationBinder();

			do
			{
				try
				{
					// FileMode.Create truncates an existing file. If the folder is missing it is
					// created and the write retried; the cast to T throws if the object is not a
					// T.
					serializeStream = File.Open(fileName, FileMode.Create);
					formatter.Serialize(serializeStream, (T)objectToSerialize);
					retrySerialize = false;
				}
				catch (DirectoryNotFoundException)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(fileName));
					retrySerialize = true;
				}
				finally
				{
					if (serializeStream != null)
						serializeStream.Close();
				}
			} while (retrySerialize);
		}

		/// <summary>
		/// Two lowercase hex digits per byte, e.g. 10 becomes "0a".
		/// </summary>
		private static string ConvertByteArrayToString(byte[] byteArray)
		{
			StringBuilder stringBuilder = new StringBuilder(byteArray.Length * 2);
			foreach (byte b in byteArray)
			{
				stringBuilder.AppendFormat("{0:x2}", b);
			}
			return stringBuilder.ToString();
		}

	}
}
