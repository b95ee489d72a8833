using System;
using System.Collections.Generic;

namespace RPG
{
    public class Enemy : Entity
    {
        public Enemy(string name = "Enemy", string surface = "", int maxHealth = 10, int damage = 1, int speed = 1, int x = 0, int y = 0)
        : base (name, surface, x, y)
        {
            // Registration is guarded so recreating an enemy never adds it twice.
            if (!Program.enemies.Contains(this))
                Program.enemies.Add(this);
            tags = new List<Tag>()
            {
                new Tag(Tags.MaxHealth, maxHealth),
                new Tag(Tags.Health, maxHealth),
                new Tag(Tags.BaseDamage, damage),
            };

            Speed = speed;
        }
        public override void Destroy()
        {
            base.Destroy();
            Program.enemies.Remove(this);
        }


        public override void Recreate(int? x = null, int? y = null)
        {
            base.Recreate(x, y);
            if (!Program.enemies.Contains(this))
                Program.enemies.Add(this);
        }

        public override void Start()
        {
            // Become inactive if tile is not traversable.
            this.enabled = Program.world.tilemap.TileIsTraversable(x, y);
        }
        /// <summary>
        /// Adjacency uses Manhattan distance, so only the four side neighbours count as in reach,
        /// never diagonals.
        /// </summary>
        public override void Tick()
        {
            // Attack player if close enough
            if (Math.Abs(x - Program.player.x) + Math.Abs(y - Program.player.y) <= 1)
            {
                Attack(Program.player);
            }
            // Else, find a path to the player
            else
            {
                List<Node> path = FindPath(x, y, Program.player.x, Program.player.y);

                if (path == null)
                    return;

                // path[0] is the first step after the start, so the move is always one tile along
                // an axis.
                Move(path[0].x - x, path[0].y - y);
            }
        }

        /// <summary>
        /// Equality compares coordinates only, so list Contains and Remove treat two nodes on the
        /// same tile as the same node whatever their costs.
        /// </summary>
        public class Node : IEquatable<Node>
        {
            public int x, y;
            public float gCost, hCost, fCost;
            public Node parent;
            public Node(int x, int y)
            {
                this.x = x;
                this.y = y;
            }
            public Node(int x, int y, Node currentNode, int destX, int destY)
            {
                this.x = x;
                this.y = y;
                CalculateCosts(currentNode, destX, destY);
            }
            public void CalculateCosts(Node currentNode, int destX, int destY)
            {
                // Step cost is 1 / (1 - penalty) of the tile being left: a penalty of 0.5 makes
                // the step cost 2, and penalties nearer 1 make it much larger.
                gCost = currentNode.gCost + 1 / (1 - Program.world.tilemap.GetTileMovementPenalty(currentNode.x, currentNode.y));
                // The Manhattan distance to the destination; with four-way moves each costing at
                // least 1 at penalty 0 or more, it never overestimates.
                hCost = Math.Abs(destX - x) + Math.Abs(destY - y);
                fCost = gCost + hCost;
            }

            public bool Equals(Node other)
            {
                if (x == other.x && y == other.y)
                    return true;
                else
                    return false;
            }
        }

