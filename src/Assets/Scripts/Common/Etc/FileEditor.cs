/*
 * Writes an object to an XML file with XmlSerializer and then imports that file through
 * Editor.ImportAsset. Reads an object back from a TextAsset's bytes.
 */
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Assets.Scripts.Platforms;
using UnityEngine;

namespace Assets.Scripts.Common.Etc
{
	public static class FileEditor
	{
		public static void SaveToXml<T>(T obj, string path) where T : class
		{
			using (var writer = new StreamWriter(path))
			{
				var serializer = new XmlSerializer(typeof(T));
				serializer.Serialize(writer, obj);
			}

			Editor.ImportAsset(path);
		}

		public static T LoadFromXml<T>(TextAsset xmlAsset) where T : class
		{
			if (xmlAsset == null)
			{
				return null;
			}

			using (var stream = new MemoryStream(xmlAsset.bytes))
			{
				// DTD processing is prohibited and no resolver is set, so a document containing a
				// DTD throws instead of loading.
				var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
				using (var reader = XmlReader.Create(stream, settings))
				{
					var serializer = new XmlSerializer(typeof(T));
					// The as cast gives null when the result is not a T.
					return serializer.Deserialize(reader) as T;
				}
			}
		}
	}
}
