/*
 * An item stack of one item type, with a count of one by default and an optional enchantments
 * list.
 */
using System.Collections.Generic;
namespace RPG
{
    public class Item : Holdable
    {
        public ItemTypeName type;
        public List<Enchantment> enchantments;

        public Item(ItemTypeName type, int count = 1, List<Enchantment> enchantments = null)
        {
            this.type = type;
            this.count = count;
            // Stays null when no enchantments are given.
            this.enchantments = enchantments;
        }
    }
}
