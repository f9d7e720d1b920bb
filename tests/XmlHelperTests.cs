using System;
using System.Collections.Generic;
using System.Linq;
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
				Title = ((SimpleContentElement)children.Single()).Content;
			}
		}

		[Fact]
		public void ReadBuildsTheTreeAndSkipsUnknownElements()
		{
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
			Assert.Throws<InvalidOperationException>(() => new XmlHelper("<other/>").Read("shelf", typeof(Shelf)));
		}
	}
}
