/*
 * Reads the catalog XML file named on the command line into a tree of Catalog, Book and leaf
 * elements, prints each book's year and fields, and stores the file's full path in a sticky string
 * that the next run reports. Each element class gives XmlHelper three hooks: Start reads
 * attributes, ChildTypes maps child element names to the types to build, and End receives the
 * built children.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalsaTor;

namespace GalsaTor.Example
{
	/// <summary>
	/// The root element: its title attribute and its books.
	/// </summary>
	public class Catalog : BaseElement
	{
		public string Title;
		/// <summary>
		/// Empty rather than null, so the loop in Main runs zero times if End never assigns it.
		/// </summary>
		public IElement[] Books = new IElement[0];
		public override void Start(XmlHelper helper) { Title = helper.GetStringAttribute("title", "(untitled)"); }
		public override Dictionary<string, Type> ChildTypes
		{
			// Only book children are mapped, which Main relies on when it casts every entry to
			// Book.
			get { return new Dictionary<string, Type> { { "book", typeof(Book) } }; }
		}
		public override void End(IElement[] children, string content) { Books = children; }
	}

	/// <summary>
	/// A book: its year attribute, and title and author leaves.
	/// </summary>
	public class Book : BaseElement
	{
		public int Year;
		public IElement[] Fields = new IElement[0];
		public override void Start(XmlHelper helper) { Year = helper.GetIntAttribute("year", 0); }
		public override Dictionary<string, Type> ChildTypes
		{
			get { return new Dictionary<string, Type> { { "title", typeof(SimpleContentElement) }, { "author", typeof(SimpleContentElement) } }; }
		}
		public override void End(IElement[] children, string content) { Fields = children; }
	}

	static class Program
	{
		static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.Error.WriteLine("usage: GalsaTor.Example.exe CATALOG.xml");
				return 1;
			}
			// Set before lastFile is read or written, so both use this path.
			StickyValue.RegistryKeyPath = @"Software\GalsaTor\Example";
			StickyString lastFile = new StickyString("last file", null);
			if (lastFile.Value != null)
				Console.WriteLine("The previous run read " + lastFile.Value);

			Catalog catalog;
			using (StreamReader reader = new StreamReader(args[0]))
				catalog = (Catalog)new XmlHelper(reader).Read("catalog", typeof(Catalog));
			Console.WriteLine("Catalog: " + catalog.Title);
			foreach (Book book in catalog.Books)
			{
				Console.WriteLine("  book ({0})", book.Year);
				foreach (SimpleContentElement field in book.Fields)
					Console.WriteLine("    {0}: {1}", field.XmlName, field.Content);
			}
			// Written only after reading and printing succeed, so a run that throws keeps the
			// previous path.
			lastFile.Value = Path.GetFullPath(args[0]);
			return 0;
		}
	}
}
