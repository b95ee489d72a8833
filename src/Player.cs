/*
 * Turns key presses into the player's actions in the world. Each key maps to an action that Input
 * stores; turn-taking actions first let the world tick until it waits for the player, and the
 * player's Tick then performs the stored action and clears it. Moving, turning, using and
 * attacking act on the tile the player faces, chosen by rotation 0, 90, 180 or 270. After every
 * action the seen tile corners are recomputed by shadow casting at twice the tile resolution and
 * stored per chunk in Program.tileCornersSeen.
 */
namespace RPG
{
	using System;
	using System.Collections.Generic;
	using System.Drawing;
	using System.Linq;
	using SdlDotNet.Core;
	using SdlDotNet.Graphics;
	using SdlDotNet.Input;

	public class Player : Entity
	{
		/// <summary>
		/// Set by Input and read by Tick, which resets it to None so an action runs only once.
		/// </summary>
		private Action playerAction;

		public int selectedSlot;

		/// <summary>
		/// The numeric order matters: DoAction treats 1 to 4 as moves and 5 to 8 as turns and
		/// multiplies the offset by 90, so Up, Left, Down and Right give rotations 0, 90, 180 and
		/// 270.
		/// </summary>
		private enum Action
		{
			None = 0,
			Up,
			Left,
			Down,
			Right,
			RotateUp,
			RotateLeft,
			RotateDown,
			RotateRight,
			Use,
			Attack,
			SelectedSlotLeft,
			SelectedSlotRight,
			OpenInventory,
		}

		/// <summary>
		/// Only these actions make the world advance; turning, slot selection and the inventory run
		/// on the player alone.
		/// </summary>
		private static List<Action> TurnTakingActions = new List<Action>()
		{
			Action.Up,
			Action.Left,
			Action.Down,
			Action.Right,
			Action.Use,
			Action.Attack,
		};

		public Player(string surface, int x = 0, int y = 0) : base("player", surface, x, y)
		{
			// From here on Input is called for every key-down event.
			Events.KeyboardDown += new EventHandler<KeyboardEventArgs>(Input);

			tags.Add(new Tag(Tags.Health, 5));
			tags.Add(new Tag(Tags.MaxHealth, 5));
			tags.Add(new Tag(Tags.BaseDamage, 1));
			// Five slots, one of them empty; selectedSlot indexes this array and wraps over its
			// length.
			tags.Add(new Tag(Tags.Inventory, new Holdable[] {
				new Item(ItemTypeName.sword  , 1, null),
				new Item(ItemTypeName.shield , 2, null),
				new Item(
					ItemTypeName.rock,
					5,
					new List<Enchantment>() { new Enchantment(
						new List<Enchantment.FullAction>()
						{
							new Enchantment.FullAction("mvta", new Enchantment.Noun("skopvs", null))
						}
					), }
				),
				null,
				new Item(ItemTypeName.sword  , 1, null) }));

			// Listed up, left, down, right, the order DoAction gives rotations 0, 90, 180 and 270;
			// the left sprite is the right-facing image mirrored horizontally.
			Program.world.originalSurfaces.Add("Sprites/character.png",
				new Surface[] 
				{
					Tools.LoadSurface("Sprites/character/up.png"),
					Tools.FlipSurface(Tools.LoadSurface("Sprites/character/right.png"), true, false),
					Tools.LoadSurface("Sprites/character/down.png"),
					Tools.LoadSurface("Sprites/character/right.png"),
				}
			);

			// The sprite set UseNothing switches to while an object is carried, in the same
			// direction order.
			Program.world.originalSurfaces.Add("Sprites/character/holding_above(low).png",
				new Surface[] 
				{
					Tools.LoadSurface("Sprites/character/up_holding_above(low).png"),
					Tools.FlipSurface(Tools.LoadSurface("Sprites/character/right_holding_above(low).png"), true, false),
					Tools.LoadSurface("Sprites/character/down_holding_above(low).png"),
					Tools.LoadSurface("Sprites/character/right_holding_above(low).png"),
				}
			);

			Program.world.UpdateSurfaces();
		}

		public override void Destroy()
		{
			base.Destroy();
			// Death ends the game a second later, and stops the world's turns at once.
			Program.Quit(1000);
		}

