/*
 * Pairs a named user right with its list of scopes, and ToString shows the name.
 */
using System.Collections.Generic;

namespace DirectDataLink.Entities
{
    public class UserRight
    {
        public string Name { get; set; }
        public List<string> Scopes { get; set; }

        public override string ToString()
        {
            return this.Name;
        }
    }
}
