using UnityEngine;

namespace DevilLink2.Persistence
{
    /// <summary>
    /// Named text storage. SyncRoot lets callers lock several operations as one unit.
    /// </summary>
    public interface ISaveStorage
    {
        object SyncRoot { get; }
        bool Exists(string name);  string Read(string name);
        void WriteDurable(string name, string text); void Move(string source, string destination);
        void Delete(string name); bool TryAtomicReplace(string source, string destination);
    }
}
