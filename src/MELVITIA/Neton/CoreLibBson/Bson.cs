/*
 * Converts objects to and from a BSON-style binary layout over BinaryWriter and BinaryReader,
 * using reflection over public properties. Serialize walks an object's readable properties through
 * SerializeProperty, which picks a type code per value and recurses into SerializeObject,
 * SerializeList or SerializeDictionary; each of these writes a length placeholder first and
 * patches it after the body. Deserialize reads the same layout back, either straight into a given
 * type's settable properties, or, with no type, into a Dictionary<string, object> that
 * ParseDictionaryToObject, ParseProperty and ParseListToList then map onto a type named by its
 * "@customType" entry. Both directions share one static instance that holds no state.
 */
namespace MELVITIA.Neton.CoreLibBson {
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Reflection;
using System.Diagnostics;

/// <summary>
///
/// BSON, short for Binary JSON, is a binary-encoded serialization of JSON-like documents.
/// Like JSON. BSON supports the embedding of documents and arrays within other documents and arrays.
/// BSON also contains extensions that allow representation of data types that are not part
/// of the JSON spec.
/// 
/// The BSON encoding of a JSON document is roughly the same size
/// For reference:
///     http://www.json.org
///     http://www.mongodb.org/display/DOCS/BSON
/// 
/// </summary>
public class Bson
{
	/// <summary>
	/// Element type codes follow the BSON element types; TERMINATOR (zero) ends documents and
	/// element names and is also written as the binary subtype byte.
	/// </summary>
	public const byte TERMINATOR = 0x00;
	public const byte TYPE_BOOLEAN = 0x08;
	public const byte TYPE_INT32 = 0x10;
	public const byte TYPE_INT64 = 0x12;
	public const byte TYPE_DOUBLE = 0x01;
	public const byte TYPE_STRING = 0x02;
	public const byte TYPE_BINARY = 0x05;
	public const byte TYPE_UTCDATE = 0x09;
	public const byte TYPE_ARRAY = 0x04;
	public const byte TYPE_OBJECT = 0x03;
	public const byte TYPE_NULL = 0x0A;

	/// <summary>
	/// The only instance used by the static Serialize and Deserialize; Bson has no fields besides
	/// constants, so sharing it carries no state between calls.
	/// </summary>
	private static readonly Bson _INSTANCE = new Bson();

	public Bson()
	{
	}

	public static object Deserialize(System.Type type, BinaryReader reader)
	{
		return _INSTANCE.DeserializeObject(type, reader);
	}

	/// <summary>
	/// Fills a new instance of type element by element: each loop reads a type code, then the
	/// element name, then hands the payload to DeserializeProperty with the matching property's
	/// type so enums, floats, DateTimes and nested types come back converted.
	/// </summary>
	private object DeserializeObject(System.Type type, BinaryReader reader)
	{
		if (type == null || type == typeof(object))
		{
			return DeserializeObjectAnon(reader);
		}
		// The document length is read only to move past it; the loop relies on the closing zero
		// byte, not on this count, to find the end.
		int length = reader.ReadInt32();

		// Requires a public parameterless constructor on type; otherwise CreateInstance throws
		// before any element is read.
		object item = System.Activator.CreateInstance(type);

		byte ignore = 0;
		while((ignore = reader.ReadByte()) != TERMINATOR)
		{
			string name = DeserializeCString(reader);
			// Lookup is by exact, case-sensitive public property name.
			PropertyInfo property = type.GetProperty(name);

			if(property != null)
			{
				property.SetValue(item, DeserializeProperty(ignore, property.PropertyType, reader), null);
			}
			else
			{
				// Elements with no matching property are still read and discarded so the reader
				// stays aligned on the next type code.
				DeserializeProperty(ignore, null, reader);
			}
		}
		return item;
	}

