using ProtoBuf;
using StackExchange.Redis;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DNA.IO
{
    public static class RedisExtensions
    {
        public static byte[] Get(this IDatabase db, RedisKey k)
        {
            // Returns null only when the key is missing; an empty stored value yields an empty
            // array rather than null.
            var result = db.StringGet(k);
            if (result == RedisValue.Null) return null;

            using (var memorystream = new System.IO.MemoryStream((byte[])result))
            {
                return ReadFully(memorystream);
            }

        }

        /// <summary>
        /// Tries to read the key as a protobuf-encoded string first, and falls back to reading it
        /// as a sorted set if the string read or the decoding throws for any reason.
        /// </summary>
        public static List<object> GetEx(this IDatabase db, RedisKey k, out bool isSortedSet)
        {
            isSortedSet = false;
            // Any exception here, including a wrong-type error when the key holds a sorted set, is
            // swallowed so the sorted set read below can run.
            try
            {
                var result = db.StringGet(k);
                if (result != RedisValue.Null)
                {
                    using (var memorystream = new System.IO.MemoryStream((byte[])result))
                    {
                        using (ProtoReader ProtobufStream = new ProtoReader(memorystream, null, null))
                        {
                            //Take the protobuf stream and return it as a list of objects
                            /*
                             * The way that protobuf works, is that it processes each field/property (fields are basically any class/struct level variable) into a data structure using the 'fieldnumber'
                             * and 'wiretype' variables, as well as the raw field data, and making it available in the structure in the order that it is put in.  Each field and its data are prefaced before the actual data
                             * in the data structure with two variables, the fieldnumber and the wiretype.
                             * 
                             * Fieldnumbers are specified in protobuf as class/struct variables are serialized, and are defined in code.
                             * For example:
                             * [ProtoContract]
                             * public class Person
                             * {
                             *  [ProtoMember(1)]
                             *  public int ID;
                             *  
                             *  [ProtoMember(2)]
                             *  public string Name;
                             *  
                             *  [ProtoMember(3)]
                             *  public string Email;
                             *  }
                             *  
                             *  The  fieldnumbers for the 3 variables ID, Name and Email are 1,2, and 3 respectively.   
                             *  
                             *  The wiretype is based on the Data Type.  Below are the possible types of fields and the relevant wire types.
                             *  These integer values below correspond wire type to help assist in reading what is in the protobuf fields/properties.
                             *  
                             *  Enum			Name				Used For									
                             *  
                             *  0			Varint				int32, int64, uint32, uint64, sint32, sint64, bool, enum
                             *  1			64-bit				fixed64, sfixed64, double
                             *  2			Length-delimited	string, bytes, embedded messages, packed repeated fields
                             *  3			Start group			groups (deprecated)
                             *  4			End group			groups (deprecated)
                             *  5			32-bit				fixed32, sfixed32, float																								
                             *  
                             *  To read the protobuf stream, we call the function below, TranslateProtobuf:
                             */
                            List<object> translatedList = new List<object>();
                            TranslateProtobuf(ProtobufStream, ref translatedList);
                            return translatedList;    //By the time this function returns, the protobuf stream has been translated into a list of generic C# objects
                        }
                    }
                }

            }
            catch (Exception)
            {
            }
            // Also reached when the key does not exist, in which case the range is empty and
            // isSortedSet is still set to true.
            var sortresult = db.SortedSetRangeByRank(k);
            isSortedSet = true;
            // Each RedisValue is boxed as object, so callers get RedisValue items rather than
            // strings or byte arrays.
            return sortresult.Select(f => (object)f).ToList();
        }

        public static byte[] ReadFully(System.IO.Stream input)
        {
            // Copies in 16 KB chunks until Read returns 0; the stream is not rewound, so reading
            // starts at its current position.
            var buffer = new byte[16 * 1024];
            using (var ms = new System.IO.MemoryStream())
            {
                int read;
                while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
                {
                    ms.Write(buffer, 0, read);
                }
                return ms.ToArray();
            }
        }

        //Translate the protobuf stream into C# objects as stated above
        private static List<object> TranslateProtobuf(ProtoReader reader, ref List<object> translatedList)
        {
            // A field header of 0 means the end of the stream, so the loop stops there.
            while (reader.ReadFieldHeader() > 0)
            {

                // Every field adds its number and wire type to the list, even when no value
                // follows them, so the list entries are not grouped in fixed-size records.
                translatedList.Add(reader.FieldNumber); //Add the fieldnumber into the list to allow for the client to parse the protobuf buffer correctly
                translatedList.Add(reader.WireType);    //Add the wiretype into the list to allow for the client to parse the protobuf buffer correctly

                switch (reader.WireType)  //read the string data that follows the two variables above, and add it to the list to return
                {
                    case (WireType.String):
                        // Length-delimited fields are read as text, which also applies to embedded
                        // messages and packed fields of that wire type.
                        var stringvalue = reader.ReadString();
                        // The text is split on the 0x12 character, so one field can add several
                        // strings; a value without that character adds exactly one string, and
                        // consecutive separators produce empty strings.
                        var translated = stringvalue.Split(new string[] { "\u0012" }, StringSplitOptions.None).ToList();
                        translatedList.AddRange(translated);
                        break;
                    default:
                        // Every other wire type, Varint, Fixed32, Fixed64 and groups among them, has
                        // its value skipped, so the next field header is read where it starts.
                        reader.SkipField();
                        break;
                }
            }
            return translatedList;
        }
    }

}
