/*
 * Fills a named pick list from a SQL query. InitByQuery runs Query on the connection named by
 * ConnectionName through Reader.SQLQuery and appends one item per returned string. Query and
 * ConnectionName start null and must both be set before that call does anything.
 */
using System;
using System.Collections.Generic;
using OSGeo.FDO.Commands.SQL;
using OSGeo.FDO.Commands.Select;
using OSGeo.FDO.Commands.Feature;

using FDOAddIn.MS32;

namespace FDOAddIn.Common
{
    public class AttributePickList : List<AttributePickListItem>
    {
        public string Name { get; set; }
        public string Query { get; set; }
        public string ConnectionName { get; set; }

        public AttributePickList(string name)
        {
            Name = name;
            Query = null;
            ConnectionName = null;
        }
        public void InitByQuery()
        {
            try
            {
                // If either value is missing, the method returns without a message and adds no
                // items.
                if ((Query != null) && (ConnectionName != null))
                {
                    // Init FDO connection
                    List<string> list = Reader.SQLQuery(ConnectionName, Query);

                    if (list != null)
                    {
                        // Items are appended to any already present; the list is not cleared
                        // first.
                        for (int i = 0; i < list.Count; i++)
                        {
                            string text = list[i];
                            // Quotes and spaces are trimmed from both ends, and Ids are 1-based
                            // positions. For example, rows "'A'" and " B " give ("A", 1) and ("B",
                            // 2).
                            AttributePickListItem item = new AttributePickListItem(text.Trim('\'', ' '), (UInt32)(i + 1));
                            this.Add(item);
                        }
                    }
                    else
                    {
                        DgnHelper.ShowMessage(MessagePriority.Error, "AttributePickList: Could not run query <" + Query + ">");
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike AttributeHandler, failures here are only reported, not rethrown, and
                // items added before the failure stay in the list.
                DgnHelper.ShowMessage(MessagePriority.Error, "AttributePickList: " + e.Message);
            }
        }
    }
}