	private object DeserializeObjectAnon(BinaryReader reader)
	{
		Dictionary<string, object> dict = (Dictionary<string, object>)DeserializeDictionary(typeof(Dictionary<string, object>), reader);
        System.Type type = null;
        if(dict.ContainsKey("@customType"))
        {
            string typeName = (string)dict["@customType"];
            LoggerSingleton<NetonLogger>.Debug("[BsonDeserializer] @customType included in response (for deserialization from Dictionary): " + typeName);
            LoggerSingleton<NetonLogger>.Debug("[BsonDeserializer] Checking type to assembly mapping for (CGS) registered types");
            if(NetonClient.Instance.typeAssemblies.ContainsKey(typeName))
            {
                type = System.Type.GetType(NetonClient.Instance.typeAssemblies[typeName]);
                LoggerSingleton<NetonLogger>.Debug("[BsonDeserializer] found the type in assembly mapping: " + type.AssemblyQualifiedName);
            }
            else
            {
                type = Type.GetType(typeName);
                // A type that resolves but does not implement IJsonSerializable is rejected here
                // and falls through to the assembly scan, which applies the same test.
                if (type != null && !typeof(IJsonSerializable).IsAssignableFrom(type))
                {
                    type = null;
                }
                if (type != null)
                {
                    LoggerSingleton<NetonLogger>.Debug("[BsonDeserializer] found the type directly from @customType string.");
                }
                else
                {
                    LoggerSingleton<NetonLogger>.Warn("[BsonDeserializer] type not found in assembly mapping or directly from @customType, checking all assemblies..");
                    int assemblyCount = 0;
                    foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                    {
                        assemblyCount++;
                        // The scan stops at the first assembly whose type of that name implements
                        // IJsonSerializable; a match that fails the test is cleared so the loop
                        // cannot end on it.
                        type = assembly.GetType(typeName);
                        if (type != null && typeof(IJsonSerializable).IsAssignableFrom(type))
                        {
                            LoggerSingleton<NetonLogger>.Debug("[BsonDeserializer] found the type in assembly: " + assembly);
                            break;
                        }
                        type = null;
                    }
                    LoggerSingleton<NetonLogger>.Debug("[BsonDeserializer] Checked for @customType in " + assemblyCount + " assemblies");
                }
            }
        }
        return ParseDictionaryToObject(type, dict);
	}

	/// <summary>
	/// Null, object or Dictionary&lt;string, object&gt; targets get the dictionary back unchanged.
	/// Dictionary targets receive every entry with values converted to the second generic argument;
	/// other targets get each key copied into the public property of that exact name, and keys
	/// without a property are dropped.
	/// </summary>
	private object ParseDictionaryToObject(System.Type type, Dictionary<string, object> dict)
	{
		if(type == null || type == typeof(object) || type == typeof(Dictionary<string, object>))
        {
			return dict; // anonymous type
        }

		object item = null;

		item = System.Activator.CreateInstance(type);

        if (typeof(System.Collections.IDictionary).IsAssignableFrom(type))
        {
            // A non-generic dictionary type leaves valueType null, so ParseProperty returns nested
            // values in their raw dictionary or list form.
            System.Type valueType = type.IsGenericType ? type.GetGenericArguments()[1] : null;
            foreach (KeyValuePair<string, object> entry in dict)
            {
                ((IDictionary)item).Add(entry.Key, ParseProperty(valueType, entry.Value));
            }
        }
        else
        {
            if (dict != null)
            {
                System.Collections.IDictionaryEnumerator iter = dict.GetEnumerator();
                // Entries are walked through the non-generic enumerator, advancing once per
                // counted entry.
                for (var i = 0; i < dict.Count; i++)
                {
                    iter.MoveNext();
		    	    PropertyInfo property = type.GetProperty((string)iter.Entry.Key);

		    	    if(property != null )
		    	    {
		    	    	// Double values read from TYPE_DOUBLE are narrowed before assignment,
		    	    	// since a boxed double cannot be set on a float property; e.g. 0.1 becomes
		    	    	// 0.1f. The cast requires the stored value to be a boxed double.
		    	    	if(property.PropertyType == typeof(float))
		    	    	{
		    	    		double dubble = (double)iter.Value;
		    	    		float flewt = (float)dubble;
		    	    		property.SetValue(item, ParseProperty(property.PropertyType, flewt), null);
		    	    	}
		    	    	else
		    	    	{
		    		        property.SetValue(item, ParseProperty(property.PropertyType, iter.Entry.Value), null);
		    	    	}
		    	    }
                }
            }
        }

		return item;
	}

