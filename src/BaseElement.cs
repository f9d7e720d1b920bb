using System;
using System.Collections.Generic;
//
namespace GalsaTor
{
	/// <summary>
	/// Base class for reading data from XML.
	/// </summary>
	public abstract class BaseElement : IElement
	{
		/// <summary>
		/// Called when a new element is initializing.
		/// </summary>
		/// <remarks>Read any element attributes here.</remarks>
		/// <param name="helper">Encapsulates type-safe reading of element attributes.</param>
		public virtual void Start(XmlHelper helper)
		{
		}
		/// <summary>
		///  Gets the set of element names and corresponding types for valid child elements.
		///  </summary>
		/// <remarks>
		/// The derived types of these child elements must be available at element loading time.
		/// To reduce the risk of "Unknown Element" exceptions, derive loadable elements from 
		/// BaseElement.
		/// </remarks>
		public virtual Dictionary<string, Type> ChildTypes
		{
			get
			{
				// A new empty dictionary is built on every read, so an element that does not
				// override this accepts no child elements, and no caller can change a dictionary
				// that other elements share.
				return new Dictionary<string, Type>() ; 
			}
		}
		/// <summary>
		/// Called when a new element is finishing.
		/// </summary>
		/// <remarks>Do any initialization based on the child elements loaded.</remarks>
		/// <param name="children">An array of this element's children.</param>
		/// <param name="content">This element's string content.</param>
		public virtual void End(IElement[] children, string content)
		{
		}
	} 
} // GalsaTor