		/// <summary>
		/// Controls the player. This method will be referenced whenever any keys are pressed on the keyboard, which will
		/// trigger the keystrokes world tick.
		/// </summary>
		private void Input(object sender, KeyboardEventArgs args)
		{
			Action action = Action.None;

			switch (args.Key)
			{
				// Up:
				case Key.W:
					action = Action.Up;
					break;

				// Left:
				case Key.A:
					action = Action.Left;
					break;

				// Down:
				case Key.S:
					action = Action.Down;
					break;

				// Right:
				case Key.D:
					action = Action.Right;
					break;

				// Look up:
				case Key.UpArrow:
					action = Action.RotateUp;
					break;

				// Look left:
				case Key.LeftArrow:
					action = Action.RotateLeft;
					break;

				// Look down:
				case Key.DownArrow:
					action = Action.RotateDown;
					break;

				// Look right:
				case Key.RightArrow:
					action = Action.RotateRight;
					break;

				// Use:
				case Key.Space:
					action = Action.Use;
					break;

				// Attack:
				case Key.Return:
					action = Action.Attack;
					break;

				// Select slot to the left:
				case Key.LeftBracket:
					action = Action.SelectedSlotLeft;
					break;

				// Select slot to the right:
				case Key.RightBracket:
					action = Action.SelectedSlotRight;
					break;

				// Open inventory:
				case Key.Backspace:
					action = Action.OpenInventory;
					break;
			}

			if (action != Action.None)
			{
				playerAction = action;

				if (TurnTakingActions.Contains(action))
				{
					// The world keeps ticking until it reports it is waiting for the player, so
					// other entities finish their turns first.
					while (!Program.world.waitingForPlayer)
					{
						Program.world.Tick();

						if (Program.world.waitingForPlayer)
						{
							break;
						}
					}

					// Only when the modifiers are exactly right Control does the player's own Tick
					// run alone, without a world tick; otherwise the whole world ticks.
					if (args.Mod != ModifierKeys.RightControl)
					{
						Program.world.Tick();
					}
					else
					{
						Tick();
					}
				}
				else
				{
					// Non-turn actions run at once on the player only.
					Tick();
				}
			}
		}

		public override void Tick()
		{
			DoAction(playerAction);
			// Cleared so a later tick does not repeat the action.
			playerAction = Action.None;
		}

		private void DoAction(Action action, ModifierKeys modifierKeys = ModifierKeys.None)
		{
			int actionInt = (int)action;

			// MOVEMENT
			if (actionInt >= 1 && actionInt <= 4)
			{
				// E.g. Down (3) gives index 2 and rotation 180; the player turns to that side even
				// when the tile there is not traversable and no move happens.
				int index = actionInt - 1;
				rotation	= index * 90;

				if (action == Action.Up && Program.world.TileIsTraversable(x, y - 1))
				{
					Move( 0, -1);
				}
				else if (action == Action.Left && Program.world.TileIsTraversable(x - 1, y))
				{
					Move(-1,  0);
				}
				else if (action == Action.Down && Program.world.TileIsTraversable(x, y + 1))
				{
					Move( 0,  1);
				}
				else if (action == Action.Right && Program.world.TileIsTraversable(x + 1, y))
				{
					Move( 1,  0);
				}
			}

			// ROTATE
			else if (actionInt >= 5 && actionInt <= 8)
			{
				int index = actionInt - 5;

				if (rotation != index * 90)
				{
					rotation = index * 90;
				}
			}

			// USE
			else if (action == Action.Use)
			{
				// An empty slot passes null, which makes Use call UseNothing on the faced tile and
				// so try to pick up an object there.
				Use(GetTagValue<Holdable[]>(Tags.Inventory)[selectedSlot]);
			}

			// ATTACK
			else if (action == Action.Attack)
			{
				// Nothing happens when GetTile returns null for the faced tile.
				if (rotation == 0 && Program.world.tilemap.GetTile(x, y - 1) != null)
				{
					Attack(x, y - 1);
				}
				else if (rotation == 90 && Program.world.tilemap.GetTile(x - 1, y) != null)
				{
					Attack(x - 1, y);
				}
				else if (rotation == 180 && Program.world.tilemap.GetTile(x, y + 1) != null)
				{
					Attack(x, y + 1);
				}
				else if (rotation == 270 && Program.world.tilemap.GetTile(x + 1, y) != null)
				{
					Attack(x + 1, y);
				}
			}

			// SELECTEDSLOTLEFT
			else if (action == Action.SelectedSlotLeft)
			{
				// Wraps once around the slot count, e.g. slot 0 with five slots goes to 4.
				selectedSlot = Tools.Wrap(selectedSlot - 1, GetTagValue<Holdable[]>(Tags.Inventory).Length);
			}

			// SELECTEDSLOTRIGHT
			else if (action == Action.SelectedSlotRight)
			{
				selectedSlot = Tools.Wrap(selectedSlot + 1, GetTagValue<Holdable[]>(Tags.Inventory).Length);
			}

			// OPENINVENTORY
			else if (action == Action.OpenInventory)
			{
				// Activated with no entity argument, unlike the item enchantments in Entity.Use.
				new Enchantment(new List<Enchantment.FullAction>()
				{
					new Enchantment.FullAction("krea")
				}).Activate();
			}

			// Runs after every action, including ones that change nothing.
			UpdateSeenTiles();
		}

