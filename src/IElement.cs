/*
 * Contract for objects built from XML: Start sees attributes, End gets children and trimmed text.
 */
using System;
using System.Collections.Generic;

namespace GalsaTor

{
    public interface IElement
    {
        void Start(XmlHelper helper);
        void End(IElement[] children, string content);
        Dictionary<string, Type> ChildTypes { get; }
    }
}
