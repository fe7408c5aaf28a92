/*
 * Carries one state change to listeners: StateType says what changed, TagType names the class of
 * the object in Tag, and these default to None and null.
 */
using System;

namespace Weldefen.Coolendar2Api.Client
{
    public class StateChangedEventArgs : EventArgs
    {
        public StateChangedEventArgs(StateType stateType, TagType tagType = TagType.None, object tag = null)
        {
            StateType = stateType;
            TagType = tagType;
            Tag = tag;
        }

        public StateType StateType { get; private set; }

        public TagType TagType { get; private set; }

        public object Tag { get; private set; }
    }
}
