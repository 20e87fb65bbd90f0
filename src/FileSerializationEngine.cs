using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

/// <summary>
/// Stores each dictionary as one JSON file on disk. Values are written so that Load hands back the
/// types the readers cast to: whole numbers come back as int (long when too big), numbers written
/// from float or double always carry a '.' or an exponent and come back as float, enums are written
/// as their names (the readers use "as string" and Enum.Parse, and cast to int first where they
/// want a number), nested dictionaries come back as Dictionary&lt;string, object&gt; and lists as
/// List&lt;object&gt;.
/// </summary>
public class FileSerializationEngine : ISerializationEngine
{
	public void Save(string path, Dictionary<string, object> dict)
	{
		string folder = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(folder))
		{
			Directory.CreateDirectory(folder);
		}

		using (var stream = new MemoryStream())
		{
			using (var writer = new Utf8JsonWriter(stream))
			{
				WriteValue(writer, dict);
			}
			File.WriteAllBytes(path, stream.ToArray());
		}
	}

	/// <summary>
	/// Returns null when the file does not exist.
	/// </summary>
	public Dictionary<string, object> Load(string path)
	{
		if (!File.Exists(path))
		{
			return null;
		}

		using (JsonDocument document = JsonDocument.Parse(File.ReadAllBytes(path)))
		{
			return ReadValue(document.RootElement) as Dictionary<string, object>;
		}
	}

	public void Delete(string path)
	{
		if (File.Exists(path))
		{
			File.Delete(path);
		}
	}

	public bool FileExists(string path)
	{
		return File.Exists(path);
	}

	public SerializationTypes GetSerializationType()
	{
		return SerializationTypes.File;
	}

	#region Writing

	private static void WriteValue(Utf8JsonWriter writer, object value)
	{
		if (value == null)
		{
			writer.WriteNullValue();
		}
		else if (value is string)
		{
			writer.WriteStringValue((string)value);
		}
		else if (value is bool)
		{
			writer.WriteBooleanValue((bool)value);
		}
		else if (value is Enum)
		{
			writer.WriteStringValue(value.ToString());
		}
		else if (value is float || value is double || value is decimal)
		{
			writer.WriteRawValue(FormatFraction(value));
		}
		else if (value is int || value is long || value is short || value is byte
		         || value is uint || value is ulong || value is ushort || value is sbyte)
		{
			writer.WriteRawValue(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
		else if (value is IDictionary)
		{
			writer.WriteStartObject();
			foreach (DictionaryEntry entry in (IDictionary)value)
			{
				writer.WritePropertyName(Convert.ToString(entry.Key, CultureInfo.InvariantCulture));
				WriteValue(writer, entry.Value);
			}
			writer.WriteEndObject();
		}
		else if (value is IEnumerable)
		{
			writer.WriteStartArray();
			foreach (object item in (IEnumerable)value)
			{
				WriteValue(writer, item);
			}
			writer.WriteEndArray();
		}
		else
		{
			throw new NotSupportedException("Cannot save a value of type " + value.GetType().Name + " as JSON.");
		}
	}

	/// <summary>
	/// A float that happens to be whole (2.0f) is written "2.0", so that it is read back as a float
	/// and not as an int.
	/// </summary>
	private static string FormatFraction(object value)
	{
		double number = Convert.ToDouble(value, CultureInfo.InvariantCulture);
		if (double.IsNaN(number) || double.IsInfinity(number))
		{
			throw new NotSupportedException("Cannot save " + number + " as a JSON number.");
		}

		string text = value is float
			? ((float)value).ToString("R", CultureInfo.InvariantCulture)
			: Convert.ToString(value, CultureInfo.InvariantCulture);
		if (text.IndexOfAny(new char[] { '.', 'E', 'e' }) < 0)
		{
			text += ".0";
		}
		return text;
	}

	#endregion

	#region Reading

	private static object ReadValue(JsonElement element)
	{
		switch (element.ValueKind)
		{
			case JsonValueKind.Object:
				var dict = new Dictionary<string, object>();
				foreach (JsonProperty property in element.EnumerateObject())
				{
					dict[property.Name] = ReadValue(property.Value);
				}
				return dict;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (JsonElement item in element.EnumerateArray())
				{
					list.Add(ReadValue(item));
				}
				return list;
			case JsonValueKind.String:
				return element.GetString();
			case JsonValueKind.Number:
				return ReadNumber(element.GetRawText());
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	private static object ReadNumber(string text)
	{
		if (text.IndexOfAny(new char[] { '.', 'E', 'e' }) >= 0)
		{
			return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
		}

		int intValue;
		if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out intValue))
		{
			return intValue;
		}

		long longValue;
		if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out longValue))
		{
			return longValue;
		}

		return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
	}

	#endregion
}
