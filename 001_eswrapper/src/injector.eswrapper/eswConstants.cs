/*
 * Holds four descriptive strings about a known extended property. ToString returns only the
 * canonical names, so lists and debuggers show those.
 */
namespace injector.eswrapper
{
    public struct KnownExtendedPropertyInfo
    {
        public string CanonicalNames;
        public string AlternateNames;
        public string Areas;
        public string References;

        public KnownExtendedPropertyInfo(string canonicalNames, string alternateNames,
            string areas, string references)
        {
            CanonicalNames = canonicalNames;
            AlternateNames = alternateNames;
            Areas = areas;
            References = references;
        }

        public override string ToString()
        {
            return CanonicalNames;
        }
    }
}