        /// <summary>
        /// Returns the steps from the tile after the start up to the destination, or null when no
        /// path is found within range.
        /// </summary>
        public List<Node> FindPath(int startX, int startY, int destX, int destY)
        {// Plus is infront, dot if behind (from player): (X...(0...(*.................)...)...).    .
            //                                            (..X...(0...(*.................)...)  (. . . *.)
            //                                            (....X...(0...(*.................)...).   .....
            // X is start point, * is end point
            // 0 has found a path
            // .  is possible but not found a path
            //
            //       There are two loops that go into each other like so: loop{loop{}}

            // current node = start node
            Node currentNode = new Node(startX, startY);

            // nodes waiting to be considered = new nodes[]{start node}
            List<Node> foundNodes = new List<Node>() { currentNode };

            // nodes already evaluated
            List<Node> evaluatedNodes = new List<Node>();


            // Find neighbours of current node, to give them a 'parent'
            if (!FindNeighbourNodes(ref foundNodes, ref evaluatedNodes, ref currentNode, destX, destY))
                return null;

            // while current node is not the end
            bool foundNewNodes;
            // Every node tied for the lowest f and g cost is expanded in one pass, and the search
            // stops once a pass adds no new nodes.
            do
            {
                // lowest cost node in nodes that are waiting to be considered = best guess of node that leads to the end
                List<Node> bestNodes = GetLowestFCostNodes(foundNodes);

                // current node = lowest cost node

                foundNewNodes =  false;
                foreach (Node node in bestNodes)
                {
                    currentNode = node;
                    foundNodes.Remove(currentNode);
                    evaluatedNodes.Add(currentNode);

                    // if the current node is the same as the destination
                    if (currentNode.x == destX && currentNode.y == destY)
                        break; // with a currentNode of the end

                    // nodes waiting to be considered += {neighbours of current node}
                    foundNewNodes |= FindNeighbourNodes(ref foundNodes, ref evaluatedNodes, ref currentNode, destX, destY);
                }
                // if the current node is the same as the destination
                if (currentNode.x == destX && currentNode.y == destY)
                    break; // with a currentNode that is the end
            } while (foundNewNodes);

            // no path to the destination was found
            if (currentNode.x != destX || currentNode.y != destY)
                return null;

            // Set the first node in the searched path so that it can be retrieved with a loop
            // (this is not returned)
            List<Node> nodes = new List<Node>() { currentNode};

            // while current node's parent is not the start node
            while (currentNode.parent.x != startX || currentNode.parent.y != startY)
            {
                // current node = parent of current node
                currentNode = currentNode.parent;

                nodes.Add(currentNode);
            }
            nodes.Reverse();


            // Debug view draws only the 10 by 10 area from the origin, marking path, evaluated and
            // waiting nodes in that order of precedence.
            if (Program.showInfo["enemy"])
            {
                for (int y = 0; y < 10; y++)
                {
                    Console.Write("<");
                    for (int x = 0; x < 10; x++)
                    {
                        bool found = false;
                        foreach (Node node in nodes)
                        {
                            if (node.x == x && node.y == y)
                            {
                                Console.BackgroundColor = ConsoleColor.Green;
                                Console.Write("[g:" + string.Format("{0:00}", node.gCost)
                                + ",h:" + string.Format("{0:00}", node.hCost)
                                + ",f:" + string.Format("{0:00}", node.fCost) + "]"); // this is supposed to be on green
                                Console.ResetColor();
                                found = true;
                                break;
                            }
                        }
                        if (found) continue;

                        foreach (Node node in evaluatedNodes)
                        {
                            if (node.x == x && node.y == y)
                            {
                                Console.BackgroundColor = ConsoleColor.DarkGreen;
                                Console.Write("[g:" + string.Format("{0:00}", node.gCost)
                                + ",h:" + string.Format("{0:00}", node.hCost)
                                + ",f:" + string.Format("{0:00}", node.fCost) + "]"); // this is supposed to be on green
                                Console.ResetColor();
                                found = true;
                                break;
                            }
                        }
                        if (found) continue;

                        foreach (Node node in foundNodes)
                        {
                            if (node.x == x && node.y == y)
                            {
                                Console.BackgroundColor = ConsoleColor.DarkBlue;
                                Console.Write("[g:" + string.Format("{0:00}", node.gCost)
                                + ",h:" + string.Format("{0:00}", node.hCost)
                                + ",f:" + string.Format("{0:00}", node.fCost) + "]");
                                Console.ResetColor();
                                found = true;
                                break;
                            }
                        }
                        if (found) continue;

                        Console.Write("[              ]");
                    }
                    Console.WriteLine(">");
                }
                Console.WriteLine();
            }
            return nodes;
        }

        /// <summary>
        /// Returns true while nodes are still waiting; the destination is accepted even if its tile
        /// is not traversable, because the target stands there.
        /// </summary>
        public bool FindNeighbourNodes(ref List<Node> foundNodes, ref List<Node> evaluatedNodes, ref Node currentNode, int destX, int destY)
        {
            List<Node> neighbours = new List<Node>();

            neighbours.Add(new Node(currentNode.x, currentNode.y + 1, currentNode, destX, destY));
            neighbours.Add(new Node(currentNode.x + 1, currentNode.y, currentNode, destX, destY));
            neighbours.Add(new Node(currentNode.x, currentNode.y - 1, currentNode, destX, destY));
            neighbours.Add(new Node(currentNode.x - 1, currentNode.y, currentNode, destX, destY));

            //if the neighbour has been does not exist in evaluatedNodes, since if it has it has already been evaluated
            foreach (Node neighbour in neighbours)
            {
                if (evaluatedNodes.Contains(neighbour))
                    continue;

                // if the neighbour is traversable OR the neighbour is also the end node
                if (Program.world.TileIsTraversable(neighbour.x, neighbour.y) || (neighbour.x == destX && neighbour.y == destY))
                {
                    // Nodes more than 20 tiles, by Manhattan distance, from this enemy are never
                    // added, which bounds the search.
                    if (Math.Abs(neighbour.x - x) + Math.Abs(neighbour.y - y) > 20) // enemy has limits on pathfinding based on the distance from itself.
                        continue;

                    // if the gCost of the path with the current node will be the best...
                    if (foundNodes.Contains(neighbour) == false || neighbour.gCost < foundNodes.Find(neighbour.Equals).gCost)
                    {
                        //... give the neighbour the current node as a parent
                        neighbour.parent = currentNode;
                        if (foundNodes.Contains(neighbour))
                        {
                            foundNodes.Remove(neighbour);
                        }
                        foundNodes.Add(neighbour);
                    }
                }
            }

            if (foundNodes.Count == 0)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Ties on f cost are broken by lower g cost, and nodes equal on both are all returned; an
        /// empty input returns an empty list.
        /// </summary>
        public List<Node> GetLowestFCostNodes(List<Node> foundNodes)
        {
            List<Node> newFoundNodes = new List<Node>();

            foreach (Node node in foundNodes)
            {

                if (newFoundNodes.Count == 0)
                {
                    newFoundNodes.Add(node);
                }
                else
                {
                    if (node.fCost < newFoundNodes[0].fCost)
                    {
                        newFoundNodes.Clear();
                        newFoundNodes.Add(node);
                    }
                    else if (node.fCost == newFoundNodes[0].fCost)
                    {
                        if (node.gCost < newFoundNodes[0].gCost)
                        {
                            newFoundNodes.Clear();
                            newFoundNodes.Add(node);
                        }
                        else if (node.gCost == newFoundNodes[0].gCost)
                        {
                            newFoundNodes.Add(node);
                        }
                    }
                }

            }

            return newFoundNodes;

        }

    }
}