	/// <summary>
	/// Converts one value from the untyped tree toward type: nested dictionaries and lists recurse,
	/// strings become enum members for enum types, longs become local DateTimes for DateTime, and
	/// doubles become floats for float. Anything else is returned as read.
	/// </summary>
	private object ParseProperty(System.Type type, object obj)
	{
		if(obj != null)
		{
			if(obj.GetType() == typeof(Dictionary<string, object>))
			{
				return ParseDictionaryToObject(type, (Dictionary<string, object>)obj);
			}
			else if(obj.GetType() == typeof(List<object>))
			{
				return ParseListToList(type, (List<object>)obj);
			}
			else if(obj.GetType() == typeof(string))
			{
				if(type != null && type.IsEnum)
				{
                    // Enum names are matched ignoring case, so "red" and "Red" parse to the same
                    // member; a name that matches no member makes Enum.Parse throw.
                    return Enum.Parse(type, (string)obj, true);
				}
			}
			else if(obj.GetType() == typeof(long) && type != null && type == typeof(DateTime))
			{
                // The long is taken as milliseconds since the Unix epoch; e.g. 86400000 gives
                // 1970-01-02 00:00 UTC, returned in local time.
                return ConvertUnixTimestampToDateTime((long)obj);
			}
			else if(obj.GetType() == typeof(double) && type == typeof(float))
			{
				return (float)(double)obj;
			}
		}
		return obj;
	}

	/// <summary>
	/// Generic lists and arrays give an element type, so nested dictionaries inside them become
	/// typed elements.
	/// </summary>
	private object ParseListToList(System.Type type, List<object> list)
	{
		// No element type is known for these targets, so the list is handed back as is.
		if (type == null || type == typeof(object) || type == typeof(List<object>))
		{
			return list;
		}
		
		IList item = null;
		
		// Arrays cannot grow, so elements are gathered in an ArrayList and copied into a typed
		// array at the end.
		if (type.IsArray)
		{
			item = new ArrayList();
		}
		else if (typeof(IList).IsAssignableFrom(type))
		{
			item = (IList)System.Activator.CreateInstance(type);
		}
		else
		{
			// Targets that are neither arrays nor IList implementations, such as IEnumerable<T>,
			// get the raw List<object>.
			return list;
		}

		System.Type subType = null;
		if(type.IsGenericType)
		{
			// For generic lists the first generic argument is the element type; a non-generic
			// IList leaves subType null and elements stay raw.
			subType = type.GetGenericArguments()[0];
		}
		else if(type.IsArray)
		{
			subType = type.GetElementType();
		}

		for(int i = 0; i < list.Count; i++)
		{
			item.Add(ParseProperty(subType, list[i]));	
		}

		// ToArray with the element type builds e.g. an int[] from boxed ints; an element that
		// cannot be cast to that type makes the copy throw.
		return type.IsArray ? ((ArrayList)item).ToArray(type.GetElementType()) : item;
	}

	/// <summary>
	/// Reads a BSON array, whose elements are stored like document elements with their index as the
	/// name.
	/// </summary>
	private object DeserializeList(System.Type type, BinaryReader reader)
	{
		// The length prefix is skipped; the zero type code ends the loop.
		reader.ReadInt32();
		
		IList item = null;

		if(type != null && type.IsArray)
		{
			item = new ArrayList();
		}
		else if(type != null && typeof(IList).IsAssignableFrom(type))
		{
			item = (IList)System.Activator.CreateInstance(type);
		}
		else
		{
			// With no target type, or one that is not a list, elements go into a List<object>,
			// which ParseProperty later recognises as a nested list.
			item = new List<object>();
		}

        System.Type subType = null;
		if(type != null && type.IsGenericType)
		{
			subType = type.GetGenericArguments()[0];
		}
		else if(type != null && type.IsArray)
		{
			subType = type.GetElementType();
		}

		byte ignore = 0;
		while((ignore = reader.ReadByte()) != TERMINATOR)
		{
			// Index names ("0", "1", ...) are read and discarded; elements keep stream order.
			DeserializeCString(reader);
			item.Add(DeserializeProperty(ignore, subType, reader));
		}
		return type != null && type.IsArray ? ((ArrayList)item).ToArray(type.GetElementType()) : item;
	}

	private object DeserializeDictionary(System.Type type, BinaryReader reader)
	{
		reader.ReadInt32();
		
		IDictionary item = (IDictionary)System.Activator.CreateInstance(type);

		System.Type subType = null;
		if(type.IsGenericType)
		{
			subType = type.GetGenericArguments()[1];
		}
		
		byte ignore = 0;
		while((ignore = reader.ReadByte()) != TERMINATOR)
		{
			string cstring = DeserializeCString(reader);
			// For Dictionary types, a name repeated within one document makes Add throw.
			item.Add(cstring, DeserializeProperty(ignore, subType, reader));
		}
		return item;	
	}
	
