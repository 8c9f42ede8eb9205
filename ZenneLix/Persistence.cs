/*
 * Stores object graphs with BinaryFormatter: the Model in one of two fixed files under Folder,
 * measurement lists at any path the caller names. LoadModel tries the model file, then the backup,
 * logging and skipping a file that fails to deserialize or holds no Model. Each write creates the
 * folder first and replaces any existing file.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Jalmebex.Domain;
using log4net;

namespace ZenneLix
{
    /// <summary>
    /// Stores the model, its backup and measurement (.lm) files as binary-serialized object
    /// graphs. The model lives beside the export folder.
    /// </summary>
    public class Persistence
    {
        private static readonly ILog _log = LogManager.GetLogger(typeof(Persistence));

        private const string ModelFileName = "JalmebexLink.model";
        private const string BackupFileName = "JalmebexLink.model.bak";

        public Persistence()
            : this(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Jalmebex", "Jalmebex LINK"))
        {
        }

        public Persistence(string folder)
        {
            Folder = folder;
        }

        public string Folder { get; private set; }

        public string ModelFile { get { return Path.Combine(Folder, ModelFileName); } }

        public string BackupFile { get { return Path.Combine(Folder, BackupFileName); } }

        /// <summary>
        /// Loads the saved model, or its backup when the model file can't be read; null when there
        /// is neither.
        /// </summary>
        public Model LoadModel()
        {
            foreach (string file in new[] { ModelFile, BackupFile })
            {
                if (!File.Exists(file))
                    continue;
                try
                {
                    return (Model)Read(file);
                }
                catch (Exception ex)
                {
                    _log.Error("Cannot read " + file, ex);
                }
            }
            return null;
        }

        public void SaveModel(Model model)
        {
            Write(ModelFile, model);
        }

        public void BackupModel(Model model)
        {
            Write(BackupFile, model);
        }

        public void SaveMeasurements(string fileName, List<Measurement> measurements)
        {
            Write(fileName, measurements);
        }

        public List<Measurement> LoadMeasurements(string fileName)
        {
            // No fallback here: a missing or unreadable file, or a graph of another type, throws
            // to the caller.
            return (List<Measurement>)Read(fileName);
        }

        private static void Write(string fileName, object graph)
        {
            string folder = Path.GetDirectoryName(Path.GetFullPath(fileName));
            Directory.CreateDirectory(folder);
            // File.Create empties an existing file at once, so a failed serialization leaves a
            // partial file, which LoadModel then skips for the backup.
            using (var stream = File.Create(fileName))
                new BinaryFormatter().Serialize(stream, graph);
        }

        private static object Read(string fileName)
        {
            using (var stream = File.OpenRead(fileName))
                return new BinaryFormatter().Deserialize(stream);
        }
    }
}
