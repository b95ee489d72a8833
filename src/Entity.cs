namespace RPG
{
	using System;

	/// <summary>
	/// Each entity's index in Entities must line up with its entries in world.delays and
	/// world.dones.
	/// </summary>
	public class Entity : Object
	{
		public string name;
		public bool enabled;

		private float speed;

		public float Speed
		{
			// Effective speed shrinks by the tile's movement penalty. Example: speed 1 on a tile
			// with penalty 0.25 gives 0.75.
			get => speed * (1.0f - Program.world.tilemap.GetTileMovementPenalty(x, y));
			set => speed = value;
		}

		public Entity(string name, string surface, int x = 0, int y = 0) : base(surface, x, y)
		{
			enabled = true;
			this.name = name;

			if (!Program.world.Entities.Contains(this))
			{
				Program.world.Entities.Add(this);
				Program.world.entityAdded = true;

				// dones gets an entry only after the world has started, and delays always does.
				// Destroy removes from both, which assumes both lists have the entity's index.
				if (Program.world.started)
				{
					Program.world.dones.Add(false);
				}

				Program.world.delays.Add(0.0f);
			}

			Start();
		}

		public override void Destroy()
		{
			base.Destroy();

			// The index must be read before any removal, and all three parallel lists are cut at
			// that same index.
			int i = Program.world.Entities.IndexOf(this);
			Program.world.delays.RemoveAt(i);
			Program.world.dones.RemoveAt(i);
			Program.world.Entities.RemoveAt(i);
		}

		public override void Recreate(int? x, int? y)
		{
			base.Recreate(x, y);

			if (!Program.world.Entities.Contains(this))
			{
				Program.world.Entities.Add(this);
				Program.world.entityAdded = true;

				if (Program.world.started)
				{
					Program.world.dones.Add(false);
				}

				Program.world.delays.Add(0.0f);
			}

			Start();
		}

		public void Move(int x, int y)
		{
			this.x += x;
			this.y += y;
		}

		/// <returns>
		/// <para>
		/// Whether the entity successfully used <paramref name="tool"/>, if the tool wasn't null meaning it used an item.
		/// </para>
		/// Will always return <see langword="true"/> if the tool was null meaning nothing was used.
		/// </returns>
		public bool Use(Holdable tool)
		{
			// Rotation 0, 90, 180 and 270 mean facing up, left, down and right. Any other value
			// acts on no tile and still returns true.
			if (tool == null)
			{
				if (rotation == 0)
				{
					UseNothing(x, y - 1);
				}
				else if (rotation == 90)
				{
					UseNothing(x - 1, y);
				}
				else if (rotation == 180)
				{
					UseNothing(x, y + 1);
				}
				else if (rotation == 270)
				{
					UseNothing(x + 1, y);
				}

				return true;
			}

			if (tool is Item)
			{
				// An item with a null enchantment list cannot be used; an empty list counts as a
				// success.
				if (((Item)tool).enchantments == null)
				{
					return false;
				}

				foreach (Enchantment enchantment in ((Item)tool).enchantments)
				{
					enchantment.Activate(this);
				}

				return true;
			}

			if (tool is HeldObject)
			{
				if (rotation == 0)
				{
					((HeldObject)tool).obj.Recreate(x, y - 1);
				}
				else if (rotation == 90)
				{
					((HeldObject)tool).obj.Recreate(x - 1, y);
				}
				else if (rotation == 180)
				{
					((HeldObject)tool).obj.Recreate(x, y + 1);
				}
				else if (rotation == 270)
				{
					((HeldObject)tool).obj.Recreate(x + 1, y);
				}
				else
				{
					// Facing no side, nothing is put down and the object stays held.
					return false;
				}

				// The slot that held the object is cleared.
				Holdable[] inventory = GetTagValue<Holdable[]>(Tags.Inventory);
				inventory[Array.IndexOf(inventory, tool)] = null;

				if (Program.player == this)
				{
					this.surface = "Sprites/character.png";
				}

				return true;
			}

			return false;
		}

		public virtual void UseNothing(int x, int y)
		{
			return;
		}

		public void Attack(Entity target, Holdable tool = null)
		{
			// With no tool the attacker hits with its BaseDamage, as with an item without damage.
			if (tool is Item || tool == null)
			{
				// Health is a nullable tag. If it is missing, the subtraction gives null, the
				// check below fails, and the target survives.
				target.SetTagValue(Tags.Health, target.GetTagValue<int?>(Tags.Health) - GetAttackPower((Item)tool));

				if (target.GetTagValue<int?>(Tags.Health) <= 0)
				{
					target.Destroy();
				}
			}
		}

		public int GetAttackPower(Item tool)
		{
			// The item type's damage takes priority, then the entity's BaseDamage tag (also with no
			// item), and otherwise 0.
			if (tool != null && ItemType.ItemTypes[tool.type].damage != null)
			{
				return (int)ItemType.ItemTypes[tool.type].damage;
			}
			else if (GetTagValue<int?>(Tags.BaseDamage) != null)
			{
				return (int)GetTagValue<int?>(Tags.BaseDamage);
			}
			else
			{
				return 0;
			}
		}

		public virtual void Start()
		{
			return;
		}

		public virtual void Tick()
		{
			return;
		}
	}
}
