// Stand-in for the UI Automation wrapper library. UI Automation is the Windows desktop's own
// service; here a test or the example builds a tree of elements and registers it under a window
// handle, and FromHandle reads it.
using System;
using System.Collections.Generic;

namespace UIAComWrapper
{
    public sealed class ControlType
    {
        public static readonly ControlType Pane = new ControlType();
        public static readonly ControlType Group = new ControlType();
        public static readonly ControlType Edit = new ControlType();
        public static readonly ControlType Button = new ControlType();
    }

    public sealed class AutomationPattern
    {
    }

    public class AutomationElement
    {
        private static readonly Dictionary<IntPtr, AutomationElement> Windows = new Dictionary<IntPtr, AutomationElement>();
        private readonly List<AutomationElement> _children = new List<AutomationElement>();
        private AutomationElement _parent;

        public AutomationElement(ControlType controlType, string name, params AutomationElement[] children)
        {
            Current = new AutomationElementInformation { ControlType = controlType, Name = name, IsEnabled = true };
            foreach (var child in children)
            {
                child._parent = this;
                _children.Add(child);
            }
        }

        public AutomationElementInformation Current;

        /// <summary>The element's value, given through the Value and LegacyIAccessible patterns; null where it has none.</summary>
        public string Value { get; set; }

        public string Description { get; set; } = "";

        public static void Register(IntPtr windowHandle, AutomationElement window) => Windows[windowHandle] = window;

        public static AutomationElement FromHandle(IntPtr windowHandle)
            => Windows.TryGetValue(windowHandle, out var window) ? window : throw new ArgumentException("No window has the handle " + windowHandle);

        public bool TryGetCurrentPattern(AutomationPattern pattern, out object patternObject)
        {
            // Pattern support here depends only on Value, with ValuePattern offered just when
            // Value is non-null and LegacyIAccessible offered on every element, whereas in UI
            // Automation each element's provider decides which patterns it supports.
            patternObject = pattern == ValuePattern.Pattern && Value != null ? new ValuePattern(this)
                : pattern == LegacyIAccessiblePattern.Pattern ? new LegacyIAccessiblePattern(this) : null;
            return patternObject != null;
        }

        internal AutomationElement Child(int index) => index < _children.Count ? _children[index] : null;

        internal AutomationElement NextSibling() => _parent?.Child(_parent._children.IndexOf(this) + 1);
    }

    public struct AutomationElementInformation
    {
        public string Name;
        public bool IsEnabled;
        public ControlType ControlType;
    }

    public class TreeWalker
    {
        public static readonly TreeWalker RawViewWalker = new TreeWalker();

        public AutomationElement GetFirstChild(AutomationElement element) => element.Child(0);

        public AutomationElement GetNextSibling(AutomationElement element) => element.NextSibling();
    }

    public class ValuePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();

        internal ValuePattern(AutomationElement element) => Current = new Information { Value = element.Value };

        public Information Current { get; }

        public struct Information
        {
            public string Value;
        }
    }

    public class LegacyIAccessiblePattern
    {
        public static readonly AutomationPattern Pattern = new AutomationPattern();

        internal LegacyIAccessiblePattern(AutomationElement element) => Current = new Information { Description = element.Description, Value = element.Value ?? "" };

        public Information Current { get; }

        public struct Information
        {
            public string Description;
            public string Value;
        }
    }
}