		public override void UseNothing(int x, int y)
		{
			// Only the first holdable object found on the tile is taken; the method returns right
			// after destroying it.
			foreach (Object obj in Program.world.Objects)
			{
				if (obj.x == x && obj.y == y && obj.GetBoolTag(Tags.Holdable))
				{
					// Writes into the selected slot, which Use only reaches when that slot is
					// null.
					GetTagValue<Holdable[]>(Tags.Inventory)[selectedSlot] = new HeldObject(obj);
					obj.Destroy();
					this.surface = "Sprites/character/holding_above(low).png";
					return;
				}
			}
		}

		public void Attack(int x, int y)
		{
			// Only entities also in Program.enemies are hit, and each takes the full attack power
			// of the selected slot.
			List<Enemy> enemies = Program.enemies.Intersect(Program.world.GetEntitiesAtTile(x, y)).Cast<Enemy>().ToList();

			if (enemies.Count > 0)
			{
				foreach (Enemy enemy in enemies)
				{
					// A held object (not an Item) in the slot deals no damage, since Entity.Attack
					// only acts on an Item or null.
					Attack(enemy, GetTagValue<Holdable[]>(Tags.Inventory)[selectedSlot]);
				}
			}

			// The tile is refreshed even when nothing was hit.
			Program.world.tilemap.RefreshTile(x, y);
			return;
		}

		/// <summary>
		/// x and y are corner coordinates at double resolution; the tile is floor(coordinate / 2).
		/// </summary>
		public void SetFOV(int x, int y)
		{
			// Floor keeps negative corners out: corner -1 gives tile -1, which fails the check,
			// where integer division would give 0.
			if (Math.Floor((float)x / 2.0f) >= 0 && Math.Floor((float)x / 2.0f) < Program.world.tilemap.width
				&& Math.Floor((float)y / 2.0f) >= 0 && Math.Floor((float)y / 2.0f) < Program.world.tilemap.height)
			{
				// A chunk spans chunkSize * 2 corners; e.g. with chunkSize 16, corner (35, 10) is
				// tile (17, 5) in chunk (1, 0). A corner already listed is not added again.
				if (!Program.tileCornersSeen[x / (Program.chunkSize * 2), y / (Program.chunkSize * 2)].Contains(new Point(x, y)))
				{
					Program.tileCornersSeen[x / (Program.chunkSize * 2), y / (Program.chunkSize * 2)].Add(new Point(x, y));
				}
			}
		}

		public void UpdateSeenTiles()
		{
			// Without clearTilesSeen, corners seen earlier stay and new ones accumulate.
			if (Program.clearTilesSeen)
			{
				foreach (List<Point> cornerArray in Program.tileCornersSeen)
				{
					cornerArray.Clear();
				}
			}

			// Origin and radius are doubled to match the corner grid. A corner blocks sight when
			// its tile is not transparent, except on the player's own tile, so standing on an
			// opaque tile does not blind the player; inside the lambda x and y are the corner
			// arguments, hence this.x and this.y.
			ShadowCaster.ComputeFieldOfViewWithShadowCasting(
				x * 2,
				y * 2,
				Program.playerSightDistance * 2,
				(x, y) => !Program.world.TileIsTransparent((int)Math.Floor((float)x / 2.0f), (int)Math.Floor((float)y / 2.0f)) && (Math.Floor((float)x / 2.0f) != this.x || Math.Floor((float)y / 2.0f) != this.y),
				SetFOV
			);
		}
	}
}
