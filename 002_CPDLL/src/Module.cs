/*
 * Serves named byte arrays that are read from a text file beside the assembly. The file is parsed
 * once, on the first request for any of them. Each property passes its own name through nameof to
 * Get, which looks it up in a case-sensitive dictionary, so a property's name must match its
 * line's name exactly. The dictionary is built under a lock and kept only once the whole file has
 * parsed. A read that fails leaves nothing cached, and the next request tries the file again.
 */
using System;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// The byte blobs that CPHelper decrypts with StringDecryptor. They are not in the source: the
/// deployment puts the data file CPDLL.blobs beside CPDLL.dll, one line a blob with its name, a
/// space and its bytes in base64. The file is read once, at the first blob asked for.
/// </summary>
internal static class Module
{
    /// <summary>
    /// Joined with the assembly's directory by FilePath.
    /// </summary>
    internal const string FileName = "CPDLL.blobs";

    /// <summary>
    /// Guards the first load of blobs. Every lookup goes through Get and takes this lock, so two
    /// threads never parse the file at once.
    /// </summary>
    private static readonly object sync = new object();
    /// <summary>
    /// Stays null until a load succeeds. After that it is shared by all callers for the life of the
    /// process and never reloaded, so later edits to the file are not seen.
    /// </summary>
    private static Dictionary<string, byte[]> blobs;

    /// <summary>
    /// Get makes a new wrapper on each call but hands it the cached array. Every read of one
    /// property therefore sees the same array, and a write through Bytes shows in later reads.
    /// </summary>
    internal sealed class Blob
    {
        internal Blob(byte[] bytes) { Bytes = bytes; }

        public byte[] Bytes { get; }
    }

    /// <summary>
    /// The directory of the file the assembly was loaded from, e.g. CPDLL.dll in C:\App gives
    /// C:\App\CPDLL.blobs.
    /// </summary>
    internal static string FilePath
    {
        get { return Path.Combine(Path.GetDirectoryName(typeof(Module).Assembly.Location), FileName); }
    }

    /// <summary>
    /// Loads the dictionary on first use, then returns the named entry. Both steps run inside the
    /// lock.
    /// </summary>
    private static Blob Get(string name)
    {
        lock (sync)
        {
            if (blobs == null)
            {
                string path = FilePath;
                // Throws FileNotFoundException and leaves blobs null, so the next call looks for
                // the file again.
                if (!File.Exists(path))
                    throw new FileNotFoundException("The blob file " + path + " is missing.", path);
                // The file is filled into a local dictionary and assigned only at the end. A
                // FormatException from Convert.FromBase64String on a bad line therefore leaves
                // blobs null rather than half filled.
                var read = new Dictionary<string, byte[]>();
                foreach (string line in File.ReadAllLines(path))
                {
                    // Splitting on spaces or tabs and dropping empty entries means leading
                    // whitespace and runs of separators still give two parts. For example, a name,
                    // two spaces, then the base64 text give exactly two.
                    string[] parts = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    // Lines that split into any other count, such as blank lines or lines with
                    // extra words, are skipped without error. A name that appears twice keeps the
                    // bytes of its last line.
                    if (parts.Length == 2)
                        read[parts[0]] = Convert.FromBase64String(parts[1]);
                }
                blobs = read;
            }
            byte[] bytes;
            // A name absent from the file fails only when its property is read. The rest of the
            // file still loads and stays cached.
            if (!blobs.TryGetValue(name, out bytes))
                throw new InvalidDataException(name + " is not in the blob file " + FilePath + ".");
            return new Blob(bytes);
        }
    }

