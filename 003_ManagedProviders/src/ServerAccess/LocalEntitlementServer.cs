/*
 * Answers destination and entitlement queries from two XML files kept in a per-user folder; the
 * token, client keys and server arguments are never read. Each list loads lazily on the first
 * query that finds it empty: an existing file is deserialized, otherwise three default entries are
 * created and written out. Read and write errors are swallowed, so a bad or unwritable file leaves
 * the list as it was instead of failing the query. PresentEntitlement builds a new instance for
 * each server call, so each call reads the files again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;

namespace ManagedProviders.ServerAccess
{
    /// <summary>
    /// Server access backed by local xml data
    /// </summary>
    public class LocalEntitlementServer : IServerAccess
    {
        /// <summary>
        /// Both lists start empty, and an empty Entries is what triggers a load, so a file that
        /// yields no entries is read again on every query.
        /// </summary>
        private Destinations _destinations = new Destinations();
        private EntitlementsTable _entitlements = new EntitlementsTable();
        public const string _subFolder = "TechSmith";

        /// <summary>
        /// XML shape of the destinations file; Entries has only a getter, and XmlSerializer fills
        /// such a list by adding to the instance the initializer created.
        /// </summary>
        public class Destinations
        {
            public List<Destination> Entries { get; } = new List<Destination>();
        }

        /// <summary>
        /// One feature flag for a destination; Entitled becomes the value the caller stores for
        /// Feature.
        /// </summary>
        public class FeatureEntitlement
        {
            public Entitlement.Feature Feature { get; set; }
            public bool Entitled { get; set; }
        }

        /// <summary>
        /// Destination holds the URL string GetEntitlementsAsync compares against, so it must match
        /// the selected destination's Url exactly, trailing slash included.
        /// </summary>
        public class DestinationEntitlements
        {
            public string Destination { get; set; }
            public List<FeatureEntitlement> Entitlements { get; set; } = new List<FeatureEntitlement>();
        }

        public class EntitlementsTable
        {
            public List<DestinationEntitlements> Entries { get; } = new List<DestinationEntitlements>();
        }

        /// <summary>
        /// Get the list of the users destinations
        /// </summary>
        /// <param name="accessToken">The access token</param>
        /// <param name="clientId">The client id for API access</param>
        /// <param name="clientSecret">The client secret for API access</param>
        /// <param name="server">The server enum</param>
        /// <returns>A list of destinations</returns>
        public IList<Destination> GetDestinations(Token accessToken, string clientId, string clientSecret, ServerEnum server)
        {
            // Loads only while the list is empty; after that the same list object is returned, so
            // a caller that changes it changes what this instance returns next.
            if (_destinations.Entries.Count == 0)
            {
                // Lazy load xml
                PopulateData(ref _destinations);
            }
            return _destinations.Entries;
        }

        /// <summary>
        /// Gets the users entitlements against desired features
        /// </summary>
        /// <param name="destinationUrl">The destination url to ask for</param>
        /// <param name="token">Authentication token obtained through an OAuth authentication event</param>
        /// <param name="clientId">Client secret retrieved through secure obfuscation</param>
        /// <param name="clientSecret">Client secret retrieved through secure obfuscation</param>
        /// <param name="server">Server to be used</param>
        /// <returns>The features and whether they are enabled</returns>
        public Task<IEnumerable<KeyValuePair<Entitlement.Feature, bool>>> GetEntitlementsAsync(string destinationUrl, Token token, string clientId, string clientSecret, ServerEnum server)
        {
            // The table loads before the URL is examined, so even an empty or malformed URL causes
            // a file read.
            if (_entitlements.Entries.Count == 0)
            {
                // Lazy load xml
                PopulateData(ref _entitlements);
            }
            List<KeyValuePair<Entitlement.Feature, bool>> features = new List<KeyValuePair<Entitlement.Feature, bool>>();
            // The result is produced synchronously; the task is already completed or faulted when
            // returned and nothing runs in the background.
            TaskCompletionSource<IEnumerable<KeyValuePair<Entitlement.Feature, bool>>> taskSource = new TaskCompletionSource<IEnumerable<KeyValuePair<Entitlement.Feature, bool>>>();
            // An empty URL is not an error: it yields a completed task with no pairs, which leaves
            // every feature flag in the caller untouched.
            if (string.IsNullOrEmpty(destinationUrl))
            {
                // Return nothing
                taskSource.SetResult(features);
                return taskSource.Task;
            }
            // A relative or malformed URL faults the task instead of throwing, so the failure
            // reaches the caller's continuation, where PresentEntitlement pushes the stale date
            // out by the retry interval and reports an error.
            if (!Uri.IsWellFormedUriString(destinationUrl, UriKind.Absolute))
            {
                taskSource.SetException(new UriFormatException(destinationUrl));
                return taskSource.Task;
            }
            if (!string.IsNullOrEmpty(destinationUrl))
            {
                // Find
                foreach (DestinationEntitlements destinationEntitlements in _entitlements.Entries.Where(e => destinationUrl == e.Destination))
                {
                    // Every entry whose Destination equals the URL by ordinal comparison
                    // contributes its pairs, so duplicate entries repeat features and the caller,
                    // assigning in order, keeps the last value per feature; an unknown URL yields
                    // an empty list.
                    features.AddRange(destinationEntitlements.Entitlements.Select(x => new KeyValuePair<Entitlement.Feature, bool>(x.Feature, x.Entitled)));
                }
            }
            taskSource.SetResult(features);
            return taskSource.Task;
        }

        /// <summary>
        /// Reads destinationsdata.xml if present; otherwise seeds three portals and saves them, so
        /// the defaults serve this call even when the save fails.
        /// </summary>
        private static void PopulateData(ref Destinations destinations)
        {
            var filename = Path.Combine(BaseFolder(), "destinationsdata.xml");
            // Does it exist
            if (File.Exists(filename))
            {
                PopulateData(ref destinations, filename);
                return;
            }

            // Generate default
            destinations.Entries.Add(new Destination { Description = "Primary Vendor Portal", Url = "https://portal1.vendor.example/", Logo = "https://assets.vendor.example/logoassets/icon-48x48.png" });
            destinations.Entries.Add(new Destination { Description = "Secondary Vendor Portal", Url = "https://portal2.vendor.example/", Logo = "https://assets.vendor.example/logoassets/icon-48x48.png" });
            destinations.Entries.Add(new Destination { Description = "Tertiary Vendor Portal", Url = "https://portal3.vendor.example/", Logo = "https://assets.vendor.example/logoassets/icon-48x48.png" });
            // SaveData catches its own errors, so an unwritable folder still leaves the defaults
            // in memory, and the next new instance finds no file and seeds them again.
            SaveData(destinations, filename);
        }

        /// <summary>
        /// Buffers the whole file in memory before deserializing; on success the ref parameter is
        /// replaced with the new object, and on any exception it keeps the object passed in.
        /// </summary>
        private static void PopulateData(ref Destinations destinations, string filename)
        {
            try
            {
                using (Stream stream = new MemoryStream())
                {
                    using (Stream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        fileStream.CopyTo(stream);
                        stream.Position = 0;
                        var serializer = new XmlSerializer(typeof(Destinations));
                        using (var xmlreader = new XmlTextReader(stream))
                        {
                            // No external resources are resolved and any DTD makes the reader
                            // throw, which the catch below turns into leaving the data unchanged.
                            xmlreader.XmlResolver = null;
                            xmlreader.DtdProcessing = DtdProcessing.Prohibit;
                            destinations = serializer.Deserialize(xmlreader) as Destinations;
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Settings file could be deleted, corrupt or not present
            }
        }

        private static void SaveData(Destinations destinations, string filename)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(Destinations));
                var namespaces = new XmlSerializerNamespaces();
                // Mapping the empty prefix to the empty namespace keeps the serializer from adding
                // xmlns:xsi and xmlns:xsd to the root element.
                namespaces.Add(string.Empty, string.Empty);
                using (MemoryStream stream = new MemoryStream())
                {
                    using (XmlTextWriter xmlwriter = new XmlTextWriter(stream, new UTF8Encoding()))
                    {
                        xmlwriter.Indentation = 4;
                        xmlwriter.IndentChar = ' ';
                        xmlwriter.Formatting = Formatting.Indented;
                        serializer.Serialize(xmlwriter, destinations, namespaces);
                        // Rewinds the buffer so CopyTo below writes the document from its start;
                        // left at the end, nothing would be copied.
                        stream.Position = 0;
                        // The folder is created only just before the write, and FileMode.Create
                        // replaces any existing file.
                        Directory.CreateDirectory(Path.GetDirectoryName(filename));
                        using (Stream fileStream = new FileStream(filename, FileMode.Create))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // File access issues or permissions issues
            }
        }

        /// <summary>
        /// Same pattern for entitlementdata.xml; the defaults use the same URLs as the default
        /// destinations and grant both features, so any default destination entitles everything.
        /// </summary>
        private static void PopulateData(ref EntitlementsTable data)
        {
            var filename = Path.Combine(BaseFolder(), "entitlementdata.xml");
            // Does it exist
            if (File.Exists(filename))
            {
                PopulateData(ref data, filename);
                return;
            }

            // Generate default
            data.Entries.Add(new DestinationEntitlements
            {
                Destination = "https://portal1.vendor.example/",
                Entitlements = new List<FeatureEntitlement> { new FeatureEntitlement { Feature = Entitlement.Feature.ContentCreator, Entitled = true },
                new FeatureEntitlement { Feature = Entitlement.Feature.WebAssembly, Entitled = true } }
            });
            data.Entries.Add(new DestinationEntitlements
            {
                Destination = "https://portal2.vendor.example/",
                Entitlements = new List<FeatureEntitlement> { new FeatureEntitlement { Feature = Entitlement.Feature.ContentCreator, Entitled = true },
                new FeatureEntitlement { Feature = Entitlement.Feature.WebAssembly, Entitled = true } }
            });
            data.Entries.Add(new DestinationEntitlements
            {
                Destination = "https://portal3.vendor.example/",
                Entitlements = new List<FeatureEntitlement> { new FeatureEntitlement { Feature = Entitlement.Feature.ContentCreator, Entitled = true },
                new FeatureEntitlement { Feature = Entitlement.Feature.WebAssembly, Entitled = true } }
            });
            SaveData(data, filename);
        }

        private static void PopulateData(ref EntitlementsTable data, string filename)
        {
            try
            {
                using (Stream stream = new MemoryStream())
                {
                    using (Stream fileStream = new FileStream(filename, FileMode.Open, FileAccess.Read))
                    {
                        fileStream.CopyTo(stream);
                        stream.Position = 0;
                        var serializer = new XmlSerializer(typeof(EntitlementsTable));
                        using (var xmlreader = new XmlTextReader(stream))
                        {
                            xmlreader.XmlResolver = null;
                            xmlreader.DtdProcessing = DtdProcessing.Prohibit;
                            data = serializer.Deserialize(xmlreader) as EntitlementsTable;
                        }
                    }
                }
            }
            catch (Exception)
            {
                //Settings file could be deleted, corrupt or not present
            }
        }

        private static void SaveData(EntitlementsTable data, string filename)
        {
            try
            {
                var serializer = new XmlSerializer(typeof(EntitlementsTable));
                var namespaces = new XmlSerializerNamespaces();
                namespaces.Add(string.Empty, string.Empty);
                using (MemoryStream stream = new MemoryStream())
                {
                    using (XmlTextWriter xmlwriter = new XmlTextWriter(stream, new UTF8Encoding()))
                    {
                        xmlwriter.Indentation = 4;
                        xmlwriter.IndentChar = ' ';
                        xmlwriter.Formatting = Formatting.Indented;
                        serializer.Serialize(xmlwriter, data, namespaces);
                        stream.Position = 0;
                        Directory.CreateDirectory(Path.GetDirectoryName(filename));
                        using (Stream fileStream = new FileStream(filename, FileMode.Create))
                        {
                            stream.CopyTo(fileStream);
                        }
                    }
                }
            }
            catch (Exception)
            {
                // File access issues or permissions issues
            }
        }

        /// <summary>
        /// Tries ApplicationData, then Personal, then the temp path, moving on whenever
        /// SpecialFolder returns empty, and always appends the subfolder.
        /// </summary>
        private static string BaseFolder()
        {
            // Get userappdata folder
            var specialFolder = SpecialFolder(Environment.SpecialFolder.ApplicationData);
            if (string.IsNullOrEmpty(specialFolder))
            {
                specialFolder = SpecialFolder(Environment.SpecialFolder.Personal);
                if (string.IsNullOrEmpty(specialFolder))
                {
                    specialFolder = Path.GetTempPath();
                }
            }
            return Path.Combine(specialFolder, _subFolder);
        }

        /// <summary>
        /// Returns the path when the folder exists or can be created; a refused creation returns
        /// empty, which sends BaseFolder to its next choice.
        /// </summary>
        private static string SpecialFolder(Environment.SpecialFolder specialFolder)
        {
            var root = Environment.GetFolderPath(specialFolder);
            if (Directory.Exists(root))
            {
                return root;
            }
            // Are we allowed to write to this folder
            try
            {
                Directory.CreateDirectory(root);
                return root;
            }
            catch (UnauthorizedAccessException)
            {
                return string.Empty;
            }
        }
    }
}
