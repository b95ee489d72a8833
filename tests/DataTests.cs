/*
 * Checks the item and tag definitions loaded from the game's data against the ItemTypeName and
 * Tags enums. It also checks how tag values are typed: a value of the wrong type becomes null in a
 * new tag or is refused by SetTagValue, and a nullable member such as a shield's damage reads as
 * null.
 */
using System;
using System.Linq;
using Xunit;

namespace RPG.Tests
{
    public class DataTests
    {
        [Fact]
        public void ItemAndTagTypesAreReadFromTheEmbeddedJson()
        {
            Game.Start("@");
            ItemType.ReloadItemTypes();
            Tag.ReloadTagTypes();
            // Names are sorted on both sides, so the test asks that each enum member has a
            // definition and that no definition lacks a member, whatever their order.
            Assert.Equal(Enum.GetNames(typeof(ItemTypeName)).OrderBy(name => name), ItemType.ItemTypes.Keys.Select(name => name.ToString()).OrderBy(name => name));
            Assert.Equal(Enum.GetNames(typeof(Tags)).OrderBy(name => name), Tag.TagTypes.Keys.Select(name => name.ToString()).OrderBy(name => name));
            Assert.Equal("A plain sword.", ItemType.ItemTypes[ItemTypeName.sword].description);
            Assert.Equal(5, ItemType.ItemTypes[ItemTypeName.rock].maxStackSize);
            Assert.Equal(typeof(int?), Tag.TagTypes[Tags.Health]);
            Assert.Equal(typeof(Holdable[]), Tag.TagTypes[Tags.Inventory]);
        }

        [Fact]
        public void NullableValuesAreConvertedAndTagValuesOfTheWrongTypeRefused()
        {
            Game.Start("@");
            Assert.Equal(2, ItemType.ItemTypes[ItemTypeName.sword].damage);
            Assert.Null(ItemType.ItemTypes[ItemTypeName.shield].damage);

            // A string given for the int? Health tag leaves the value null rather than throwing.
            Assert.Null(new Tag(Tags.Health, "five").value);
            Assert.Equal(5, new Tag(Tags.Health, 5).value);

            Assert.False(Program.player.SetTagValue(Tags.Health, "four"));
            Assert.True(Program.player.SetTagValue(Tags.Health, (int?)4));
            Assert.Equal(4, Program.player.GetTagValue<int?>(Tags.Health));

            // A tag defined without a valueType takes no value.
            Tag.TagTypes[Tags.Holdable] = null;
            // The object carries the Holdable tag, so the false from SetTagValue below comes from
            // the null type, not from a missing tag.
            Object box = new Object("Sprites/object.png", 0, 0) { tags = { new Tag(Tags.Holdable) } };
            Assert.Null(new Tag(Tags.Holdable, true).value);
            Assert.False(box.SetTagValue(Tags.Holdable, true));
            // Reloading restores the Holdable definition, since TagTypes is static and shared with
            // later tests.
            Tag.ReloadTagTypes();
        }
    }
}
