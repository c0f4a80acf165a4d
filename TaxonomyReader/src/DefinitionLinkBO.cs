/*
 * Holds one definition extended link with its role, default dimensions, domains without members
 * and hypercubes, plus a lookup from target role to the hypercubes that name it. The lookup is
 * built on the first GetCubesForTargetRole call and is marked NonSerialized, so it is rebuilt
 * after deserialization.
 */
using System;
using System.Collections.Generic;

namespace TaxonomyReader
{
    [Serializable]
    public class DefinitionLinkBO
    {
        [NonSerialized]
        private Dictionary<string, List<HyperCubeBO>> _hyperCubesDict;

        public string Href { set; get; }

        public string ExtendedLinkRole { get; set; }

        public List<HycDimension> DefaultDimensions { set; get; }

        public List<HycDimension> DomainsWithoutMembers { set; get; }

        public List<HyperCubeBO> HyperCubes { set; get; }

        /// <summary>
        /// HyperCubes must be set before the first call, and cubes added later are not seen because
        /// the map is built only once and cubes with no TargetRole are skipped. An unknown role
        /// gets a new empty list, while a known role returns the cached list itself.
        /// </summary>
        public List<HyperCubeBO> GetCubesForTargetRole(string role)
        {
            List<HyperCubeBO> _list = null;

            if (_hyperCubesDict == null)
            {
                _hyperCubesDict = new Dictionary<string, List<HyperCubeBO>>();

                foreach (var cube in HyperCubes)
                {
                    if (cube.TargetRole != null)
                    {
                        if (!_hyperCubesDict.TryGetValue(cube.TargetRole, out _list))
                        {
                            _list = new List<HyperCubeBO>();

                            _hyperCubesDict.Add(cube.TargetRole, _list);
                        }

                        _list.Add(cube);
                    }
                }
            }

            _hyperCubesDict.TryGetValue(role, out _list);

            if (_list == null)
            {
                _list = new List<HyperCubeBO>();
            }

            return _list;
        }
    }
}
