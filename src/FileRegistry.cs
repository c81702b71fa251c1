using System.Collections.Generic;

namespace Talrano.Genotype
{
    enum FileType
    {
        Data,
        Fmt,
        Annotation,
        ChromosomeVariation
    }

    /// <summary>
    /// One written file, as the manifest and the project list it.
    /// </summary>
    class FileReference
    {
        internal readonly FileType Type;
        internal readonly string Filepath;
        internal readonly string Description;

        internal FileReference(FileType type, string filepath, string description)
        {
            Type = type;
            Filepath = filepath;
            Description = description;
        }
    }

    /// <summary>
    /// The files an export has written, in the order they were registered, which is the order of
    /// the manifest and the project.
    /// </summary>
    class FileRegistry
    {
        readonly List<FileReference> files = new List<FileReference>();

        /// <summary>
        /// Whether the file was normalized is not listed in the manifest or the project, so it is
        /// not kept.
        /// </summary>
        internal void Register(FileType type, string filepath, string description, bool normalized)
        {
            files.Add(new FileReference(type, filepath, description));
        }

        /// <summary>
        /// True only when exactly one file of the type is registered.
        /// </summary>
        internal bool GetSingleFile(FileType type, out FileReference reference)
        {
            List<FileReference> found = files.FindAll(f => f.Type == type);
            reference = found.Count == 1 ? found[0] : null;
            return reference != null;
        }

        internal List<FileReference> GetAllFiles()
        {
            return new List<FileReference>(files);
        }
    }
}
