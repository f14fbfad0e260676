/*
 * Decides whether two equal-symbol tiles can be linked by at most three straight segments that
 * cross only empty cells or the ring just outside the board, and returns the corners of that path.
 * TryFindPath runs a breadth-first search whose state is a cell, a travel direction and the turns
 * taken so far. Enqueue filters each step, and BuildPath follows parent links back and keeps only
 * the start, the corners and the end. GridPosition is the coordinate value type used throughout.
 */
using System;
using System.Collections.Generic;

namespace DevilLink2.Core
{
    public readonly struct GridPosition : IEquatable<GridPosition>
    {
        public int Row { get; }
        public int Column { get; }
        public GridPosition(int row, int column) { Row = row; Column = column; }
        public bool Equals(GridPosition other) { return Row == other.Row && Column == other.Column; }
        public override bool Equals(object obj)
        {
            return obj is GridPosition && Equals((GridPosition)obj);
        }
        public override int GetHashCode() { return Row * 397 ^ Column; }
        public override string ToString() { return string.Format("({0}, {1})", Row, Column); }
        public static bool operator ==(GridPosition a, GridPosition b) { return a.Equals(b); }
        public static bool operator !=(GridPosition a, GridPosition b) { return !a.Equals(b); }
    }

    public sealed class LinkPathFinder
    {
        private sealed class Node
        {
            public readonly GridPosition Position; public readonly int Direction;
            public readonly int Turns; public readonly Node Parent;
            public Node(GridPosition position, int direction, int turns, Node parent)
            { Position = position; Direction = direction; Turns = turns; Parent = parent; }
        }
        /// <summary>
        /// Direction indices as row and column deltas: 0 up, 1 down, 2 left, 3 right.
        /// </summary>
        private static readonly int[] Dr = { -1, 1, 0, 0 };
        private static readonly int[] Dc = { 0, 0, -1, 1 };

        public bool TryFindPath(Board board, GridPosition start, GridPosition target,
            out IReadOnlyList<GridPosition> path)
        {
            if (board == null) throw new ArgumentNullException("board");
            path = Array.Empty<GridPosition>();
            if (start == target || !board.Contains(start.Row, start.Column) ||
                !board.Contains(target.Row, target.Column)) return false;
            Tile a = board.GetTile(start.Row, start.Column), b = board.GetTile(target.Row, target.Column);
            if (a == null || b == null || a.Symbol != b.Symbol) return false;
            // Logical grid coordinates -1 ... rows/columns provide the exterior
            // road. Paths are limited to at most three straight segments.
            var visited = new bool[board.Rows + 2, board.Columns + 2, 4, 3];
            var queue = new Queue<Node>();
            var root = new Node(start, -1, 0, null);
            // The root has no direction, so the first step in any direction costs no turn.
            for (int d = 0; d < 4; d++) Enqueue(root, d, 0, board, target, visited, queue);
            while (queue.Count > 0)
            {
                Node node = queue.Dequeue();
                // The target is tested when dequeued. Every step costs the same, so the first
                // arrival uses the fewest cells among allowed paths.
                if (node.Position == target) { path = BuildPath(node); return true; }
                for (int d = 0; d < 4; d++)
                {
                    // Any change of direction, including a reversal, counts as one turn; a third
                    // turn would make a fourth segment.
                    int turns = node.Turns + (d == node.Direction ? 0 : 1);
                    if (turns <= 2) Enqueue(node, d, turns, board, target, visited, queue);
                }
            }
            return false;
        }

        private static void Enqueue(Node parent, int direction, int turns, Board board,
            GridPosition target, bool[,,,] visited, Queue<Node> queue)
        {
            var p = new GridPosition(parent.Position.Row + Dr[direction], parent.Position.Column + Dc[direction]);
            if (p.Row < -1 || p.Row > board.Rows || p.Column < -1 || p.Column > board.Columns) return;
            // Occupied cells block the path, except the target itself; cells in the outer ring are
            // never occupied.
            if (p != target && board.Contains(p.Row, p.Column) && !board.IsEmpty(p.Row, p.Column)) return;
            // A state already reached with the same direction and turn count is skipped, which
            // bounds the search by the size of the array.
            if (visited[p.Row + 1, p.Column + 1, direction, turns]) return;
            visited[p.Row + 1, p.Column + 1, direction, turns] = true;
            queue.Enqueue(new Node(p, direction, turns, parent));
        }

        private static IReadOnlyList<GridPosition> BuildPath(Node end)
        {
            var reversed = new List<GridPosition>();
            for (Node n = end; n != null; n = n.Parent) reversed.Add(n.Position);
            reversed.Reverse();
            var path = new List<GridPosition> { reversed[0] };
            // A middle point is a corner when its incoming and outgoing steps differ. Example:
            // (0,0), (0,1), (0,2), (1,2) reduces to (0,0), (0,2), (1,2).
            for (int i = 1; i < reversed.Count - 1; i++)
            {
                GridPosition prev = reversed[i - 1], current = reversed[i], next = reversed[i + 1];
                if (current.Row - prev.Row != next.Row - current.Row ||
                    current.Column - prev.Column != next.Column - current.Column) path.Add(current);
            }
            path.Add(reversed[reversed.Count - 1]);
            return path.AsReadOnly();
        }
    }
}
