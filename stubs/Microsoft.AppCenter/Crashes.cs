// Stand-in for Microsoft.AppCenter.Crashes.Crashes: an error report is written to the error output
// instead of being sent.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            Console.Error.WriteLine("Crashes: " + (properties == null ? "" : string.Join(", ", properties.Select(p => $"{p.Key}={p.Value}")) + ": ") + exception);
        }
    }
}
