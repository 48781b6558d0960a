using System;
using System.IO;
using CPDLL;
using CPDLLBlobs;

namespace Security.Tests.CPDLL
{
    /// <summary>
    /// Writes one stand-in CPDLL.blobs beside the tests' CPDLL.dll, once a run, with the writer of
    /// stubs/CPDLLBlobs (sign-in stand-in on 127.0.0.1:44301, signing API on 127.0.0.1:44302).
    /// Every test that reaches CPHelper calls Ensure first.
    /// </summary>
    public static class StandInBlobFile
    {
        public const int IdPort = 44301, ApiPort = 44302;

        private static readonly Lazy<StandInBlobs> blobs = new Lazy<StandInBlobs>(() =>
        {
            var b = new StandInBlobs(IdPort, ApiPort);
            b.Write(Path.Combine(Path.GetDirectoryName(typeof(CPHelper).Assembly.Location), "CPDLL.blobs"));
            return b;
        });

        public static StandInBlobs Ensure() => blobs.Value;
    }
}
