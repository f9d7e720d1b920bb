/*
 * Tests XmlHelper's tree reading and its static attribute getters and setters. Shelf and Book are
 * sample element classes: Start reads attributes, ChildTypes names which child elements become
 * which types, and End receives the built children in document order. The static getters take an
 * XmlReader positioned on an element. Their required forms throw XmlException, their defaulted
 * forms fall back on missing or unparseable text, and SetAttribute omits any value equal to its
 * default. The assembly attribute turns off parallel test runs, since several test classes change
 * shared static registry roots and use the same registry keys.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using GalsaTor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GalsaTor.Tests
{
	public class XmlHelperTests
	{
		public class Shelf : BaseElement
		{
			public string Name;
			public int Size;
			public IElement[] Children;
			public override void Start(XmlHelper helper)
			{
				Name = helper.GetStringAttribute("name");
				// Gives -1 when size is missing or unparseable, matching the defaulted getters
				// tested below.
				Size = helper.GetIntAttribute("size", -1);
			}
			public override Dictionary<string, Type> ChildTypes
			{
				get { return new Dictionary<string, Type> { { "book", typeof(Book) }, { "note", typeof(SimpleContentElement) } }; }
			}
			public override void End(IElement[] children, string content)
			{
				Children = children;
			}
		}

		public class Book : BaseElement
		{
			public bool Lent;
			public string Title;
			public override void Start(XmlHelper helper)
			{
				Lent = helper.GetBoolAttribute("lent", false);
			}
			public override Dictionary<string, Type> ChildTypes
			{
				get { return new Dictionary<string, Type> { { "title", typeof(SimpleContentElement) } }; }
			}
			public override void End(IElement[] children, string content)
			{
				// Single throws unless exactly one title child was built, so a book with no title
				// or with two titles fails to read.
				Title = ((SimpleContentElement)children.Single()).Content;
			}
		}

		[Fact]
		public void ReadBuildsTheTreeAndSkipsUnknownElements()
		{
			// Trace: isbn and stray are in no ChildTypes map, so they are skipped, along with the
			// book hidden inside stray. The shelf ends up with the first book, the note and the
			// last book, in that order. lent="yes" reads as true, and the padded title comes back
			// trimmed.
			string xml = "<?xml version=\"1.0\"?><shelf name=\"Top\" size=\"3\">" +
				"<book lent=\"yes\"><title> Emma </title><isbn>1</isbn></book>" +
				"<stray><book><title>Hidden</title></book></stray>" +
				"<note>dusty</note><book><title>Persuasion</title></book></shelf>";
			var shelf = (Shelf)new XmlHelper(xml).Read("shelf", typeof(Shelf));

			Assert.Equal("Top", shelf.Name);
			Assert.Equal(3, shelf.Size);
			Assert.Equal(3, shelf.Children.Length);
			var first = (Book)shelf.Children[0];
			Assert.True(first.Lent);
			Assert.Equal("Emma", first.Title);
			var note = (SimpleContentElement)shelf.Children[1];
			Assert.Equal("note", note.XmlName);
			Assert.Equal("dusty", note.Content);
			var last = (Book)shelf.Children[2];
			Assert.False(last.Lent);
			Assert.Equal("Persuasion", last.Title);
		}

		[Fact]
		public void ReadThrowsWithoutTheRoot()
		{
			// A document whose root has another name throws InvalidOperationException instead of
			// returning null.
			Assert.Throws<InvalidOperationException>(() => new XmlHelper("<other/>").Read("shelf", typeof(Shelf)));
		}

		static XmlHelper Fragment(string xml)
		{
			// Fragment conformance lets the reader accept several top-level elements, which
			// ReadFragment needs and Read refuses.
			var settings = new XmlReaderSettings { ConformanceLevel = ConformanceLevel.Fragment };
			return new XmlHelper(XmlReader.Create(new StringReader(xml), settings));
		}

		[Fact]
		public void ReadFragmentKeepsEverySiblingButReadWantsOneRoot()
		{
			const string xml = "<shelf name=\"a\"/><other/><shelf name=\"b\"/>";
			var map = new Dictionary<string, Type> { { "shelf", typeof(Shelf) } };
			// ReadFragment builds each mapped top-level sibling and skips the unmapped one, so two
			// shelves come back from three siblings.
			var shelves = Fragment(xml).ReadFragment(map).Cast<Shelf>().ToArray();
			Assert.Equal(new[] { "a", "b" }, shelves.Select(shelf => shelf.Name));
			Assert.Throws<InvalidOperationException>(() => Fragment(xml).Read("shelf", typeof(Shelf)));
		}

		static XmlReader Element(string xml)
		{
			XmlReader reader = XmlReader.Create(new StringReader(xml));
			// MoveToContent skips the declaration and whitespace to land on the element, so the
			// getters read its attributes.
			reader.MoveToContent();
			return reader;
		}

		[Fact]
		public void RequiredAttributesReadTheirValueOrThrow()
		{
			var guid = Guid.NewGuid();
			// b is padded and uppercase, so the bool getter is expected to trim it and accept Y in
			// any case. bad holds text that none of the getters can parse.
			XmlReader r = Element("<e s=\"text\" b=\" Y \" i=\"-7\" f=\"1.5\" d=\"2.25\" g=\"" + guid +
				"\" t=\"2021-03-04T05:06:07\" bad=\"zz\"/>");
			Assert.Equal("text", XmlHelper.GetStringAttribute(r, "s"));
			Assert.True(XmlHelper.GetBoolAttribute(r, "b"));
			Assert.Equal(-7, XmlHelper.GetIntAttribute(r, "i"));
			Assert.Equal(1.5f, XmlHelper.GetFloatAttribute(r, "f"));
			Assert.Equal(2.25, XmlHelper.GetDoubleAttribute(r, "d"));
			Assert.Equal(guid, XmlHelper.GetGuidAttribute(r, "g"));
			Assert.Equal(new DateTime(2021, 3, 4, 5, 6, 7), XmlHelper.GetDateTimeAttribute(r, "t"));

			// Required forms throw XmlException both for a missing attribute and for text that
			// does not parse.
			Assert.Throws<XmlException>(() => XmlHelper.GetStringAttribute(r, "missing"));
			Assert.Throws<XmlException>(() => XmlHelper.GetIntAttribute(r, "missing"));
			Assert.Throws<XmlException>(() => XmlHelper.GetBoolAttribute(r, "bad"));
			Assert.Throws<XmlException>(() => XmlHelper.GetIntAttribute(r, "bad"));
			Assert.Throws<XmlException>(() => XmlHelper.GetFloatAttribute(r, "bad"));
			Assert.Throws<XmlException>(() => XmlHelper.GetDoubleAttribute(r, "bad"));
			Assert.Throws<XmlException>(() => XmlHelper.GetGuidAttribute(r, "bad"));
			Assert.Throws<XmlException>(() => XmlHelper.GetDateTimeAttribute(r, "bad"));
		}

		[Fact]
		public void DefaultedAttributesFallBackWhenMissingOrUnparseable()
		{
			var guid = Guid.NewGuid();
			var when = new DateTime(1999, 12, 31);
			XmlReader r = Element("<e bad=\"zz\" empty=\"\"/>");
			foreach (string name in new[] { "bad", "missing" })
			{
				Assert.True(XmlHelper.GetBoolAttribute(r, name, true));
				Assert.Equal(3, XmlHelper.GetIntAttribute(r, name, 3));
				Assert.Equal(0.5f, XmlHelper.GetFloatAttribute(r, name, 0.5f));
				Assert.Equal(0.25, XmlHelper.GetDoubleAttribute(r, name, 0.25));
				Assert.Equal(guid, XmlHelper.GetGuidAttribute(r, name, guid));
				Assert.Equal(when, XmlHelper.GetDateTimeAttribute(r, name, when));
			}
			Assert.Equal("dflt", XmlHelper.GetStringAttribute(r, "missing", "dflt"));
			// An attribute that is present but empty returns the empty string; only a missing
			// attribute gives the string default.
			Assert.Equal("", XmlHelper.GetStringAttribute(r, "empty", "dflt"));
		}

		[Fact]
		public void SetAttributeSkipsDefaultsAndWritesWhatTheGettersRead()
		{
			var guid = Guid.NewGuid();
			// The 251 milliseconds make the round trip check that the written text keeps
			// sub-second precision.
			var when = new DateTime(2021, 3, 4, 5, 6, 7, 251, DateTimeKind.Utc);
			var text = new StringBuilder();
			using (XmlWriter w = XmlWriter.Create(text))
			{
				w.WriteStartElement("e");
				XmlHelper.SetAttribute(w, "s", "text", "dflt");
				XmlHelper.SetAttribute(w, "b", true, false);
				XmlHelper.SetAttribute(w, "i", 42, 0);
				XmlHelper.SetAttribute(w, "d", 2.5, 0.0);
				XmlHelper.SetAttribute(w, "g", guid, Guid.Empty);
				XmlHelper.SetAttribute(w, "t", when, DateTime.MinValue);
				// Each attribute ending in 0 equals its default and is expected to be skipped,
				// which is why only six attributes reach the reader.
				XmlHelper.SetAttribute(w, "s0", "dflt", "dflt");
				XmlHelper.SetAttribute(w, "b0", false, false);
				XmlHelper.SetAttribute(w, "i0", 0, 0);
				XmlHelper.SetAttribute(w, "d0", 0.0, 0.0);
				XmlHelper.SetAttribute(w, "g0", Guid.Empty, Guid.Empty);
				XmlHelper.SetAttribute(w, "t0", when, when);
				w.WriteEndElement();
			}
			XmlReader r = Element(text.ToString());
			Assert.Equal(6, r.AttributeCount);
			Assert.Equal("text", XmlHelper.GetStringAttribute(r, "s"));
			Assert.True(XmlHelper.GetBoolAttribute(r, "b"));
			Assert.Equal(42, XmlHelper.GetIntAttribute(r, "i"));
			Assert.Equal(2.5, XmlHelper.GetDoubleAttribute(r, "d"));
			Assert.Equal(guid, XmlHelper.GetGuidAttribute(r, "g"));
			Assert.Equal(when, XmlHelper.GetDateTimeAttribute(r, "t"));
		}
	}
}
