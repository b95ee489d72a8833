/*
 * Runs spells described as lists of action words with optional target nouns: Activate looks each
 * word up in the shared static actions table, in list order, and calls its handler with the
 * casting entity and the noun.
 */
using System;
using System.Collections.Generic;

namespace RPG
{
    public class Enchantment
    {
        public class FullAction
        {
            public string action;
            public Noun target;
            public FullAction(string action, Noun target = null)
            {
                this.action = action;
                this.target = target;
            }
        }
        public class Noun
        {
            public string mainWord;
            public List<string> adjectives;
            public Noun(string mainWord, List<string> adjectives = null)
            {
                this.mainWord = mainWord;
                this.adjectives = adjectives;
            }
        }
        /// <summary>
        /// Handlers receive the user and the target noun; neither handler here reads the noun.
        /// </summary>
        public static Dictionary<string, Action<Entity, Noun>> actions = new Dictionary<string, Action<Entity, Noun>>()
        {
            { "krea",
            (user, target) =>
            {
                // Builds a holdable object from the sprite path with arguments 5 and 5; user and
                // target are ignored and the result is not kept here.
                new Object("Sprites/object.png", 5, 5)
                {
                    tags = new List<Tag>() { new Tag(Tags.Holdable) }
                };
            } },
            { "mvta", (user, target) =>
            {
                // Changes the tile the user faces: rotation 0 is y-1, 90 is x-1, 180 is y+1 and
                // 270 is x+1; any other rotation, or no tile there, does nothing. A null user
                // throws here.
                if (user.rotation == 0 && Program.world.tilemap.GetTile(user.x, user.y-1) != null)
                {
                    Program.world.ChangeTile(user.x, user.y-1);
                    return;
                }
                if (user.rotation == 90 && Program.world.tilemap.GetTile(user.x-1, user.y) != null)
                {
                    Program.world.ChangeTile(user.x-1, user.y);
                    return;
                }
                if (user.rotation == 180 && Program.world.tilemap.GetTile(user.x, user.y+1) != null)
                {
                    Program.world.ChangeTile(user.x, user.y+1);
                    return;
                }
                if (user.rotation == 270 && Program.world.tilemap.GetTile(user.x+1, user.y) != null)
                {
                    Program.world.ChangeTile(user.x+1, user.y);
                    return;
                }
            }
            },
        };
        public List<FullAction> fullActions;

        public Enchantment(List<FullAction> fullActions)
        {
            this.fullActions = fullActions;
        }

        public void Activate(Entity user = null)
        {
            foreach (FullAction fullAction in fullActions)
            {
                // An action word missing from the table throws KeyNotFoundException.
                actions[fullAction.action](user, fullAction.target);
            }
        }
    }
}