	/// <summary>
	/// Reads the payload for a type code the caller has already consumed, using requiredType to
	/// convert where needed. Codes outside this switch return null without reading any payload
	/// bytes.
	/// </summary>
	private object DeserializeProperty(int type, System.Type requiredType, BinaryReader reader)
	{
		switch(type)
		{
		case TYPE_NULL:
			return null;
		case TYPE_INT64:
			object obj = DeserializeInt64(reader);
			// An Int64 aimed at a DateTime target is treated as Unix milliseconds, the same
			// encoding SerializeUTCDate writes.
			if(requiredType != null && requiredType == typeof(DateTime))
			{
				return ConvertUnixTimestampToDateTime(Convert.ToInt64(obj));
			}

			return obj;
		case TYPE_INT32:
			// Int32 values come back as boxed int; SerializeProperty also writes Int16 and byte
			// values under this code.
			return DeserializeInt32(reader);
		case TYPE_DOUBLE:
			// Only a float requiredType gives a float. Untyped values are kept as doubles.
			if(requiredType == typeof(float))
			{
				return DeserializeFloat(reader);
			}
			else
			{
				return DeserializeDouble(reader);
			}
		case TYPE_BOOLEAN:
			return DeserializeBoolean(reader);
		case TYPE_STRING:
			string str = DeserializeString(reader);
			
			// Enums are written as member names, so strings read for an enum target are parsed
			// back, ignoring case.
			if(requiredType != null && requiredType.IsEnum)
			{
				return Enum.Parse(requiredType, str, true);
			}
			return str;
		case TYPE_BINARY:
			return DeserializeBinary(reader);
		case TYPE_UTCDATE:
			return DeserializeUTCDate(reader);
		case TYPE_ARRAY:
			return DeserializeList(requiredType, reader);
		case TYPE_OBJECT:
			// requiredType may be null here; IsAssignableFrom then returns false and the document
			// is read untyped.
			if(typeof(IDictionary).IsAssignableFrom(requiredType))
			{
				return DeserializeDictionary(requiredType, reader);
			}
			else
			{
				return DeserializeObject(requiredType, reader);
			}
		default:
			return null;
		}
	}

	private bool DeserializeBoolean(BinaryReader reader)
	{
		return reader.ReadBoolean();
	}

	private byte DeserializeByte(BinaryReader reader)
	{
		return reader.ReadByte();
	}

	private int DeserializeInt32(BinaryReader reader)
	{
		return reader.ReadInt32();
	}

	private long DeserializeInt64(BinaryReader reader)
	{
		return reader.ReadInt64();
	}

	private double DeserializeDouble(BinaryReader reader)
	{
		return reader.ReadDouble();
	}

	private float DeserializeFloat(BinaryReader reader)
	{
		double dubble = DeserializeDouble(reader);
		float flewt = (float)dubble;

		return flewt;
	}

	/// <summary>
	/// The length counts the trailing zero byte: "hi" is stored as 3, then 'h', 'i', 0, so length -
	/// 1 bytes are decoded and the zero is consumed separately.
	/// </summary>
	private string DeserializeString(BinaryReader reader)
	{
		int length = reader.ReadInt32();
		byte[] bytes = reader.ReadBytes(length - 1);
		reader.ReadByte();

        UTF8Encoding encoding = new UTF8Encoding();
		return encoding.GetString(bytes);
	}

	/// <summary>
	/// Element names end at the first zero byte and are decoded as ASCII, so bytes above 0x7F come
	/// back as '?'.
	/// </summary>
	private string DeserializeCString(BinaryReader reader)
	{
        System.Collections.ArrayList buffer = new System.Collections.ArrayList();
		byte b = 0;
		while((b = reader.ReadByte()) != TERMINATOR)
		{
			buffer.Add(b);
		}

        ASCIIEncoding encoding = new ASCIIEncoding();
		return encoding.GetString((byte[])buffer.ToArray(typeof(byte)));
	}

	/// <summary>
	/// Binary payloads are a 4-byte length, one subtype byte that is read and ignored, then the
	/// bytes themselves.
	/// </summary>
	private byte[] DeserializeBinary(BinaryReader reader)
	{
		int length = reader.ReadInt32();
		reader.ReadByte();
		return reader.ReadBytes(length);
	}

	private DateTime DeserializeUTCDate(BinaryReader reader)
	{
		long date = reader.ReadInt64();
		
		return ConvertUnixTimestampToDateTime(date);
	}
	
	/// <summary>
	/// Writes obj as one document at the writer's current position. The stream must support
	/// seeking, because every document and array length is patched in after its body is written.
	/// </summary>
	public static void Serialize(object obj, BinaryWriter writer)
	{
		_INSTANCE.SerializeObject(obj, writer);
	}

