/*
 * Snapshot of a suggested move in one session: the two tile ids and a private copy of the link
 * path.
 */
using System;
using System.Collections.Generic;
using DevilLink2.Core;

namespace DevilLink2.Gameplay
{
    public sealed class HintInfo
    {
        public const double DurationSeconds = 1.6;
        public Guid SessionId { get; } public int FirstId { get; } public int SecondId { get; }
        public IReadOnlyList<GridPosition> Path { get; }
        internal HintInfo(Guid sessionId, BoardMove move) { SessionId = sessionId; FirstId = move.First.Id; SecondId = move.Second.Id; Path = new List<GridPosition>(move.Path).AsReadOnly(); }
    }
}