    /// <summary>
    /// Each property reads the cache through Get on every access. Renaming a property changes the
    /// key it asks for, because the key comes from nameof.
    /// </summary>
    internal static Blob Blob01Of8 => Get(nameof(Blob01Of8));
    internal static Blob Blob02Of8 => Get(nameof(Blob02Of8));
    internal static Blob Blob03Of16 => Get(nameof(Blob03Of16));
    internal static Blob Blob04Of928 => Get(nameof(Blob04Of928));
    internal static Blob Blob05Of16 => Get(nameof(Blob05Of16));
    internal static Blob Blob06Of1232 => Get(nameof(Blob06Of1232));
    internal static Blob Blob07Of48 => Get(nameof(Blob07Of48));
    internal static Blob Blob08Of48 => Get(nameof(Blob08Of48));
    internal static Blob Blob09Of32 => Get(nameof(Blob09Of32));
    internal static Blob Blob10Of32 => Get(nameof(Blob10Of32));
    internal static Blob Blob11Of64 => Get(nameof(Blob11Of64));
    internal static Blob Blob12Of48 => Get(nameof(Blob12Of48));
    internal static Blob Blob13Of32 => Get(nameof(Blob13Of32));
    internal static Blob Blob14Of32 => Get(nameof(Blob14Of32));
    internal static Blob Blob15Of64 => Get(nameof(Blob15Of64));
    internal static Blob Blob16Of48 => Get(nameof(Blob16Of48));
    internal static Blob Blob17Of32 => Get(nameof(Blob17Of32));
    internal static Blob Blob18Of32 => Get(nameof(Blob18Of32));
    internal static Blob Blob19Of64 => Get(nameof(Blob19Of64));
    internal static Blob Blob20Of64 => Get(nameof(Blob20Of64));
    internal static Blob Blob21Of32 => Get(nameof(Blob21Of32));
    internal static Blob Blob22Of32 => Get(nameof(Blob22Of32));
    internal static Blob Blob23Of48 => Get(nameof(Blob23Of48));
    internal static Blob Blob24Of48 => Get(nameof(Blob24Of48));
    internal static Blob Blob25Of32 => Get(nameof(Blob25Of32));
    internal static Blob Blob26Of32 => Get(nameof(Blob26Of32));
    internal static Blob Blob27Of48 => Get(nameof(Blob27Of48));
    internal static Blob Blob28Of48 => Get(nameof(Blob28Of48));
    internal static Blob Blob29Of32 => Get(nameof(Blob29Of32));
    internal static Blob Blob30Of32 => Get(nameof(Blob30Of32));
    internal static Blob Blob31Of64 => Get(nameof(Blob31Of64));
    internal static Blob Blob32Of48 => Get(nameof(Blob32Of48));
    internal static Blob Blob33Of32 => Get(nameof(Blob33Of32));
    internal static Blob Blob34Of32 => Get(nameof(Blob34Of32));
    internal static Blob Blob35Of64 => Get(nameof(Blob35Of64));
    internal static Blob Blob36Of64 => Get(nameof(Blob36Of64));
    internal static Blob Blob37Of32 => Get(nameof(Blob37Of32));
    internal static Blob Blob38Of32 => Get(nameof(Blob38Of32));
    internal static Blob Blob39Of64 => Get(nameof(Blob39Of64));
    internal static Blob Blob40Of48 => Get(nameof(Blob40Of48));
    internal static Blob Blob41Of32 => Get(nameof(Blob41Of32));
    internal static Blob Blob42Of32 => Get(nameof(Blob42Of32));
    internal static Blob Blob43Of64 => Get(nameof(Blob43Of64));
    internal static Blob Blob44Of64 => Get(nameof(Blob44Of64));
    internal static Blob Blob45Of32 => Get(nameof(Blob45Of32));
    internal static Blob Blob46Of32 => Get(nameof(Blob46Of32));
    internal static Blob Blob47Of48 => Get(nameof(Blob47Of48));
    internal static Blob Blob48Of48 => Get(nameof(Blob48Of48));
    internal static Blob Blob49Of32 => Get(nameof(Blob49Of32));
    internal static Blob Blob50Of32 => Get(nameof(Blob50Of32));
    internal static Blob Blob51Of64 => Get(nameof(Blob51Of64));
    internal static Blob Blob52Of64 => Get(nameof(Blob52Of64));
    internal static Blob Blob53Of32 => Get(nameof(Blob53Of32));
    internal static Blob Blob54Of32 => Get(nameof(Blob54Of32));
    internal static Blob Blob55Of32 => Get(nameof(Blob55Of32));
    internal static Blob Blob56Of32 => Get(nameof(Blob56Of32));
    internal static Blob Blob57Of32 => Get(nameof(Blob57Of32));
    internal static Blob Blob58Of32 => Get(nameof(Blob58Of32));
    internal static Blob Blob59Of48 => Get(nameof(Blob59Of48));
    internal static Blob Blob60Of32 => Get(nameof(Blob60Of32));
    internal static Blob Blob61Of32 => Get(nameof(Blob61Of32));
    internal static Blob Blob62Of32 => Get(nameof(Blob62Of32));
    internal static Blob Blob63Of64 => Get(nameof(Blob63Of64));
    internal static Blob Blob64Of64 => Get(nameof(Blob64Of64));
    internal static Blob Blob65Of32 => Get(nameof(Blob65Of32));
    internal static Blob Blob66Of32 => Get(nameof(Blob66Of32));
    internal static Blob Blob67Of64 => Get(nameof(Blob67Of64));
    internal static Blob Blob68Of64 => Get(nameof(Blob68Of64));
    internal static Blob Blob69Of32 => Get(nameof(Blob69Of32));
    internal static Blob Blob70Of32 => Get(nameof(Blob70Of32));
    internal static Blob Blob71Of64 => Get(nameof(Blob71Of64));
    internal static Blob Blob72Of64 => Get(nameof(Blob72Of64));
    internal static Blob Blob73Of32 => Get(nameof(Blob73Of32));
    internal static Blob Blob74Of32 => Get(nameof(Blob74Of32));
    internal static Blob Blob75Of64 => Get(nameof(Blob75Of64));
    internal static Blob Blob76Of64 => Get(nameof(Blob76Of64));
    internal static Blob Blob77Of32 => Get(nameof(Blob77Of32));
    internal static Blob Blob78Of32 => Get(nameof(Blob78Of32));
    internal static Blob Blob79Of48 => Get(nameof(Blob79Of48));
    internal static Blob Blob80Of48 => Get(nameof(Blob80Of48));
    internal static Blob Blob81Of32 => Get(nameof(Blob81Of32));
    internal static Blob Blob82Of32 => Get(nameof(Blob82Of32));
    internal static Blob Blob83Of64 => Get(nameof(Blob83Of64));
    internal static Blob Blob84Of64 => Get(nameof(Blob84Of64));
    internal static Blob Blob85Of32 => Get(nameof(Blob85Of32));
    internal static Blob Blob86Of32 => Get(nameof(Blob86Of32));
    internal static Blob Blob87Of64 => Get(nameof(Blob87Of64));
    internal static Blob Blob88Of64 => Get(nameof(Blob88Of64));
    internal static Blob Blob89Of32 => Get(nameof(Blob89Of32));
    internal static Blob Blob90Of32 => Get(nameof(Blob90Of32));
    /// <summary>
    /// Like every property above, only the first access of any one of them reads the file. Later
    /// accesses are dictionary lookups under the lock.
    /// </summary>
    internal static Blob Blob91Of16 => Get(nameof(Blob91Of16));
    internal static Blob Blob92Of16 => Get(nameof(Blob92Of16));
}
