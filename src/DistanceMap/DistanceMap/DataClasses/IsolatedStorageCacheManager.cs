using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows;
using System.Runtime.Serialization;

namespace DistanceMap
{
    /// <summary>
    /// Provides methods to store and cache data in isolated storage on Windows Phone.
    /// </summary>
    public static class IsolatedStorageCacheManager<T>
    {
        /// <summary>
        /// Stores an object in the application's isolated storage.
        /// </summary>
        /// <param name="filename">A string containing the file name.</param>
        /// <param name="obj">A serializable object of type T.</param>
        public static void Store(string filename, T obj)
        {
                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                // FileMode.Create truncates any existing file, so Store replaces rather than
                // appends. If WriteObject throws, the file is left truncated or partly written.
                using (IsolatedStorageFileStream isfs = isf.OpenFile(filename, FileMode.Create))
                {
                    // The serializer is bound to T exactly, so the file must be read back with the
                    // same T.
                    DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                    serializer.WriteObject(isfs, obj);
                }
        }


        /// <summary>
        /// Retrieves a cached object from the application's isolated storage.
        /// </summary>
        /// <param name="filename">A string containing the file name.</param>
        /// <returns>Object of type T.</returns>
        public static T Retrieve(string filename)
        {
            T retval;
            retval = default(T);

                IsolatedStorageFile isf = IsolatedStorageFile.GetUserStoreForApplication();
                // A missing file yields default(T), which is null for reference types, instead of
                // an exception. A file that exists but does not parse throws from ReadObject.
                if (isf.FileExists(filename))
                {
                    using (IsolatedStorageFileStream isfs = isf.OpenFile(filename, FileMode.Open))
                    {
                        DataContractSerializer serializer = new DataContractSerializer(typeof(T));
                        retval = (T)serializer.ReadObject(isfs);
                    }
                }
           
            return retval;
        }
    }
}
