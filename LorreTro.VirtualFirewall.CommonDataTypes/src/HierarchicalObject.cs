/*
 * Holds a named node identified by a Guid, whose Items list holds child nodes of the same type, so
 * instances can form a tree of any depth.
 */
using System;
using System.Collections.Generic;

namespace LorreTro.VirtualFirewall.CommonDataTypes
{
    public class HierarchicalObject
    {
        public HierarchicalObject()
        { Items = new List<HierarchicalObject>(); }

        public HierarchicalObject(string name, Guid id)
            : this()
        {
            Name = name;
            Id = id;
        }

        public string Name { get; set; }
        public Guid Id { get; set; }
        public List<HierarchicalObject> Items { get; set; }
    }
}
