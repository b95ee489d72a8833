using System;
using System.Collections.Generic;
using System.Linq;

using Newtonsoft.Json;

namespace RPG
{
  public struct Tag
  {
    public Tags name;
    public object value;

    /// <summary>
    /// The default C# type of each tag.
    /// </summary>
    public static Dictionary<Tags, Type> TagTypes;

    /// <summary>
    /// A value not assignable to the tag's registered type, or given for a tag with no registered
    /// type, becomes null; for a non-null value, TagTypes must already hold name.
    /// </summary>
    public Tag(Tags name, object value = null)
    {
      this.name = name;
      if (value != null && TagTypes[name]?.IsAssignableFrom(value.GetType()) == true)
      {
        this.value = value;
      }
      else
      {
        this.value = null;
      }
    }

    /// <summary>
    /// Load tag types from file. Necessary to run at runtime, but will only slow loading once at runtime.
    /// </summary>
    public static void ReloadTagTypes()
    {
      TagTypes = new Dictionary<Tags, Type>();

      /* Read */
      string json;
      using (var streamReader = new System.IO.StreamReader(Program.assembly.GetManifestResourceStream("RPG.data.JSON.tags.json")))
        json = streamReader.ReadToEnd();
      var reader = new JsonTextReader(new System.IO.StringReader(json));
      // Scans every "name" property anywhere in the file; names not in Tags are skipped.
      while (reader.Read())
      {
        if (reader.Value != null)
        {
          if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "name")
          {
            if (reader.Read())
            {
              if (Enum.TryParse((string)reader.Value, out Tags res))
              {
                var initialDepth = reader.Depth;
                Type t = null;

                // Reads on until the reader leaves this name's depth, taking any valueType found;
                // without one the tag maps to null.
                while (reader.Depth >= initialDepth)
                {
                  reader.Read();
                  if (reader.Value != null)
                  {
                    if (reader.TokenType == JsonToken.PropertyName && (string)reader.Value == "valueType")
                    {
                      if (reader.Read())
                      {
                        t = Tools.StringToType((string)reader.Value);
                      }
                    }
                  }
                }

                // A repeated tag name makes Add throw.
                TagTypes.Add(res, t);
              }
            }
          }
        }
      }
    }
  }
}
