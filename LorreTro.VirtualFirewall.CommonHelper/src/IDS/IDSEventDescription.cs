/*
 * Holds one IDS map-file entry: generation and signature ids, description text, and reference
 * addresses, with the address list created empty.
 */
using System.Collections.Generic;

namespace LorreTro.VirtualFirewall.CommonHelper.IDS
{
    public class IDSEventDescription
    {
        public IDSEventDescription()
        {
            URLsList =new List<string>();
        }

        public long GenerationId { get; set; }
        public long SignatureId { get; set; }
        public string Description { get; set; }
        public List<string> URLsList { get; set; }
    }
}
