/*
 * Wraps the application's isolated storage in static helpers that list, read, save and delete
 * files holding objects that load and write themselves through the session reader and writer
 * types. One private instance holds the store, opened when the class is first used. Single-file
 * reads, writes and deletes run under a lock on the helper's type, and LoadAllObjects holds that
 * same lock across listing and loading; the lock is re-entrant, so the nested LoadObject calls do
 * not block. Paths are built as "directory/fileName", and a missing file yields null or default
 * rather than an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.IO.IsolatedStorage; //Isolated Storage Specific Library

namespace Analytics
{
    class IsolatedStorageHelper
    {
        private IsolatedStorageHelper() {
            FileSystem = IsolatedStorageFile.GetUserStoreForApplication ();
        }
        /// <summary>
        /// Created by the static initializer, so GetUserStoreForApplication runs once and every
        /// static method works on this one store.
        /// </summary>
        static IsolatedStorageHelper instance = new IsolatedStorageHelper();

        IsolatedStorageFile fileSystem;

        protected internal IsolatedStorageHelper(UIntPtr dummy) {
        }

        IsolatedStorageFile FileSystem
        {
            get {
                return this.fileSystem;
            }
            set {
                this.fileSystem = value;
            }
        }

        public static void EnsureDirectory(string directory) {
            if (instance.FileSystem.DirectoryExists(directory) == false) {
                Logger.Log("Creating directory {0}" + directory);
                instance.FileSystem.CreateDirectory(directory);
            }
        }

        public static string[] ListFiles(string directory) {
            return ListFiles(directory, null);
        }

        public static string[] ListFiles(string directory, string prefix) {
            if (directory != null && directory.EndsWith("/") == false) {
                directory += "/";
            }

            if (instance.FileSystem.DirectoryExists(directory) == false) {
                return new string[0];
            }

            directory += "*";

            IEnumerable<string> files = string.IsNullOrEmpty(directory) ? instance.FileSystem.GetFileNames() : instance.FileSystem.GetFileNames(directory);

            if (string.IsNullOrEmpty(prefix) == false) {
                files = files.Where(name => name.StartsWith(prefix));
            }

            var sortedFiles = files
                .OrderBy(name => name)
                .ToArray();

            Logger.Log("Processed files: " + sortedFiles.Count() + "\r \n " + string.Join(",", sortedFiles));
            return sortedFiles;
        }

        public static T LoadObject<T>(string fileName) where T : ISessionListener {
            return LoadObject<T>(null, fileName);
        }

        /// <summary>
        /// The directory is joined with "/" before the existence check; a missing file returns
        /// default(T), which is null when T is a reference type.
        /// </summary>
        public static T LoadObject<T>(string directory, string fileName) where T : ISessionListener {
            if (directory != null) {
                fileName = directory + "/" + fileName;
            }

            lock (typeof(IsolatedStorageHelper)) { 
                if (instance.FileSystem.FileExists(fileName) == false) {
                    return default(T);
                }

                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Open, instance.FileSystem)) {
                    return ReadObject<T>(stream);
                }
            }
        }

        /// <summary>
        /// Null results from LoadObject, from missing files or failed reads, are skipped, so the
        /// list holds only objects that loaded.
        /// </summary>
        public static List<T> LoadAllObjects<T>(string directory, string prefix) where T : ISessionListener {
            List<T> result = new List<T>();

            lock(typeof(IsolatedStorageHelper)) {
                foreach(string fileName in ListFiles(directory, prefix)) {
                    T item = LoadObject<T>(directory, fileName);
                    if (item != null) {
                        result.Add(item);
                    }
                }
            }

            return result;
        }

        public static byte[] ReadBytes(string fileName) {
            return ReadBytes(null, fileName);
        }

        public static byte[] ReadBytes(string directory, string fileName) {
            if (directory != null) {
                fileName = directory + "/" + fileName;
            }

            lock (typeof(IsolatedStorageHelper)) {
                if (instance.FileSystem.FileExists(fileName) == false) {
                    return null;
                }

                using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Open, instance.FileSystem)) {
                    if (stream == null) {
                        return null;
                    }

                    using (BinaryReader reader = new BinaryReader(stream)) {
                        // Reads the whole file in one call, using the stream length as the byte
                        // count.
                        return reader.ReadBytes((int)stream.Length);
                    }
                }
            }
        }

        public static T FromBytes<T>(byte[] data) where T : ISessionListener {
            using (MemoryStream memoryStream = new MemoryStream(data)) {
                return ReadObject<T>(memoryStream);
            }
        }

        /// <summary>
        /// Builds a T with its parameterless constructor and lets it fill itself from the stream;
        /// any exception is logged and turned into default(T), so a failed read looks the same to
        /// callers as a missing file.
        /// </summary>
        static T ReadObject<T>(Stream stream) where T : ISessionListener {
            if (stream == null) {
                return default(T);
            }

            try {
                T obj = Activator.CreateInstance<T>();
                obj.LoadFrom(new BinarySessionReader(stream));

                return obj;

            } catch (Exception e) {
                Logger.Log(Logger.LogLevel.Error, "Load exception: " + e.StackTrace);
                return default(T);
            }
        }

        public static void SaveObject(string fileName, ISessionListener value) {
            SaveObject(null, fileName, value);
        }

        /// <summary>
        /// A null value deletes the file instead of writing it; otherwise FileMode.Create creates
        /// the file or truncates an existing one before the object writes itself into it.
        /// </summary>
        public static void SaveObject(string directory, string fileName, ISessionListener value) {
            Logger.Log("Save " + fileName + " dir " + directory);

            if (string.IsNullOrEmpty(directory) == false) {
                fileName = directory + "/" + fileName;
            }

            lock (typeof(IsolatedStorageHelper)) {
                if (value == null) {
                    if (instance.FileSystem.FileExists(fileName)) {
                        instance.FileSystem.DeleteFile(fileName);
                    }
                } else {
                    using (IsolatedStorageFileStream stream = new IsolatedStorageFileStream(fileName, FileMode.Create, instance.FileSystem)) {
                        try {
                            value.WriteTo(new IDataWriter(stream));
                        } catch (Exception e) {
                            Logger.Log(Logger.LogLevel.Error, "Save exception: " + e.StackTrace);
                        }
                    }
                }
            }
        }

        public static void RemoveFile(string fileName) {
            RemoveFile(null, fileName);
        }

        /// <summary>
        /// Removing a file that does not exist does nothing, and an empty directory means the name
        /// is used as it is.
        /// </summary>
        public static void RemoveFile(string directory, string fileName) {
            Logger.Log("Delete " + fileName + " dir " + directory);
            if (string.IsNullOrEmpty(directory) == false) {
                fileName = directory + "/" + fileName;
            }

            lock (typeof(IsolatedStorageHelper)) {
                if (instance.FileSystem.FileExists(fileName)) {
                    instance.FileSystem.DeleteFile(fileName);
                }
            }
        }
    }
}
