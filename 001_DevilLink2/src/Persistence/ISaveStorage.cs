using System.IO;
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

    /// <summary>
    /// Each name is a file in one directory, created when first written. No engine calls, so
    /// background saves may use it.
    /// </summary>
    public sealed class FileSaveStorage : ISaveStorage
    {
        readonly string directory; readonly bool windowsStorage;
        public object SyncRoot { get; } = new object();
        public FileSaveStorage(string directory, bool windowsStorage) { this.directory = directory ?? throw new System.ArgumentNullException(nameof(directory)); this.windowsStorage = windowsStorage; }
        string PathOf(string name) => Path.Combine(directory, name);
        public bool Exists(string name) => File.Exists(PathOf(name));
        public string Read(string name) => File.ReadAllText(PathOf(name));
        public void WriteDurable(string name, string text)
        {
            Directory.CreateDirectory(directory);
            // WriteThrough plus Flush(true) reach the disk before the caller renames the file.
            using (var stream = new FileStream(PathOf(name), FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough))
            using (var writer = new StreamWriter(stream)) { writer.Write(text); writer.Flush(); stream.Flush(true); }
        }
        public void Move(string source, string destination) => File.Move(PathOf(source), PathOf(destination), true);
        public void Delete(string name) { if (File.Exists(PathOf(name))) File.Delete(PathOf(name)); }
        public bool TryAtomicReplace(string source, string destination)
        {
            try
            {
                // Windows replaces an existing file through ReplaceFile; elsewhere a rename over it is atomic.
                if (windowsStorage && File.Exists(PathOf(destination))) File.Replace(PathOf(source), PathOf(destination), null);
                else File.Move(PathOf(source), PathOf(destination), true);
                return true;
            }
            catch (IOException) { return false; }
            catch (System.UnauthorizedAccessException) { return false; }
        }
    }
}