	private void SerializeObject(object obj, BinaryWriter writer)
	{
		int start = 0;
		long startPosition = writer.BaseStream.Position;
		writer.Write(start);

		PropertyInfo[] properties = obj.GetType().GetProperties();
		foreach(PropertyInfo property in properties)
		{
			if(property.CanRead)
			{
				SerializeProperty(property.Name, property.GetValue(obj, null), writer);
			}
		}
        // Add @customType for easy decode on the server
        if (obj is IJsonSerializable)
        {
            LoggerSingleton<NetonLogger>.Debug("[BsonSerializer] @customType appended to request (for CGS use): " + obj.GetType().Name);
            // Only the short type name is written, without namespace or assembly;
            // DeserializeObjectAnon resolves it through NetonClient's type-assembly map or by type
            // lookups.
            SerializeProperty("@customType", obj.GetType().Name, writer);
        }

        long endPosition = writer.BaseStream.Position;

		// start becomes the byte count from the prefix to here, prefix included. Seeking back by
		// it lands on the prefix, which gets start + 1 to count the zero byte still to come;
		// seeking start - 4 from just past the prefix returns to the end. E.g. an empty object:
		// start is 4, the prefix becomes 5, and the bytes are 05 00 00 00 00.
		start = (int)(endPosition - startPosition);
		writer.Seek(-start, SeekOrigin.Current);
		writer.Write(start + 1);
		writer.Seek(start - 4, SeekOrigin.Current);
		writer.Write(TERMINATOR);
	}

	/// <summary>
	/// Writes an array as a document whose names are the element indexes "0", "1", ...; a null list
	/// still gives an empty 5-byte array.
	/// </summary>
	private void SerializeList(System.Collections.IList list, BinaryWriter writer)
	{
		int start = 0;
		long startPosition = writer.BaseStream.Position;
		writer.Write(start);
		
		if(list != null)
        {
			for(int i = 0; i < list.Count; i++)
			{
				SerializeProperty(string.Empty + i, list[i], writer);
			}
		}
		
		long endPosition = writer.BaseStream.Position;
		
		start = (int)(endPosition - startPosition);

		writer.Seek(-start, SeekOrigin.Current);
		writer.Write(start + 1);
		writer.Seek(start - 4, SeekOrigin.Current);
		writer.Write(TERMINATOR);
	}

	private void SerializeDictionary(IDictionary dictionary, BinaryWriter writer)
	{
		int start = 0;
		long startPosition = writer.BaseStream.Position;
		writer.Write(start);

		foreach (DictionaryEntry entry in dictionary)
		{
			// Keys become names through string concatenation, so a key of 5 is written as "5".
			SerializeProperty(string.Empty + entry.Key, entry.Value, writer);
		}

		long endPosition = writer.BaseStream.Position;
		
		start = (int)(endPosition - startPosition);
		
		writer.Seek(-start, SeekOrigin.Current);
		writer.Write(start + 1);
		writer.Seek(start - 4, SeekOrigin.Current);
		writer.Write(TERMINATOR);
	}

