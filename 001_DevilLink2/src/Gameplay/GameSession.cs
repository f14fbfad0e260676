/*
 * Creates and holds one playable session: a catalog level, the seed it was generated from, and the
 * board built for it. GameSessionFactory picks the level after the mode's highest clear, or takes
 * an explicit catalog level. It generates a board from the level's size and the seed and hands it
 * to Initialize. Initialize accepts a board only once, and only when its dimensions and tile count
 * match the level.
 */
using System;
using DevilLink2.Core;
using DevilLink2.Interaction;

namespace DevilLink2.Gameplay
{
    public sealed class GameSession
    {
        public Guid Id { get; } = Guid.NewGuid();
        public GameMode Mode => Definition.Mode;
        public LevelDefinition Definition { get; }
        public Board Board { get; private set; }
        public int RandomSeed { get; }
        public SessionInitializationState InitializationState { get; private set; }
        public bool IsInitialized => InitializationState == SessionInitializationState.Ready;

        internal GameSession(LevelDefinition definition, int randomSeed)
        {
            Definition = definition ?? throw new ArgumentNullException(nameof(definition));
            RandomSeed = randomSeed;
        }

        internal void Initialize(Board board)
        {
            if (IsInitialized) throw new InvalidOperationException("Session already initialized.");
            if (board == null) throw new ArgumentNullException(nameof(board));
            // The board must be full; for example, a 6-column, 4-row level needs exactly 24
            // remaining tiles.
            if (board.Columns != Definition.Columns || board.Rows != Definition.Rows
                || board.RemainingTileCount != Definition.Columns * Definition.Rows)
                throw new ArgumentException("Generated board does not match level definition.", nameof(board));
            Board = board;
            InitializationState = SessionInitializationState.Ready;
        }
    }

    public sealed class GameSessionFactory
    {
        public GameSession Create(GameMode mode, ModeProgress progress, int randomSeed)
        {
            if (progress == null) throw new ArgumentNullException(nameof(progress));
            LevelDefinition definition = LevelCatalog.GetNextLevel(mode, progress.GetHighestCleared(mode));
            return CreateForLevel(definition, randomSeed);
        }

        internal GameSession CreateForLevel(LevelDefinition definition, int randomSeed)
        {
            if (definition == null) throw new ArgumentNullException(nameof(definition));
            // Only the exact catalog instance is accepted, so a copied or hand-built definition
            // with the same mode and level is rejected.
            if (!ReferenceEquals(LevelCatalog.Get(definition.Mode, definition.Level), definition))
                throw new ArgumentException("Use the original catalog definition.", nameof(definition));
            var session = new GameSession(definition, randomSeed);
            session.Initialize(BoardGenerator.Generate(definition.Columns, definition.Rows, randomSeed));
            return session;
        }
    }
}
