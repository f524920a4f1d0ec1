/*
 * A class-level attribute carrying one integer, the latest version for the tagged type.
 */
using System;

namespace Valleza.Shared.Data {
    [AttributeUsage(AttributeTargets.Class)]
    public class LatestVersionAttribute : Attribute {
        public readonly int Version;

        public LatestVersionAttribute(int version) {
            Version = version;
        }
    }
}