	/// <summary>
	/// The order of tests matters: enums are caught before the reference-type checks and written by
	/// name, byte[] is caught before the general array test so it becomes binary rather than an
	/// array, and a value matching none of the tests is written as a nested document of its public
	/// readable properties.
	/// </summary>
	private void SerializeProperty(string name, object value, BinaryWriter writer)
	{
		if(value == null)
		{
			writer.Write(TYPE_NULL);
			SerializeCString(name, writer);
		}
		else if(value is Int64)
		{
			writer.Write(TYPE_INT64);
			SerializeCString(name, writer);
			SerializeInt64((long)value, writer);
		}
		else if(value is Int32 || value is Int16 || value is byte)
		{
			writer.Write(TYPE_INT32);
			SerializeCString(name, writer);
			SerializeInt32(Convert.ToInt32(value), writer);
		}
		else if(value is Double)
		{
			writer.Write(TYPE_DOUBLE);
			SerializeCString(name, writer);
			SerializeDouble((Double)value, writer);
		}
		else if(value is Single)
		{
			// Single is widened to double on the wire; reading into a float property narrows it
			// again.
			writer.Write(TYPE_DOUBLE);
			SerializeCString(name, writer);
			SerializeDouble((Single)value, writer);
		}
		else if(value is Boolean)
		{
			writer.Write(TYPE_BOOLEAN);
			SerializeCString(name, writer);
			SerializeBoolean((Boolean)value, writer);
		}
		else if(value is string)
		{
			writer.Write(TYPE_STRING);
			SerializeCString(name, writer);
			SerializeString((string)value, writer);
		}
		else if(value.GetType().IsEnum)
		{
			writer.Write(TYPE_STRING);
			SerializeCString(name, writer);
			SerializeString(Enum.GetName(value.GetType(), value), writer);
		}
		else if(value is byte[])
		{
			writer.Write(TYPE_BINARY);
			SerializeCString(name, writer);
			SerializeBinary((byte[])value, writer);
		}
		else if(value is DateTime)
		{
			writer.Write(TYPE_UTCDATE);
			SerializeCString(name, writer);
			SerializeUTCDate((DateTime)value, writer);
		}
		else if(value.GetType().IsArray)
		{
			writer.Write(TYPE_ARRAY);
			SerializeCString(name, writer);
			SerializeList((Array)value, writer);
		}
		else if(value is IList)
		{
			writer.Write(TYPE_ARRAY);
			SerializeCString(name, writer);
			SerializeList((IList)value, writer);
		}
		else if(value is IDictionary)
		{
			writer.Write(TYPE_OBJECT);
			SerializeCString(name, writer);
			SerializeDictionary((IDictionary)value, writer);
		}
		else
		{
			writer.Write(TYPE_OBJECT);
			SerializeCString(name, writer);
			SerializeObject(value, writer);
		}
	}

	private void SerializeBoolean(Boolean num, BinaryWriter writer)
	{
		writer.Write(num);
	}
	
	private void SerializeByte(byte num, BinaryWriter writer)
	{
		writer.Write(num);
	}
	
	private void SerializeInt32(Int32 num, BinaryWriter writer)
	{
		writer.Write(num);
	}
	
	private void SerializeInt64(Int64 num, BinaryWriter writer)
	{
		writer.Write(num);
	}
	
	private void SerializeDouble(Double num, BinaryWriter writer)
	{
		writer.Write(num);
	}

	/// <summary>
	/// The length prefix counts the UTF-8 bytes plus the closing zero; e.g. "é" is 2 bytes and gets
	/// a prefix of 3.
	/// </summary>
	private void SerializeString(string str, BinaryWriter writer)
	{
        UTF8Encoding encoding = new UTF8Encoding();
		byte[] bytes = encoding.GetBytes(str);
		writer.Write(bytes.Length + 1);
		writer.Write(bytes);
		writer.Write(TERMINATOR);
	}
	
	/// <summary>
	/// Names are ASCII-encoded, so characters outside ASCII are written as '?'; a zero character
	/// inside a name would end it early on reading.
	/// </summary>
	private void SerializeCString(string str, BinaryWriter writer)
	{
        ASCIIEncoding encoding = new ASCIIEncoding();
		byte[] bytes = encoding.GetBytes(str);
		writer.Write(bytes);
		writer.Write(TERMINATOR);
	}
	
	/// <summary>
	/// The zero written after the length is the subtype byte that DeserializeBinary skips.
	/// </summary>
	private void SerializeBinary(byte[] data, BinaryWriter writer)
	{
		writer.Write(data.Length);
		writer.Write(TERMINATOR);
		writer.Write(data);
	}
	
	private void SerializeUTCDate(DateTime date, BinaryWriter writer)
	{
		writer.Write(ConvertDateTimeToUnixTimestamp(date));
	}

	/// <summary>
	/// Converts to UTC first (an Unspecified Kind is treated as local) and takes milliseconds since
	/// 1970-01-01 UTC; e.g. 1970-01-01 00:00:01 UTC gives 1000. Convert.ToInt64 rounds fractional
	/// milliseconds to the nearest whole value.
	/// </summary>
	public static long ConvertDateTimeToUnixTimestamp(DateTime dataTime)
	{
        long timestamp3 = Convert.ToInt64((dataTime.ToUniversalTime() - GetUnixTimestampDateTime()).TotalMilliseconds);

		return timestamp3;
	}

	/// <summary>
	/// Inverse of ConvertDateTimeToUnixTimestamp, but the result is in local time, so a round trip
	/// keeps the instant while the Kind becomes Local.
	/// </summary>
	public static DateTime ConvertUnixTimestampToDateTime(long timestamp)
	{
        return GetUnixTimestampDateTime().AddMilliseconds(timestamp).ToLocalTime();
	}

	public static DateTime GetUnixTimestampDateTime()
	{
		return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
	}
}
}
