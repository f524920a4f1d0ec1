/*
 * Base for data types that carry a version number. The copy constructor copies it through the
 * subclass's setter, and GetLatestTypeVersion reads LatestVersionAttribute from the runtime type,
 * returning 0 when the attribute is absent.
 */
using System;

namespace Valleza.Shared.Data {
    public abstract class VersionedType {
        protected VersionedType() { }

        protected VersionedType(VersionedType other) {
            if (other != null) {
                TypeVersion = other.TypeVersion;
            }
        }

        public abstract int TypeVersion { get; set; }

        public int GetLatestTypeVersion() {
            LatestVersionAttribute latest = (LatestVersionAttribute)Attribute.GetCustomAttribute(GetType(), typeof(LatestVersionAttribute));
            return latest != null ? latest.Version : 0;
        }
    }
}
