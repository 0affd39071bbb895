/*
 * Plain data holder for a cached license check: email, status, message and two UTC timestamps,
 * with no logic.
 */
using System;

namespace RevitLightingPlugin.Core
{
    public class LicenseLocalCache
    {
        public string Email { get; set; }
        public string Status { get; set; }
        public string Message { get; set; }
        public DateTime LastSuccessUtc { get; set; }
        public DateTime FirstSeenUtc { get; set; }
    }
}
