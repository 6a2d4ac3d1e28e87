/*
 * Pairs one pick-list value with its Id, which AttributePickList sets to the row's 1-based
 * position.
 */
using System;

namespace FDOAddIn.Common
{
    public class AttributePickListItem
    {
        public string Value { get; set; }
        public UInt32 Id { get; set; }

        public AttributePickListItem(string value, UInt32 id)
        {
            Value = value;
            Id = id;
        }
    }
}
