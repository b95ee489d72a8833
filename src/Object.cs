/*
 * Each world object has an integer tile position with a fractional offset, a rotation, a surface
 * key, a layer index and a list of tags. Constructing or recreating an object adds it to
 * Program.world.Objects and re-sorts that list by layerIndex, and Destroy takes it out again. Tags
 * are looked up by their Tags name, and the typed setter depends on Tag.TagTypes already being
 * loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SdlDotNet.Input;
using SdlDotNet.Graphics;
using SdlDotNet.Core;
using RPG;
using Newtonsoft.Json;

namespace RPG
{
  public class Object
  {
    public int x, y; // x, y int for world pos, xOffset and yOffset per tile
    public float xOffset, yOffset;

    /// <summary>
    /// The pixel position is (tile + offset) * Program.PixelUnitSize, and the int cast truncates
    /// toward zero. For example, x = 3, xOffset = 0.5 and a unit size of 16 give 56.
    /// </summary>
    public int PixelX { get { return (int) ((x + xOffset) * Program.PixelUnitSize); } }
    public int PixelY { get { return (int) ((y + yOffset) * Program.PixelUnitSize); } }

    private int Rotation;
    public int rotation { get { return Rotation; } set { Rotation = Tools.Wrap(value, 360); } }

    public string surface; //labelled json in case of tiles

    public int layerIndex;
    public List<Tag> tags;

    public Object(string surface, int x, int y)
    {
      this.surface = surface;
      this.x = x; this.y = y;

      // The Contains check stops the object from being listed twice. The list is re-sorted after
      // every add so it stays ordered by layerIndex, which is still 0 at this point.
      if (!Program.world.Objects.Contains(this))
      {
        Program.world.Objects.Add(this);
      }

      Program.world.Objects.Sort((i, j) => i.layerIndex - j.layerIndex);
      tags = new List<Tag>();
    }

    public virtual void Destroy()
    {
      Program.world.Objects.Remove(this);
    }

    /// <summary>
    /// A null argument keeps the current coordinate. The object is re-added after Destroy without
    /// duplication, and the re-sort lets a changed layerIndex take effect.
    /// </summary>
    public virtual void Recreate(int? x, int? y)
    {
      if (x.HasValue)
      {
        this.x = x.Value;
      }
      if (y.HasValue)
      {
        this.y = y.Value;
      }
      if (!Program.world.Objects.Contains(this))
      {
        Program.world.Objects.Add(this);
      }
      Program.world.Objects.Sort((i, j) => i.layerIndex - j.layerIndex);
    }

    public bool HasTag(Tags name)
    {
      if (tags != null)
      {
        for (int i = 0; i < tags.Count; i++)
        {
          if (tags[i].name == name)
          {
            return true;
          }
        }
      }
      return false;
    }

    public void RemoveTag(Tags name)
    {
      if (tags != null)
      {
        for (int i = 0; i < tags.Count; i++)
        {
          if (tags[i].name == name)
          {
            tags.RemoveAt(i);
            // Stepping back rechecks the element that shifted into index i, so every tag with this
            // name is removed, not just the first.
            i--;
          }
        }
      }
    }
    /// <summary>
    /// Returns the first tag with this name whose value is a T. A tag of that name holding another
    /// type is skipped, and a null value never passes the is T test, so that case yields successful
    /// = false and default(T).
    /// </summary>
    public T GetTagValue<T>(Tags name, out bool successful)
    {
      if (tags != null)
      {
        foreach (Tag tag in tags)
        {
          if (tag.name == name && tag.value is T)
          {
            successful = true;
            return (T)tag.value;
          }
        }
      }
      successful = false;
      return default(T);
    }
    public T GetTagValue<T>(Tags name)
    {
      bool discard;
      return GetTagValue<T>(name, out discard);
    }
    /// <summary>
    /// Only an existing tag is replaced; a missing tag is not added, and false is returned. The
    /// check uses the static type T against TagTypes, and that indexer throws if the name was never
    /// registered. A null value ends up stored as null by the Tag constructor.
    /// </summary>
    public bool SetTagValue<T>(Tags name, T value)
    {
      if (tags != null)
      {
        for (int i = 0; i < tags.Count; i++)
        {
          if (tags[i].name == name && Tag.TagTypes[name]?.IsAssignableFrom(typeof(T)) == true)
          {
            tags[i] = new Tag(name, value);
            return true;
          }
        }
      }
      return false;
    }
    public bool GetBoolTag(Tags name)
    {
      if (tags != null)
      {
        foreach (Tag tag in tags)
        {
          if (tag.name == name)
          {
            // A present tag whose value is not a bool, including a null value, counts as true. An
            // absent tag counts as false.
            return tag.value is bool ? (bool)tag.value : true;
          }
        }
      }
      return false;
    }
  }
}
