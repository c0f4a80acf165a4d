/*
 * Holds one definition link: its role, default dimensions, domains without members and hypercubes.
 * GetCubesForTargetRole groups the hypercubes by TargetRole in a dictionary built on first use,
 * then returns the group for the requested role.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader
{
    [Serializable]
    public class DefinitionLinkBO
    {
        public string Href { get; set; }
        public string ExtendedLinkRole { get; set; }
        public List<HycDimension> DefaultDimensions { get; set; }
        public List<HycDimension> DomainsWithoutMembers { get; set; }
        public List<HyperCubeBO> HyperCubes { get; set; }

        /// <summary>
        /// Cache of HyperCubes keyed by TargetRole. It is NonSerialized, so it is null after binary
        /// deserialization and is rebuilt on the next call. It is built only once, so hypercubes
        /// added to the list later are not seen.
        /// </summary>
        [NonSerialized]
        private Dictionary<string, List<HyperCubeBO>> _hyperCubesDict;

        public List<HyperCubeBO> GetCubesForTargetRole(string role)
        {
            List<HyperCubeBO> hycs = null;
            if (_hyperCubesDict == null)
            {
                _hyperCubesDict = new Dictionary<string, List<HyperCubeBO>>();
                // Hypercubes without a TargetRole are left out, so this method never returns them.
                foreach (var hyc in HyperCubes)
                {
                    if (hyc.TargetRole == null)
                        continue;
                    if (!_hyperCubesDict.TryGetValue(hyc.TargetRole, out hycs))
                    {
                        hycs = new List<HyperCubeBO>();
                        _hyperCubesDict.Add(hyc.TargetRole, hycs);
                    }
                    hycs.Add(hyc);
                }
            }
            _hyperCubesDict.TryGetValue(role, out hycs);
            // An unknown role gives a new empty list rather than null. A found list is the cached
            // one, so changing it also changes the cache.
            if(hycs == null)
                hycs = new List<HyperCubeBO>();
            return hycs;
        }
    }
}
