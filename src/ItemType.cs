/*
 * Builds the static ItemTypes table from the embedded items.json resource. ReloadItemTypes walks
 * the JSON token by token and starts a new entry at each "name" property whose value parses as an
 * ItemTypeName. It then copies the properties that follow in that object into public fields of the
 * same name by reflection. ItemTypes is null until the first call, and each call replaces it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.IO;
using Newtonsoft.Json;

namespace RPG
{
    public class ItemType
    {
        public ItemTypeName name;

        public string description;
        public int? damage; // Default damage that the weapon does in battle

        /// <summary>
        /// Stays 1 when the JSON omits maxStackSize.
        /// </summary>
        public int maxStackSize = 1;

        public static Dictionary<ItemTypeName, ItemType> ItemTypes;

        public ItemType(ItemTypeName name)
        {
            this.name = name;
        }

        public static void ReloadItemTypes()
        {
            ItemTypes = new Dictionary<ItemTypeName, ItemType>() { };


            // Names of every public field; JSON keys outside this list, compared case-sensitively,
            // are skipped.
            string[] fields = typeof(ItemType).GetFields().Select((field) => field.Name).ToArray();

            string json;
            using (StreamReader streamReader = new StreamReader(Program.assembly.GetManifestResourceStream("RPG.data.JSON.items.json")))
                json = streamReader.ReadToEnd();
            JsonTextReader reader = new JsonTextReader(new StringReader(json));
            while (reader.Read())
            {
                if (reader.Value != null && reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "name")
                {
                    reader.Read();
                    ItemTypeName itemName;
                    // Names that are not enum members are skipped, so nothing from that object is
                    // stored.
                    if (Enum.TryParse((string)reader.Value, out itemName))
                    {
                        ItemType itemType = new ItemType(itemName);
                        typeof(ItemType).GetField("name").SetValue(itemType, 0); // 0 is NULL because we don't need a name in the name field
                        // Properties are read until the reader leaves this object's depth, so only
                        // properties written after "name" are applied; earlier ones have already
                        // been passed over.
                        int depth = reader.Depth;
                        while (reader.Depth >= depth)
                        {
                            reader.Read();
                            if (reader.Value != null && reader.TokenType == JsonToken.PropertyName)
                            {
                                string field = (string)reader.Value;
                                reader.Read();

                                // For getting the type of the field
                                FieldInfo fieldInfo;

                                if (!fields.Contains(field))
                                    continue;



                                fieldInfo = typeof(ItemType).GetField(field);
                                object value = null;

                                if (fieldInfo.FieldType.IsGenericType && fieldInfo.FieldType.GetGenericTypeDefinition().Equals(typeof(Nullable<>)))
                                { // Nullable types are rubbish
                                    try
                                    {
                                        // A JSON null arrives as a null Value, which
                                        // Convert.ChangeType cannot turn into int, so the
                                        // InvalidCastException leaves damage null.
                                        value = Convert.ChangeType(reader.Value, Nullable.GetUnderlyingType(fieldInfo.FieldType));
                                    }
                                    catch (InvalidCastException)
                                    {
                                        continue;
                                    }
                                }
                                else
                                {
                                    // Other values are converted to the field's type, such as
                                    // the reader's 64-bit integers to int for maxStackSize.
                                    value = Convert.ChangeType(reader.Value, fieldInfo.FieldType);
                                }

                                typeof(ItemType).GetField(field).SetValue(itemType, value);
                            }
                        }
                        // A second entry with the same name makes Dictionary.Add throw
                        // ArgumentException.
                        ItemTypes.Add(itemName, itemType);
                    }
                }
            }
        }
    }
}
