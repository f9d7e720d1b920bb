using System;
using System.Collections.Generic;

namespace GalsaTor
{
	/// <summary>
	/// Leaf element: it declares no child types and keeps only the text content passed to End.
	/// XmlName stays null until the owner calls SetXmlName.
	/// </summary>
	public class SimpleContentElement : IElement
	{
		string xmlName;
		string content;
		/// <summary>
		/// Since this is a simple element, it doesn't know its own XML name.
		/// Setting must be done explicitly by the owner using SetXmlName.
		/// </summary>
		public string XmlName
		{
			get { return xmlName; }
		}

		public string Content
		{
			get { return content;}
		}

		public Dictionary<string, Type> ChildTypes
		{
			// A new empty dictionary is returned on each call, so callers that add entries to it
			// never change this element.
			get	{ return new Dictionary<string, Type>(); }
		}

		public void Start(XmlHelper helper){}
		/// <summary>
		/// The children are ignored because ChildTypes is always empty.
		/// </summary>
		public void End( IElement[] children, string content )
		{
			this.content = content;
		}
		// This is used when a simple element is part of an array list...
		// We need to be able to assign different xml names
		internal void SetXmlName(string xmlName)
		{
			this.xmlName = xmlName;
		}
	}
}
