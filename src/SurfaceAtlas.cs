/*
 * Maps each item type to its surfaces. Reading a missing key returns the shared missingSurface
 * array instead of throwing. Writing through this indexer only replaces an existing key, so new
 * entries must go in through Add.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SdlDotNet.Graphics;


namespace RPG
{
  public class SurfaceAtlas : Dictionary<ItemTypeName, Surface[]>
  {
    public static Surface[] missingSurface = Tools.Populate<Surface>(new Surface[4], Tools.MissingTexture);

    /// <summary>
    /// The indexer uses new, so it hides the base indexer only when the dictionary is accessed
    /// through a SurfaceAtlas reference. A Dictionary-typed reference still uses the base indexer's
    /// behaviour.
    /// </summary>
    public new Surface[] this[ItemTypeName key] {
      get
      {
        return this.TryGetValue(key, out Surface[] surfaces) ? surfaces : missingSurface;
      }

      set
      {
        if (this.TryGetValue(key, out Surface[] surfaces))
        {
          base[key] = value;
        } else
        {
          throw new KeyNotFoundException();
        }
      }
    }
    
  }
}
