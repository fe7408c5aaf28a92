/*
 * Carries a list of community items for drag and drop and turns it into a SerializationInfo and
 * back. GetObjectData writes a count, then, for each index, a type tag and the item as a string
 * made by the base class's SerializeDataContract. The serialization constructor reads the same
 * keys and rebuilds each item with ParseDataContract. Only Group and User items are supported, and
 * any other type throws in both directions. The key names "Count", "ValueType{i}" and "Value{i}"
 * must match on both sides.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Weldefen.Coolendar2.DragContexts;
using Weldefen.Coolendar2Api.DataContracts;

namespace Weldefen.Coolendar2.DragContexts
{
    [Serializable]
    public class CommunityItemDragContext : DragContext
    {
        public static string Format = @"{6556E151-60AF-4aeb-817C-D01D18E3BE22}";

        internal CommunityItemDragContext(IList<CommunityItem> communityItems)
        {
            this.CommunityItems = communityItems;
        }

        internal CommunityItemDragContext(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // The list is restored as a fixed-size array with Count slots, and the loop fills it
            // by index. Because it is an array, Add or Remove on the restored list would throw.
            this.CommunityItems = new CommunityItem[info.GetInt32("Count")];

            for (int i = 0; i < this.CommunityItems.Count; i++)
            {
                // The tag chooses the contract type used to parse the value. For example,
                // "ValueType0" = "User" makes "Value0" parse as a User.
                string valueType = info.GetString("ValueType" + i);
                if (valueType == "Group")
                {
                    this.CommunityItems[i] = ParseDataContract<Group>(info.GetString("Value" + i));
                }
                else if (valueType == "User")
                {
                    this.CommunityItems[i] = ParseDataContract<User>(info.GetString("Value" + i));
                }
                else
                {
                    throw new InvalidOperationException(string.Format("The Type({0}) is not known.", valueType));
                }
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // The count is written first so the reader can size its array before it reads the
            // indexed entries.
            info.AddValue("Count", this.CommunityItems.Count);

            for (int i = 0; i < this.CommunityItems.Count; i++)
            {
                CommunityItem communityItem = this.CommunityItems[i];
                // Each type tag is written next to its value. The tag strings here must be exactly
                // the ones the constructor compares against, or reading fails with an unknown-type
                // error.
                if (communityItem is Group)
                {
                    info.AddValue("ValueType" + i, "Group");
                    info.AddValue("Value" + i, SerializeDataContract<Group>((Group)communityItem));
                }
                else if (communityItem is User)
                {
                    info.AddValue("ValueType" + i, "User");
                    info.AddValue("Value" + i, SerializeDataContract<User>((User)communityItem));
                }
                else
                {
                    throw new InvalidOperationException(string.Format("The CommunityItem is an unknown type({0}).", communityItem.GetType()));
                }
            }
        }

        public IList<CommunityItem> CommunityItems { get; private set; }
    }
}
